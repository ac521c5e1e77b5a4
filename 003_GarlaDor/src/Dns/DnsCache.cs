using System;

using GarlaDor.Common;
using GarlaDor.Services;

namespace GarlaDor.Dns
{
	/// <summary>
	/// The shared DNS cache: one tree that finished lookups are merged into and lookups copy from.
	/// Its worker marks nodes whose records outlived their TTL (or the cache life time) and drops them.
	/// </summary>
	public class DnsCache : ILifecycle
	{
		public static DnsCache DNS_CACHE = null;
		public static int CACHE_LIFETIME = 0;		// seconds; 0: the TTL of the records decides
		public static int PURGE_INTERVAL = 60000;	// ms

		IServiceRunner m_oCtrlProc = null;
		bool m_running = false;
		private string m_name = "IBosLwWorkflow.CDnsCache";
		private DnsTree m_objTree = null;
		private object m_objTreeLock = new object();

		public DnsCache()
		{
			m_objTree = new DnsTree();
		}

		public static DnsCache NEW_DNS_CACHE_OBJ()
		{
			DNS_CACHE = new DnsCache();
			return DNS_CACHE;
		}

		public static void SYNC_STOP()
		{
			if (DNS_CACHE != null)
			{
				lock (DNS_CACHE)
				{
					DNS_CACHE.Stop();
				}
			}
		}

		// the cache tree, null when there is no cache
		public static DnsTree SYNC_GET_TREE()
		{
			DnsTree objTree = null;
			DnsCache objCache = DNS_CACHE;
			if (objCache != null)
			{
				lock (objCache.m_objTreeLock)
				{
					objTree = objCache.m_objTree;
				}
			}
			return objTree;
		}

		// merges a copy of a finished lookup's tree into the cache
		public static void SYNC_MERGE(DnsTree objRequestTree)
		{
			DnsCache objCache = DNS_CACHE;
			if (objCache != null && objRequestTree != null)
			{
				lock (objCache.m_objTreeLock)
				{
					DnsNode objCopy = objRequestTree.GetRoot().CloneTree(objCache.m_objTree, true);
					if (objCopy != null)
					{
						objCache.m_objTree.GetRoot().MergeChildren(objCopy);
					}
				}
			}
		}

		public void Start()
		{
			m_oCtrlProc = new WorkerProcess(this);
			m_oCtrlProc.Unregister(m_name);
			m_oCtrlProc.Start();
		}

		private void Stop()
		{
			if (m_oCtrlProc != null)
			{
				if (m_oCtrlProc.IsPaused() == false)
				{
					m_oCtrlProc.Stop();
				}
			}
		}

		public void Open()
		{
			try
			{
				m_running = true;
				while (m_running == true)
				{
					EnterControl();
					IsProcessActive();
					if (m_running == true)
					{
						Expire();
					}
					ExitControl();
					m_oCtrlProc.Sleep(PURGE_INTERVAL);
				}
			}
			catch (Exception)
			{
			}
		}

		public void Shutdown()
		{
			EnterControl();
			IsProcessActive();
			m_running = false;
			if (m_oCtrlProc.IsHealthy() == true)
			{
				m_oCtrlProc.Reset();
			}
			ExitControl();
		}

		public string GetName()
		{
			return m_name;
		}

		// marks expired nodes, then rebuilds the tree without them
		private void Expire()
		{
			lock (m_objTreeLock)
			{
				DnsNode objRoot = m_objTree.GetRoot();
				if (objRoot.ExpireMatching(DateTime.Now.Ticks, CACHE_LIFETIME) > 0)
				{
					DnsTree objTree = new DnsTree();
					DnsNode objCopy = objRoot.CloneTree(objTree, true);
					if (objCopy != null)
					{
						objTree.GetRoot().MergeChildren(objCopy);
						m_objTree = objTree;
					}
				}
			}
		}

		private bool IsProcessActive()
		{
			return m_oCtrlProc.IsRegistered(m_name);
		}

		private bool EnterControl()
		{
			return m_oCtrlProc.IsAllowed(m_name);
		}

		private bool ExitControl()
		{
			return m_oCtrlProc.IsBlocked(m_name);
		}
	}
}
