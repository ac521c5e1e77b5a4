using System;
using GarlaDor.Network;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Inbound pool of the IdnDns server (the DNS counterpart of HttpProxyWorkflow): keeps the datagrams the
	/// listener hands over and starts one ServerDnsLookup server per datagram, whose protocol takes it with ReceiveMessage.
	/// </summary>
	public class LookupHandler : GarlaDor.Http.HttpProxyWorkflow, INetServerPool
	{
		public new INetServerPool GetClone()
		{
			return new LookupHandler();
		}

		public new void SendMessage(ProxyMessage objMsg)
		{
			if (objMsg != null)
			{
				lock (m_messageQueue)
				{
					m_messageQueue.Enqueue(objMsg);
					m_pendingCount++;
				}
			}
		}

		public new ProxyMessage ReceiveMessage()
		{
			ProxyMessage result = null;
			lock (m_messageQueue)
			{
				if (m_messageQueue.Length() > 0)
				{
					result = m_messageQueue.Dequeue() as ProxyMessage;
				}
			}
			return result;
		}

		public new int Count()
		{
			return m_messageQueue.Length();
		}
	}
}
