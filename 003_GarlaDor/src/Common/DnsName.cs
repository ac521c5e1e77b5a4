using System;
using System.Collections;

namespace GarlaDor.Common
{
	/// <summary>
	/// Domain name as a flat list of entries: a length byte, then the label bytes (two entries per label).
	/// </summary>
	public class DnsName
	{
		private ArrayList m_arrEntries = null;

		public DnsName()
		{
			m_arrEntries = new ArrayList();
		}

		public int Count
		{
			get { return m_arrEntries.Count; }
		}

		public void Add(byte btLength, byte[] btsLabel)
		{
			m_arrEntries.Add(new byte[] { btLength });
			m_arrEntries.Add(btsLabel);
		}

		public byte[] GetByteStream()
		{
			return GetByteStream(0);
		}

		// wire-format labels from entry nFrom to the end, without the closing zero byte
		public byte[] GetByteStream(int nFrom)
		{
			BinaryBuilder objBytes = new BinaryBuilder();
			for (int i = nFrom; i < m_arrEntries.Count; i++)
			{
				objBytes.Append((byte[])m_arrEntries[i]);
			}
			return objBytes.ToBytes();
		}
	}
}
