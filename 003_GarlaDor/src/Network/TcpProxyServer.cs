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
	public class TcpProxyServer : ProxyServerBase, IUpdateObservable
	{
		private bool m_bObserving = false;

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
			Socket objSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			objSocket.Bind(m_objEndPoint);
			objSocket.Listen(100);
			m_objSocket = objSocket;
		}

		protected override void AcceptNext()
		{
			Socket objClient = m_objSocket.Accept();
			ServerQueue.SYNC_BIND_SOCKET(objClient);
		}

		// the proxy is reachable: record it and start the connection detection (ConnectionDetector), whose notices it takes
		protected override void OnListening()
		{
			IPEndPoint objLocal = (IPEndPoint)m_objSocket.LocalEndPoint;
			AppGlobals.SET_ServiceInfo("running", objLocal.Address.ToString(), objLocal.Port);
			if (!m_bObserving)
			{
				m_bObserving = true;
				AutomationController.ADD_AutObserver(this);
			}

			StringTable objAutObserverParam = new StringTable();
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey, AutomationConstants.AUT_OBSERVER_ValueKey_DetectConn);
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp, objLocal.Address.ToString());
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentPort, objLocal.Port.ToString());
			AutomationController.NOTIFY_AutObservers(objAutObserverParam, new UpdateObserverCallback(this.OnObserverNotified));
		}

		public void OnObserverNotified(StringTable objAutObserverParam)
		{
		}

		// the connection detection found another address of this computer: listen there from then on, with the same port, and call it back
		public void Subscribe(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback)
		{
			if (m_bRunning && objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey) == AutomationConstants.AUT_OBSERVER_ValueKey_UpdateConn)
			{
				Socket objOldSocket = m_objSocket;
				IPEndPoint objOldEndPoint = m_objEndPoint;
				try
				{
					m_objEndPoint = new IPEndPoint(IPAddress.Parse(objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp)), objOldEndPoint.Port);
					OpenSocket();
				}
				catch (Exception)
				{
					// not bound there: the listener stays, the detector notifies again
					m_objEndPoint = objOldEndPoint;
					return;
				}
				objOldSocket.Close();
				AppGlobals.SET_ServiceInfo("running", m_objEndPoint.Address.ToString(), m_objEndPoint.Port);
				fcnObserverCallback(objAutObserverParam);
			}
		}
	}
}
