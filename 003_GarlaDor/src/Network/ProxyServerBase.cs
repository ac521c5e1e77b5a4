using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using GarlaDor.Common;
using GarlaDor.Services;

namespace GarlaDor.Network
{
	/// <summary>
	/// INetServer part shared by TcpProxyServer and UdpProxyServer: one entry of the server config.
	/// Without a pool it is a listener (ip/port of its config) that hands what it receives to the ServerQueue;
	/// with a pool (set by the pool that started it) it serves one connection or datagram through a clone of its protocol.
	/// </summary>
	public abstract class ProxyServerBase : INetServer, ILifecycle
	{
		protected INetProtocol m_objProtocol = null;
		protected INetProtocol m_objCurrentProtocol = null;
		protected INetServerPool m_objServerPool = null;
		protected StringTable m_objConfig = new StringTable();
		protected ResultBase m_objLastResult = new SuccessResult();
		protected string m_strName = "";
		protected Socket m_objSocket = null;
		protected IPEndPoint m_objEndPoint = null;
		protected bool m_bRunning = false;
		private IServiceRunner m_oCtrlProc = null;

		protected ProxyServerBase(INetProtocol objNetProtocolPrototype)
		{
			m_objProtocol = objNetProtocolPrototype;
		}

		// error source of the catalog: "CBosTcpServer" / "CBosUdpServer"
		protected abstract string GetErrorSource();

		protected abstract ProxyServerBase NewServer(INetProtocol objNetProtocolPrototype);

		// binds m_objSocket to m_objEndPoint
		protected abstract void OpenSocket();

		// waits for the next connection or datagram and hands it to the ServerQueue
		protected abstract void AcceptNext();

		public INetServer GetClone()
		{
			ProxyServerBase objServer = NewServer(m_objProtocol);
			objServer.m_strName = m_strName;
			objServer.m_objConfig = m_objConfig;
			objServer.m_objLastResult = m_objLastResult;
			return objServer;
		}

		public INetProtocol GetNetProtocolClone()
		{
			return m_objProtocol.GetClone();
		}

		public INetProtocol GetCurrentNetProtocol()
		{
			return m_objProtocol;
		}

		public void ApplyConfig(string strSvrTemplate, StringTable objServerConfig)
		{
			m_strName = strSvrTemplate;
			m_objConfig = objServerConfig;
			ErrorList objErrors = new ErrorList();
			try
			{
				IPAddress objIp = IPAddress.Any;
				if (GetProperty("ip") != "")
				{
					objIp = IPAddress.Parse(GetProperty("ip"));
				}
				m_objEndPoint = new IPEndPoint(objIp, Int32.Parse(GetProperty("port")));

				// runs once on a fresh clone of the server prototype (ServerManager.LoadFile): the protocol prototype, cloned for the entry
				m_objProtocol = m_objProtocol.GetClone();
				m_objProtocol.SetName(strSvrTemplate);
				m_objProtocol.SetParentServer(this);
				m_objProtocol.Configure(strSvrTemplate, objServerConfig);
				ResultBase objResult = m_objProtocol.Validate();
				if (!objResult.IsValid())
				{
					objErrors.Add(objResult.Error());
				}
			}
			catch (Exception e)
			{
				objErrors.Add(ErrorCatalog.GetError(GetErrorSource() + ".InitServer", e.Message + "; " + strSvrTemplate));
			}
			m_objLastResult = new SuccessResult();
			if (objErrors.Count() > 0)
			{
				m_objLastResult = new ErrorList(objErrors);
			}
		}

		public ResultBase GetLastResult()
		{
			return m_objLastResult;
		}

		// the value of a config property ("" if the entry has none)
		public string GetProperty(string strKey)
		{
			return m_objConfig.Get(strKey);
		}

