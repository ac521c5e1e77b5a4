using System.Net;
using System.Net.Sockets;

namespace GarlaDor.Network
{
	/// <summary>
	/// a received datagram with the end point of its sender
	/// </summary>
	public class ProxyMessage : ReceivedMessage
	{
		private EndPoint m_objRemoteEndPoint = null;

		public EndPoint RemoteEndPoint
		{
			get{return this.m_objRemoteEndPoint;}
		}

		public ProxyMessage(byte[] buffer, Socket os, EndPoint remote) : base(buffer, os)
		{
			m_objRemoteEndPoint = remote;
		}
	}
}
