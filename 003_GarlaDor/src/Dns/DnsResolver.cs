using System;

using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Network;
using GarlaDor.Services;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Resolves a host name to its A records, iteratively from the root servers (NameServerList) through the DNS cache,
	/// and looks the host up in the hosts file.
	/// </summary>
	public class DnsResolver
	{
		private INetServerPool m_objWflContext = null;
		private string m_strLocalAddress = "";
		private int m_nTimeout = 40;	// seconds
		private bool m_bSuccess = false;
		private bool m_bNameError = false;
		private bool m_bHostsEntry = false;
		private string m_strHost = "";
		private ushort m_nDnsTypeA = 1;

		public DnsResolver(INetServerPool objWflContext, string strLocalAddress)
		{
			m_objWflContext = objWflContext;
			m_strLocalAddress = strLocalAddress;
		}

		public void SetTimeout(int nSeconds)
		{
			m_nTimeout = nSeconds;
		}

		// first A record of the host, the others follow as NextRecord; null if not resolved
		public DnsRecord Resolve(string strHost)
		{
			DnsRecord objResult = null;
			DnsRequestHandler objHandler = null;
			m_bSuccess = false;
			m_bNameError = false;
			m_bHostsEntry = false;
			m_strHost = strHost;
			try
			{
				DnsName objName = new DnsName();
				foreach (string strLabel in strHost.Trim().TrimEnd('.').ToLower().Split('.'))
				{
					byte[] btsLabel = System.Text.Encoding.ASCII.GetBytes(strLabel);
					objName.Add((byte)btsLabel.Length, btsLabel);
				}

				objHandler = new DnsRequestHandler(512, 512);
				objHandler.LocalAddress = m_strLocalAddress;
				objHandler.m_objWflContext = m_objWflContext;
				objHandler.m_nTargetType2Resolve = m_nDnsTypeA;
				objHandler.HostToResolve = objName;
				objHandler.Worker = new ResettableEvent(false);
				objHandler.Responder = new DnsTunnelHandler();

				DnsTree objCacheTree = DnsCache.SYNC_GET_TREE();
				lock (objHandler)
				{
					objHandler.LoadFromCache(objCacheTree, null, objName);
					objHandler.NavigateNext();
					if (!objHandler.CurrentNode.Resolved)
					{
						objHandler.StartResolving();
						objHandler.ResolveAndReply();
					}
				}
				if (!objHandler.CurrentNode.Resolved)
				{
					objHandler.Worker.Wait(m_nTimeout * 1000);
				}
				lock (objHandler)
				{
					objHandler.closed = true;
					objHandler.Running = false;
					objHandler.Waiter.Set();
					DnsNode objNode = objHandler.CurrentNode;
					if (objNode.Resolved && objNode.ResolvedTarget != null && objNode.ResolvedTarget.m_nType == m_nDnsTypeA)
					{
						objResult = objNode.ResolvedTarget;
						m_bSuccess = true;
					}
					m_bNameError = !m_bSuccess && objHandler.Query != null && objHandler.Query.GetRcode() == DnsMessage.RCODE_NXDOMAIN;
				}
				DnsCache.SYNC_MERGE(objHandler.GetCache());
			}
			catch (Exception e)
			{
				Logger.LOG_Exception(e, strHost, "DnsResolver.Resolve", "");
			}
			finally
			{
				if (objHandler != null)
				{
					objHandler.CloseSockets();
				}
			}
			return objResult;
		}

		public bool WasSuccessful()
		{
			return m_bSuccess;
		}

		// the last lookup was answered: the name does not exist
		public bool IsNameError()
		{
			return m_bNameError;
		}

		// looks the last resolved host up in the hosts file
		public void CheckHostsFile()
		{
			m_bHostsEntry = HostsController.GET_Instance().ContainsAccessHost(m_strHost);
		}

		public bool HasHostsEntry()
		{
			return m_bHostsEntry;
		}
	}
}
