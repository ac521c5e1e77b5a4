using System;

using GarlaDor.Common;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Child nodes of a DnsNode, keyed by their label suffix (wire bytes).
	/// </summary>
	public class DnsNodeList : ObjectDictionary
	{
		public DnsNodeList()
		{
		}

		public void Add(byte[] btsKey, DnsNode objNode)
		{
			Add(ToKey(btsKey), objNode);
		}

		public object Get(byte[] btsKey)
		{
			return Get(ToKey(btsKey));
		}

		public bool Contains(byte[] btsKey)
		{
			return Contains(ToKey(btsKey));
		}

		// deep copy of the children for a new parent, expired ones left out if asked
		public DnsNodeList DeepCopy(DnsTree objTree, DnsNode objNewParent, bool bDeleteExpired)
		{
			DnsNodeList objCopy = new DnsNodeList();
			for (int i = 0; i < Count(); i++)
			{
				DnsNode objNode = (DnsNode)Get(i);
				if (objNode != null && !(bDeleteExpired && objNode.Expired))
				{
					DnsNode objNodeCopy = objNode.CloneTree(objTree, objNewParent, bDeleteExpired);
					if (objNodeCopy != null)
					{
						objCopy.Add(objNodeCopy.m_arrHostName2Resolve, objNodeCopy);
					}
				}
			}
			return objCopy;
		}

		private static string ToKey(byte[] btsKey)
		{
			char[] arrChars = new char[btsKey == null ? 0 : btsKey.Length];
			for (int i = 0; i < arrChars.Length; i++)
			{
				arrChars[i] = (char)btsKey[i];
			}
			return new string(arrChars);
		}
	}
}
