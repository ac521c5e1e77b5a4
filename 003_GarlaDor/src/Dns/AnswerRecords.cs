/*
 * Holds the answer-section bytes of a DNS message, taken either as a whole array or as a copy of
 * the message's tail from an offset.
 */
namespace GarlaDor.Dns
{
	/// <summary>
	/// Summary description for Answers records.
	/// </summary>
	public class AnswerRecords
	{
		private byte [] m_answer;
		public AnswerRecords(byte[] baAnswer)
		{
			m_answer = baAnswer;
		}
		public AnswerRecords(byte[] baMessage, int nOffset)
		{
			// Offset 12 in a 20-byte message copies bytes 12 to 19 into an 8-byte array; an offset
			// of 20 or more gives an empty array.
			if(nOffset < baMessage.Length)
			{
				m_answer = new byte[baMessage.Length-nOffset];
				for(int i=0; i<m_answer.Length; i++)
					m_answer[i] = baMessage[i+nOffset];
			}
			else
				m_answer = new byte[0];
		}
		public byte[] GetBytes()
		{
			return m_answer;
		}
	}
}
