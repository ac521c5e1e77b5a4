using System;

using GarlaDor.Common;

namespace GarlaDor.Dns
{
	/// <summary>
	/// A DNS message: a query built for a name, or a parsed response with its answer, authority and additional records.
	/// </summary>
	public class DnsMessage
	{
		public ushort m_nId = 0;
		public ushort m_nFlags = 0;
		public DnsName m_objQuestion = new DnsName();
		public ushort m_nQuestionType = 1;
		private DnsRecord[] m_arrAnswer = new DnsRecord[0];
		private DnsRecord[] m_arrAuthority = new DnsRecord[0];
		private DnsRecord[] m_arrAdditional = new DnsRecord[0];
		public ObjectDictionary m_objAuthorityList = new ObjectDictionary();	// authority records searched by FindAuthority

		private byte[] m_btsMessage = null;
		private ushort m_nDnsClassIN = 1;
		private ushort m_nDnsTypeNS = 2;
		private ushort m_nDnsTypeCNAME = 5;
		private ushort m_nDnsTypeSOA = 6;
		private ushort m_nDnsTypePTR = 12;
		public const int RCODE_NXDOMAIN = 3;

		// query: id, name (wire labels without the closing zero byte) and type, class IN, no recursion wanted
		public DnsMessage(ushort nId, byte[] btsName, ushort nType)
		{
			m_nId = nId;
			m_nQuestionType = nType;
			BinaryBuilder objBytes = new BinaryBuilder();
			objBytes.Append(new byte[] { (byte)(nId >> 8), (byte)nId, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 });
			objBytes.Append(btsName);
			objBytes.Append(new byte[] { 0, (byte)(nType >> 8), (byte)nType, (byte)(m_nDnsClassIN >> 8), (byte)m_nDnsClassIN });
			m_btsMessage = objBytes.ToBytes();
		}

		// message as received: a response, or the query of a client of the IdnDns server
		public DnsMessage(byte[] btsBuffer, int nLength)
		{
			m_btsMessage = new byte[nLength];
			Array.Copy(btsBuffer, 0, m_btsMessage, 0, nLength);
			m_nId = ReadShort(m_btsMessage, 0);
			m_nFlags = ReadShort(m_btsMessage, 2);
			int nPos = 12;
			for (int i = 0; i < ReadShort(m_btsMessage, 4); i++)
			{
				m_objQuestion = ReadName(m_btsMessage, ref nPos);
				m_nQuestionType = ReadShort(m_btsMessage, nPos);
				nPos += 4;
			}
			m_arrAnswer = ReadSection(ReadShort(m_btsMessage, 6), ref nPos);
			m_arrAuthority = ReadSection(ReadShort(m_btsMessage, 8), ref nPos);
			m_arrAdditional = ReadSection(ReadShort(m_btsMessage, 10), ref nPos);

			for (int i = 0; i < m_arrAuthority.Length; i++)
			{
				m_objAuthorityList.Add(m_arrAuthority[i]);
				if (i > 0)
				{
					m_arrAuthority[i].m_objHead = m_arrAuthority[0];
				}
				else
				{
					m_arrAuthority[i].m_objRestart = m_arrAuthority[0];
				}
			}
			AttachGlue(m_arrAnswer);
			AttachGlue(m_arrAuthority);
		}

		public byte[] GetBytes()
		{
			return m_btsMessage;
		}

		public int GetRcode()
		{
			return m_nFlags & 0x0F;
		}

		public bool IsResponse()
		{
			return (m_nFlags & 0x8000) != 0;
		}

		// answer record owned by name
		public DnsRecord FindAnswer(byte[] btsName)
		{
			return FindOwner(m_arrAnswer, btsName);
		}

		// follows canonical names through the answer section to the record of the asked type
		public DnsRecord FollowCanonical(DnsRecord objRecord)
		{
			DnsRecord objCurrent = objRecord;
			for (int nHops = 0; nHops < 16 && objCurrent != null && objCurrent.m_objRdataName != null; nHops++)
			{
				objCurrent = FindOwner(m_arrAnswer, objCurrent.m_objRdataName.GetByteStream());
				if (objCurrent != null && objCurrent.m_nType == m_nQuestionType)
				{
					return objCurrent;
				}
			}
			return null;
		}

		// referral: first NS record of the authority section for a zone that holds name
		public DnsRecord FindReferral(byte[] btsName)
		{
			return FindZoneRecord(m_arrAuthority, btsName, m_nDnsTypeNS);
		}

		// other authority record for a zone that holds name, from m_objAuthorityList
		public DnsRecord FindAuthority(byte[] btsName)
		{
			DnsRecord objRet = null;
			for (int i = 0; i < m_objAuthorityList.Count() && objRet == null; i++)
			{
				DnsRecord objRecord = m_objAuthorityList.Get(i) as DnsRecord;
				if (objRecord != null && DnsRecord.FindSuffix(btsName, objRecord.m_btsOwner) >= 0)
				{
					objRet = objRecord;
				}
			}
			return objRet;
		}