		// the entry as a <serverconfig> element of the server config (ServerManager.BuildConfigXml), paths relative again
		public string GetConfigXml()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\t<serverconfig name=\"" + m_strName + "\">\r\n");
			sb.Append("\t\t<properties>\r\n");
			for (int i = 0; i < m_objConfig.Count(); i++)
			{
				sb.Append("\t\t\t<property key=\"" + m_objConfig.GetKeyAt(i)
					+ "\" value=\"" + GarlaDor.Configuration.RelativePathResolver.RESET_Relative2AbsolutePath(m_objConfig.Get(i)) + "\"/>\r\n");
			}
			sb.Append("\t\t</properties>\r\n");
			sb.Append("\t</serverconfig>\r\n");
			return sb.ToString();
		}

		public void Start()
		{
			if (IsRunning())
			{
				return;
			}
			if (m_objServerPool == null)
			{
				try
				{
					OpenSocket();
				}
				catch (Exception e)
				{
					CloseSocket();
					m_objLastResult = ErrorCatalog.GetError(GetErrorSource() + ".InitServer", e.Message + "; " + m_strName + " " + m_objEndPoint);
					return;
				}
				OnListening();
			}
			m_bRunning = true;
			m_oCtrlProc = new WorkerProcess(this);
			m_oCtrlProc.Unregister(m_strName);
			m_oCtrlProc.Start();
		}

		// the listener is bound
		protected virtual void OnListening()
		{
		}

		public void Open()
		{
			if (m_objServerPool == null)
			{
				while (m_bRunning)
				{
					Socket objSocket = m_objSocket;
					try
					{
						AcceptNext();
					}
					catch (Exception e)
					{
						if (m_bRunning && objSocket == m_objSocket)	// not a socket replaced by another address
						{
							m_objLastResult = ErrorCatalog.GetError(GetErrorSource() + ".StartWorkflow", e.Message + "; " + m_strName);
							m_oCtrlProc.Sleep(100);
						}
					}
				}
			}
			else
			{
				INetProtocol objProtocol = m_objProtocol.GetClone();
				m_objCurrentProtocol = objProtocol;
				try
				{
					objProtocol.SetParentServer(this);
					objProtocol.SetServerPool(m_objServerPool);
					objProtocol.Initialize();
				}
				catch (Exception e)
				{
					m_objLastResult = ErrorCatalog.GetError(GetErrorSource() + ".StartWorkflow", e.Message + "; " + m_strName);
				}
				finally
				{
					objProtocol.Release();
					m_bRunning = false;
				}
			}
		}

		public void Shutdown()
		{
			m_bRunning = false;
			if (m_objServerPool == null)
			{
				CloseSocket();
			}
			else if (m_objCurrentProtocol != null)
			{
				m_objCurrentProtocol.Release();
			}
		}

		public void Stop()
		{
			if (m_oCtrlProc != null)
			{
				if (m_oCtrlProc.IsPaused() == false)
				{
					m_oCtrlProc.Stop();
				}
			}
		}

		public void Reset()
		{
			Stop();
			Start();
		}

		public string GetName()
		{
			return m_strName;
		}

		public void SetName(string name)
		{
			m_strName = name;
		}

		public StringTable GetConfig()
		{
			return m_objConfig;
		}

		public bool IsRunning()
		{
			bool bRunning = false;
			if (m_oCtrlProc != null)
			{
				bRunning = !m_oCtrlProc.IsPaused();
			}
			return bRunning;
		}

		public string GetStatus()
		{
			string strStatus = "stopped";
			if (IsRunning())
			{
				strStatus = "running";
				if (m_objServerPool == null && m_objEndPoint != null)
				{
					strStatus = "listening " + m_objEndPoint.ToString();
				}
			}
			if (!m_objLastResult.IsValid())
			{
				strStatus = strStatus + " " + m_objLastResult.Error().FormatAll();
			}
			return strStatus;
		}

		public bool CanStart()
		{
			return IsEnabled() && !IsRunning();
		}

		public bool IsConnected()
		{
			bool bConnected = false;
			if (m_objSocket != null)
			{
				bConnected = m_objSocket.IsBound;
			}
			return bConnected;
		}

		public bool IsEnabled()
		{
			return m_objLastResult.IsValid();
		}

		public void Sleep(int nSleepTime)
		{
			m_oCtrlProc.Sleep(nSleepTime);
		}

		public void SetServerPool(INetServerPool serverPool)
		{
			m_objServerPool = serverPool;
		}

		public void Flush()
		{
			Stop();
			CloseSocket();
			m_objLastResult = new SuccessResult();
		}

		protected void CloseSocket()
		{
			Socket objSocket = m_objSocket;
			m_objSocket = null;
			if (objSocket != null)
			{
				try
				{
					objSocket.Close();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
