using System;
using System.Net;
using System.Threading;
using GarlaDor.Common;
using GarlaDor.Network;

namespace GarlaDor.Dns
{
	/// <summary>
	/// DNS protocol of the IdnDns servers: takes one received datagram from the pool, makes it a DnsRequest
	/// in the RequestRegistry and wakes the lookup workflow until it has taken the request.
	/// </summary>
	public class ServerConfigReader : INetProtocol
	{
		private string m_strName = "";
		private INetServer m_objParentServer = null;
		private INetServerPool m_objServerPool = null;

		public ServerConfigReader()
		{
		}

		public string GetName()
		{
			return m_strName;
		}

		public void SetName(string name)
		{
			m_strName = name;
		}

		public void SetParentServer(INetServer objParentServer)
		{
			m_objParentServer = objParentServer;
		}

		public void SetServerPool(INetServerPool serverPool)
		{
			m_objServerPool = serverPool;
		}

		public void Configure(string procTemplate, StringTable netProtocolCfg)
		{
			m_strName = procTemplate;
		}

		public ResultBase Validate()
		{
			return new SuccessResult();
		}

		public bool IsReady()
		{
			return m_objServerPool != null;
		}

		public INetProtocol GetClone()
		{
			ServerConfigReader objClone = new ServerConfigReader();
			objClone.m_strName = m_strName;
			objClone.m_objParentServer = m_objParentServer;
			return objClone;
		}

		public void Initialize()
		{
			ProxyMessage objMessage = m_objServerPool.ReceiveMessage();
			if (objMessage != null && objMessage.HasContent() && objMessage.RemoteEndPoint != null)
			{
				string strLocalAddress = ((IPEndPoint)objMessage.Socket.LocalEndPoint).Address.ToString();
				DnsRequest objRequest = new DnsRequest(objMessage.Message, objMessage.Socket, objMessage.RemoteEndPoint, m_objServerPool, strLocalAddress);
				// a query the client repeats while it is looked up (less than a minute) is dropped
				if (!RequestTimeoutList.SYNC_ADD_REQUEST(objRequest.Message, DateTime.Now.Ticks))
				{
					return;
				}
				RequestRegistry.SYNC_ADD_REQUEST(objRequest);
				// the workflow takes one request each time it is woken; a wake while it is busy is lost
				RequestRegistry.SYNC_WAKE_LOOKUP(m_strName, m_objParentServer);
				for (int i = 0; i < 500 && RequestRegistry.SYNC_IS_WAITING(objRequest); i++)
				{
					Thread.Sleep(20);
					RequestRegistry.SYNC_WAKE_LOOKUP(m_strName, m_objParentServer);
				}
			}
		}

		public void Release()
		{
		}
	}
}
