using System;
using System.Text;
using System.Collections;
using System.Net;

using GarlaDor.Common;

namespace GarlaDor.Dns
{
	/// <summary>
	/// One resource record of a DNS message, with the links of the chains the resolver walks.
	/// </summary>
	public class DnsRecord
	{
		public byte[] m_btsOwner = new byte[0];	// owner name, wire labels
		public ushort m_nType = 0;
		public uint m_nTTL = 0;
		public byte[] m_btsRdata = new byte[0];	// raw RDATA; A: the 4 address bytes
		public ushort m_nDnsTypeA = 1;
		private DateTime m_dtReceived = DateTime.Now;

		public DnsRecord m_objNext = null;		// next record of the chain
		public DnsRecord m_objAddress = null;		// address record: glue of an NS, the record itself for an A
		public DnsRecord m_objHead = null;		// head of the chain (on the records after the head)
		public DnsRecord m_objRestart = null;		// where the rotation goes on after the end of the chain (on the head)
		public DnsName m_objRdataName = null;		// name carried in RDATA (NS, CNAME, PTR)

		public DnsRecord()
		{
		}

		public DnsRecord NextRecord
		{
			get { return m_objNext; }
			set { m_objNext = value; }
		}

		public byte[] GetDataStream()
		{
			byte[] btsRet = m_btsRdata;
			if (m_objRdataName != null)
			{
				btsRet = m_objRdataName.GetByteStream();
			}
			return btsRet;
		}

		// owner name equals name
		public bool OwnerEquals(byte[] btsName)
		{
			return SameBytes(m_btsOwner, btsName);
		}

		// address bearing record belongs to host: owner of an A record, RDATA name of an NS record
		public bool BelongsToHost(byte[] btsHostName)
		{
			return SameBytes((m_objRdataName != null) ? m_objRdataName.GetByteStream() : m_btsOwner, btsHostName);
		}

		// carries a name in RDATA, so that the chain can be searched for that name's address
		public bool HasRdataName()
		{
			return m_objRdataName != null;
		}

		// A record owned by name
		public bool IsAddressOf(byte[] btsName)
		{
			return m_nType == m_nDnsTypeA && SameBytes(m_btsOwner, btsName);
		}

		// position of zone in the RDATA name (the name ends with the zone), -1 if not
		public int FindRdataSuffix(byte[] btsZone)
		{
			int nPos = -1;
			if (m_objRdataName != null && btsZone != null)
			{
				nPos = FindSuffix(m_objRdataName.GetByteStream(), btsZone);
			}
			return nPos;
		}

		// RDATA name equals host
		public bool RdataNameEquals(byte[] btsHostName)
		{
			return m_objRdataName != null && SameBytes(m_objRdataName.GetByteStream(), btsHostName);
		}

		// drops the records of the chain after this one, and their addresses, whose time to live has run out
		public void DropExpired()
		{
			long nNow = DateTime.Now.Ticks;
			DnsRecord objPrev = this;
			int nMax = 256;
			while (objPrev != null && nMax-- > 0)
			{
				if (objPrev.m_objAddress != null && objPrev.m_objAddress != objPrev && objPrev.m_objAddress.IsExpired(nNow))
				{
					objPrev.m_objAddress = null;
				}
				if (objPrev.m_objNext != null && objPrev.m_objNext.IsExpired(nNow))
				{
					objPrev.m_objNext = objPrev.m_objNext.m_objNext;
				}
				else
				{
					objPrev = objPrev.m_objNext;
				}
			}
		}

		// deep copy of the record and of every record it links to
		public DnsRecord DeepCopy()
		{
			return CloneWith(new Hashtable());
		}

		public string ToTraceString()
		{
			StringBuilder objText = new StringBuilder();
			objText.Append(LabelsToString(m_btsOwner));
			objText.Append(" TYPE " + m_nType.ToString() + " TTL " + m_nTTL.ToString() + " ");
			if (m_objRdataName != null)
			{
				objText.Append(LabelsToString(m_objRdataName.GetByteStream()));
			}
			else if (m_nType == m_nDnsTypeA && m_btsRdata.Length == 4)
			{
				objText.Append(new IPAddress(BitConverter.ToUInt32(m_btsRdata, 0)).ToString());
			}
			else
			{
				objText.Append(m_btsRdata.Length.ToString() + " BYTES");
			}
			return objText.ToString();
		}

		// expired: older than its TTL, or than the cache life time if that is shorter (0: TTL only)
		public bool IsExpired(DateTime dtCached, long nNowTicks, int nCacheLifeTime)
		{
			double nAge = (nNowTicks - dtCached.Ticks) / (double)TimeSpan.TicksPerSecond;
			double nLimit = m_nTTL;
			if (nCacheLifeTime > 0 && nCacheLifeTime < nLimit)
			{
				nLimit = nCacheLifeTime;
			}
			return nAge > nLimit;
		}

		private bool IsExpired(long nNowTicks)
		{
			return IsExpired(m_dtReceived, nNowTicks, 0);
		}

		private DnsRecord CloneWith(Hashtable objCopies)
		{
			DnsRecord objCopy = (DnsRecord)objCopies[this];
			if (objCopy == null)
			{
				objCopy = (DnsRecord)this.MemberwiseClone();
				objCopies[this] = objCopy;
				objCopy.m_objNext = (m_objNext == null) ? null : m_objNext.CloneWith(objCopies);
				objCopy.m_objAddress = (m_objAddress == null) ? null : m_objAddress.CloneWith(objCopies);
				objCopy.m_objRestart = (m_objRestart == null) ? null : m_objRestart.CloneWith(objCopies);
				objCopy.m_objHead = (m_objHead == null) ? null : m_objHead.CloneWith(objCopies);
			}
			return objCopy;
		}

		internal static bool SameBytes(byte[] bts1, byte[] bts2)
		{
			bool blEqual = (bts1 != null && bts2 != null && bts1.Length == bts2.Length);
			for (int i = 0; blEqual && i < bts1.Length; i++)
			{
				blEqual = (bts1[i] == bts2[i]);
			}
			return blEqual;
		}

		// offset of the label where name ends with suffix, -1 if it does not
		internal static int FindSuffix(byte[] btsName, byte[] btsSuffix)
		{
			int nPos = 0;
			while (nPos <= btsName.Length)
			{
				if (btsName.Length - nPos == btsSuffix.Length)
				{
					bool blEqual = true;
					for (int i = 0; blEqual && i < btsSuffix.Length; i++)
					{
						blEqual = (btsName[nPos + i] == btsSuffix[i]);
					}
					if (blEqual)
					{
						return nPos;
					}
				}
				if (nPos == btsName.Length)
				{
					break;
				}
				nPos += btsName[nPos] + 1;
			}
			return -1;
		}

		internal static string LabelsToString(byte[] btsLabels)
		{
			StringBuilder objText = new StringBuilder();
			int i = 0;
			while (btsLabels != null && i < btsLabels.Length)
			{
				int nLength = btsLabels[i];
				if (i + 1 + nLength > btsLabels.Length)
				{
					break;
				}
				objText.Append(System.Text.Encoding.ASCII.GetString(btsLabels, i + 1, nLength));
				objText.Append(".");
				i += nLength + 1;
			}
			return objText.ToString();
		}
	}
}
