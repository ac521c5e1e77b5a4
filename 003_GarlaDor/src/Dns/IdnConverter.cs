using System;
using System.Globalization;
using System.Text;

using GarlaDor.Common;

namespace GarlaDor.Dns
{
	/// <summary>
	/// IDN label conversion (IDNA, Punycode) through System.Globalization.IdnMapping.
	/// </summary>
	public class IdnConverter
	{
		private IdnMapping m_objIdn = null;

		public IdnConverter()
		{
			m_objIdn = new IdnMapping();
		}

		// UTF-8 label bytes [start, end) normalised (IDNA mapping), as UTF-8
		public byte[] process_requested_lable(uint nStart, byte[] btsLabel, uint nEnd)
		{
			string strLabel = Encoding.UTF8.GetString(btsLabel, (int)nStart, (int)(nEnd - nStart));
			try
			{
				strLabel = m_objIdn.GetUnicode(m_objIdn.GetAscii(strLabel));
			}
			catch (Exception e)
			{
				Logger.LOG_Exception(e, strLabel, "ClsPunycodeConverter.trace_err", "");
			}
			return Encoding.UTF8.GetBytes(strLabel);
		}

		// UTF-8 label to ASCII: unchanged if it is ASCII, else "xn--" and Punycode
		public byte[] process_idn(byte[] btsLabel)
		{
			string strLabel = Encoding.UTF8.GetString(btsLabel);
			for (int i = 0; i < btsLabel.Length; i++)
			{
				if (btsLabel[i] >= 0x80)
				{
					try
					{
						strLabel = m_objIdn.GetAscii(strLabel);
					}
					catch (Exception e)
					{
						Logger.LOG_Exception(e, strLabel, "ClsPunycodeConverter.trace_err", "");
					}
					break;
				}
			}
			return Encoding.ASCII.GetBytes(strLabel);
		}

		// Punycode label without "xn--" to the Unicode label, UTF-16 bytes
		public byte[] process_ace(byte[] btsAce)
		{
			string strLabel = "xn--" + Encoding.ASCII.GetString(btsAce);
			try
			{
				strLabel = m_objIdn.GetUnicode(strLabel);
			}
			catch (Exception e)
			{
				Logger.LOG_Exception(e, strLabel, "ClsPunycodeConverter.trace_err", "");
			}
			return Encoding.Unicode.GetBytes(strLabel);
		}

		public string GetLabelString(byte[] btsLabel)
		{
			return Encoding.UTF8.GetString(btsLabel);
		}
	}
}
