namespace GarlaDor.Dns
{
	/// <summary>
	/// Summary description for Additional records.
	/// </summary>
	public class AdditionalRecords
	{
		private byte [] m_additional;
		public AdditionalRecords(byte[] baAdditional)
		{
			// Keeps the caller's array itself, not a copy, so later changes show through.
			m_additional = baAdditional;
		}
		public byte[] GetBytes()
		{
			return m_additional;
		}
	}
}
