using System;
using System.Net;
using System.Net.Sockets;

namespace GarlaDor.Network
{
	/// <summary>
	/// UDP server of the server config (IdnDns): the ServerDnsListener entry receives the datagrams on its ip/port
	/// and hands each one with its sender to a pool of the ServerQueue; a clone of the ServerDnsLookup entry
	/// serves one datagram through its protocol (ServerConfigReader).
	/// </summary>
	public class UdpProxyServer : ProxyServerBase
	{
		public UdpProxyServer(INetProtocol objNetProtocolPrototype) : base(objNetProtocolPrototype)
		{
		}

		protected override string GetErrorSource()
		{
			return "CBosUdpServer";
		}

		protected override ProxyServerBase NewServer(INetProtocol objNetProtocolPrototype)
		{
			return new UdpProxyServer(objNetProtocolPrototype);
		}

		protected override void OpenSocket()
		{
			m_objSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_objSocket.Bind(m_objEndPoint);
		}

		protected override void AcceptNext()
		{
			Socket objSocket = m_objSocket;
			byte[] arrBuffer = new byte[512];
			EndPoint objSender = new IPEndPoint(IPAddress.Any, 0);
			int nReceived = objSocket.ReceiveFrom(arrBuffer, 0, arrBuffer.Length, SocketFlags.None, ref objSender);
			byte[] arrMessage = new byte[nReceived];
			Array.Copy(arrBuffer, 0, arrMessage, 0, nReceived);
			ServerQueue.SYNC_SEND_MESSAGE(new ProxyMessage(arrMessage, objSocket, objSender));
		}
	}
}