		// start of authority (no data at this level) for a zone that holds name
		public DnsRecord FindSoa(byte[] btsName)
		{
			return FindZoneRecord(m_arrAuthority, btsName, m_nDnsTypeSOA);
		}

		// first authority record that has an address
		public DnsRecord FindAuthorityWithAddress()
		{
			for (int i = 0; i < m_arrAuthority.Length; i++)
			{
				if (m_arrAuthority[i].m_objAddress != null)
				{
					return m_arrAuthority[i];
				}
			}
			return null;
		}

		private DnsRecord FindOwner(DnsRecord[] arrRecords, byte[] btsName)
		{
			for (int i = 0; i < arrRecords.Length; i++)
			{
				if (arrRecords[i].OwnerEquals(btsName))
				{
					return arrRecords[i];
				}
			}
			return null;
		}

		private DnsRecord FindZoneRecord(DnsRecord[] arrRecords, byte[] btsName, ushort nType)
		{
			for (int i = 0; btsName != null && i < arrRecords.Length; i++)
			{
				if (arrRecords[i].m_nType == nType && DnsRecord.FindSuffix(btsName, arrRecords[i].m_btsOwner) >= 0)
				{
					return arrRecords[i];
				}
			}
			return null;
		}

		// NS records get the address record of their name from the additional (or answer) section
		private void AttachGlue(DnsRecord[] arrRecords)
		{
			for (int i = 0; i < arrRecords.Length; i++)
			{
				if (arrRecords[i].m_nType == m_nDnsTypeNS)
				{
					byte[] btsHost = arrRecords[i].m_objRdataName.GetByteStream();
					arrRecords[i].m_objAddress = FindAddress(m_arrAdditional, btsHost);
					if (arrRecords[i].m_objAddress == null)
					{
						arrRecords[i].m_objAddress = FindAddress(m_arrAnswer, btsHost);
					}
				}
			}
		}

		private DnsRecord FindAddress(DnsRecord[] arrRecords, byte[] btsHost)
		{
			for (int i = 0; i < arrRecords.Length; i++)
			{
				if (arrRecords[i].IsAddressOf(btsHost))
				{
					return arrRecords[i];
				}
			}
			return null;
		}

		private DnsRecord[] ReadSection(int nCount, ref int nPos)
		{
			DnsRecord[] arrRecords = new DnsRecord[nCount];
			for (int i = 0; i < nCount; i++)
			{
				DnsRecord objRecord = new DnsRecord();
				objRecord.m_btsOwner = ReadName(m_btsMessage, ref nPos).GetByteStream();
				objRecord.m_nType = ReadShort(m_btsMessage, nPos);
				objRecord.m_nTTL = ((uint)ReadShort(m_btsMessage, nPos + 4) << 16) | ReadShort(m_btsMessage, nPos + 6);
				int nLength = ReadShort(m_btsMessage, nPos + 8);
				nPos += 10;
				objRecord.m_btsRdata = new byte[nLength];
				Array.Copy(m_btsMessage, nPos, objRecord.m_btsRdata, 0, nLength);
				if (objRecord.m_nType == m_nDnsTypeNS || objRecord.m_nType == m_nDnsTypeCNAME || objRecord.m_nType == m_nDnsTypePTR)
				{
					int nNamePos = nPos;
					objRecord.m_objRdataName = ReadName(m_btsMessage, ref nNamePos);
				}
				else if (objRecord.m_nType == objRecord.m_nDnsTypeA && nLength == 4)
				{
					objRecord.m_objAddress = objRecord;
				}
				nPos += nLength;
				if (i > 0)
				{
					arrRecords[i - 1].m_objNext = objRecord;
				}
				arrRecords[i] = objRecord;
			}
			return arrRecords;
		}

		// name at nPos, compression pointers followed, labels in lower case
		private static DnsName ReadName(byte[] btsMessage, ref int nPos)
		{
			DnsName objName = new DnsName();
			int nRead = nPos;
			int nJumps = 0;
			while (btsMessage[nRead] != 0)
			{
				int nLength = btsMessage[nRead];
				if ((nLength & 0xC0) == 0xC0)
				{
					if (nJumps == 0)
					{
						nPos = nRead + 2;
					}
					if (++nJumps > 32)
					{
						throw new Exception("name compression loop");
					}
					nRead = ((nLength & 0x3F) << 8) | btsMessage[nRead + 1];
				}
				else if (nLength > 63)
				{
					throw new Exception("bad label");
				}
				else
				{
					byte[] btsLabel = new byte[nLength];
					Array.Copy(btsMessage, nRead + 1, btsLabel, 0, nLength);
					for (int i = 0; i < nLength; i++)
					{
						if (btsLabel[i] >= 'A' && btsLabel[i] <= 'Z')
						{
							btsLabel[i] += 32;
						}
					}
					objName.Add((byte)nLength, btsLabel);
					nRead += nLength + 1;
				}
			}
			if (nJumps == 0)
			{
				nPos = nRead + 1;
			}
			return objName;
		}

		private static ushort ReadShort(byte[] btsMessage, int nPos)
		{
			return (ushort)((btsMessage[nPos] << 8) | btsMessage[nPos + 1]);
		}
	}
}
