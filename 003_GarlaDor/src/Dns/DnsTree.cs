using System;

using GarlaDor.Common;

namespace GarlaDor.Dns
{
	/// <summary>
	/// One resolution tree: its root node (depth 0, the root zone) and the root of the shared cache tree it copies from.
	/// </summary>
	public class DnsTree
	{
		private DnsNode m_objRoot = null;
		private bool m_bAborted = false;
		public DnsNode m_objCacheRoot = null;	// root of the cache tree

		public DnsTree()
		{
			m_objRoot = NewRoot();
			m_objCacheRoot = NewRoot();
		}

		public DnsNode GetRoot()
		{
			return m_objRoot;
		}

		public bool IsAborted()
		{
			return m_bAborted;
		}

		// starts the lookup of name from the root, looking into the cache tree
		public DnsNode StartLookup(DnsName objHostName2Resolve, ushort nTargetType2Resolve, DnsTree objCacheTree)
		{
			if (objCacheTree != null)
			{
				m_objCacheRoot = objCacheTree.GetRoot();
			}
			m_objRoot.SetHostName2Resolve(objHostName2Resolve, nTargetType2Resolve);
			return LookupFromRoot(objHostName2Resolve, nTargetType2Resolve, null);
		}

		// (sub-)lookup from the root: a canonical name's target, or the address of a name server for a pending node
		public DnsNode LookupFromRoot(DnsName objHostName2Resolve, ushort nTargetType2Resolve, DnsNode objPendingNode)
		{
			return m_objRoot.QueueLookup(objHostName2Resolve, nTargetType2Resolve, objPendingNode);
		}

		// loop guard: the lookup went too deep
		public void Abort()
		{
			m_bAborted = true;
		}

		private DnsNode NewRoot()
		{
			DnsNode objRoot = new DnsNode(this, null);
			objRoot.Depth = 0;
			objRoot.SetHostName2Resolve(new DnsName(), 1);
			return objRoot;
		}
	}
}
