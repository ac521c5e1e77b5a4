using System;
using System.Net;
using System.Net.Sockets;
using GarlaDor.Common;
using GarlaDor.Automation;

namespace GarlaDor.Network
{
	/// <summary>
	/// TCP server of the server config: the ServerHttpListener entry accepts the browser connections on its ip/port
	/// and hands each socket to a pool of the ServerQueue; a clone of the ServerHttpLookup entry serves one
	/// accepted connection through its protocol (ServerConfigLoader).
	/// </summary>
	public class TcpProxyServer : ProxyServerBase
	{
		public TcpProxyServer(INetProtocol objNetProtocolPrototype) : base(objNetProtocolPrototype)
		{
		}

		protected override string GetErrorSource()
		{
			return "CBosTcpServer";
		}

		protected override ProxyServerBase NewServer(INetProtocol objNetProtocolPrototype)
		{
			return new TcpProxyServer(objNetProtocolPrototype);
		}

		protected override void OpenSocket()
		{
			m_objSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			m_objSocket.Bind(m_objEndPoint);
			m_objSocket.Listen(100);
		}

		protected override void AcceptNext()
		{
			Socket objClient = m_objSocket.Accept();
			ServerQueue.SYNC_BIND_SOCKET(objClient);
		}

		// the proxy is reachable: record it and start the connection detection (ConnectionDetector)
		protected override void OnListening()
		{
			IPEndPoint objLocal = (IPEndPoint)m_objSocket.LocalEndPoint;
			AppGlobals.SET_ServiceInfo("running", objLocal.Address.ToString(), objLocal.Port);

			StringTable objAutObserverParam = new StringTable();
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey, AutomationConstants.AUT_OBSERVER_ValueKey_DetectConn);
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp, objLocal.Address.ToString());
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentPort, objLocal.Port.ToString());
			AutomationController.NOTIFY_AutObservers(objAutObserverParam, new UpdateObserverCallback(this.OnObserverNotified));
		}

		public void OnObserverNotified(StringTable objAutObserverParam)
		{
		}
	}
}
