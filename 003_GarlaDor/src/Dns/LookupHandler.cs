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
		private MessageQueue2 m_objMessages = null;

		public LookupHandler()
		{
			m_objMessages = new MessageQueue2();
		}

		public new INetServerPool GetClone()
		{
			return new LookupHandler();
		}

		public new void SendMessage(ProxyMessage objMsg)
		{
			if (objMsg != null)
			{
				lock (m_objMessages)
				{
					m_objMessages.Enqueue(objMsg);
					m_pendingCount++;
				}
			}
		}

		public new ProxyMessage ReceiveMessage()
		{
			ProxyMessage wrx = null;
			lock (m_objMessages)
			{
				if (m_objMessages.Length() > 0)
				{
					wrx = m_objMessages.Dequeue() as ProxyMessage;
				}
			}
			return wrx;
		}

		public new int Count()
		{
			return m_objMessages.Length();
		}
	}
}
