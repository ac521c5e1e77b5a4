using System;
using System.Text;
using System.Net.Sockets;
using GarlaDor.Common;

namespace GarlaDor.Network
{
	/// <summary>
	/// The inbound pools of the service (HttpProxyWorkflow for the proxy, LookupHandler for IdnDns).
	/// The listener hands each accepted socket or received datagram to the pools in turn.
	/// </summary>
	public class ServerQueue
	{
		public static ServerQueue SERVER_QUEUE_OBJ = null;
		// the queue of the datagram listeners (UdpProxyServer: IdnDns), beside the proxy's queue of the connection listeners
		public static ServerQueue DATAGRAM_QUEUE_OBJ = null;

		private ObjectDictionary m_oPools = null;
		private int m_nNext = 0;

		public ServerQueue()
		{
			m_oPools = new ObjectDictionary();
		}

		public static ServerQueue NEW_SERVER_QUEUE()
		{
			// new SINGLETON
			ServerQueue.SERVER_QUEUE_OBJ = new ServerQueue();
			return ServerQueue.SERVER_QUEUE_OBJ;
		}

		public static ServerQueue NEW_DATAGRAM_QUEUE()
		{
			ServerQueue.DATAGRAM_QUEUE_OBJ = new ServerQueue();
			return ServerQueue.DATAGRAM_QUEUE_OBJ;
		}

		// hands an accepted connection to the next pool and wakes it
		public static bool SYNC_BIND_SOCKET(Socket objSocket)
		{
			bool bDone = false;
			ServerQueue objQueue = ServerQueue.SERVER_QUEUE_OBJ;
			INetServerPool objPool = null;
			if (objQueue != null)
			{
				objPool = objQueue.NextPool();
			}
			if (objPool != null)
			{
				objPool.BindSocket(new ConnectedSocket(objSocket, 0));
				objPool.StopControlProcess();
				bDone = true;
			}
			else
			{
				objSocket.Close();
			}
			return bDone;
		}

		// hands a received datagram to the next pool and wakes it
		public static bool SYNC_SEND_MESSAGE(ProxyMessage objMessage)
		{
			bool bDone = false;
			ServerQueue objQueue = ServerQueue.DATAGRAM_QUEUE_OBJ;
			INetServerPool objPool = null;
			if (objQueue != null)
			{
				objPool = objQueue.NextPool();
			}
			if (objPool != null)
			{
				objPool.SendMessage(objMessage);
				objPool.StopControlProcess();
				bDone = true;
			}
			return bDone;
		}

		// one pool per inbound port: cloned from the pool prototype, given the server prototype, started
		public void Initialize(int nInPorts, INetServer objServerPrototype, INetServerPool objPoolPrototype, int nMaxServers)
		{
			for (int i = 0; i < nInPorts; i++)
			{
				INetServerPool objPool = objPoolPrototype.GetClone();
				objPool.AddServerAt(i, objServerPrototype, nMaxServers);
				objPool.Start();
				m_oPools.Add(objPool.GetName(), objPool);
			}
		}

		// a new server prototype (server config reloaded) for every pool
		public void SetServer(INetServer objServerPrototype)
		{
			for (int i = 0; i < m_oPools.Count(); i++)
			{
				((INetServerPool)m_oPools.Get(i)).AddServer(i, objServerPrototype);
			}
		}

		private INetServerPool NextPool()
		{
			INetServerPool objPool = null;
			lock (this)
			{
				int nCount = m_oPools.Count();
				if (nCount > 0)
				{
					if (m_nNext >= nCount)
					{
						m_nNext = 0;
					}
					objPool = (INetServerPool)m_oPools.Get(m_nNext);
					m_nNext++;
				}
			}
			return objPool;
		}

		public string DescribeServers()
		{
			StringBuilder res = new StringBuilder();
			for (int i = 0; i < m_oPools.Count(); i++)
			{
				INetServerPool objPool = (INetServerPool)m_oPools.Get(i);
				res.Append("\n" + objPool.GetStatus() + ", " + objPool.Count().ToString() + " pending");
			}
			return res.ToString();
		}

		public string GetStatus()
		{
			return DescribeServers();
		}
	}
}
