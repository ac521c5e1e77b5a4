using System.Text;

namespace GarlaDor.Common
{
	/// <summary>
	/// mutable text, appended piece by piece
	/// </summary>
	public class TextBuilder
	{
		private StringBuilder m_objText = null;

		public TextBuilder()
		{
			m_objText = new StringBuilder();
		}

		public TextBuilder(int capacity)
		{
			m_objText = new StringBuilder(capacity);
		}

		public TextBuilder Append(string strText)
		{
			m_objText.Append(strText);
			return this;
		}

		public override string ToString()
		{
			return m_objText.ToString();
		}
	}
}
