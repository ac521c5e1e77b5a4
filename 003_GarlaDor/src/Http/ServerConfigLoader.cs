using System;
using System.Net;
using System.Net.Sockets;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Pages;
using GarlaDor.Services;

namespace GarlaDor.Http
{
	/// <summary>
	/// HTTP protocol of the proxy's servers: takes one accepted connection from the pool, sets up its
	/// ProxyConnection from the server config entry and runs HttpTunnelHandler on it until the connection ends.
	/// The entry naming the maintenance config (maintainancectrl) joins the admin pages and answers their settings commands.
	/// </summary>
	public class ServerConfigLoader : INetProtocol, IMtObservable
	{
		// the protocol registered with the MaintenanceController it has loaded
		private static ServerConfigLoader MT_OBSERVER = null;
		private static MaintenanceController MT_CTRL = null;
		private ResultBase m_objMaintenanceResult = new SuccessResult();

		private string m_strName = "";
		private INetServer m_objParentServer = null;
		private INetServerPool m_objServerPool = null;
		private StringTable m_objConfig = new StringTable();
		private ProxyConnection m_objConnection = null;
		private ResultBase m_objIdnCcdResult = new SuccessResult();

		public ServerConfigLoader()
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

		// the properties of the server config entry; read again for every connection
		public void Configure(string procTemplate, StringTable netProtocolCfg)
		{
			m_strName = procTemplate;
			m_objConfig = netProtocolCfg;
			// the entry naming the IDN-CCD config (idnccdctrl) starts the look-alike checks, once for the program
			string strIdnCcdFile = m_objConfig.Get("idnccdctrl");
			if (strIdnCcdFile != "" && CollisionController.GET_Instance() == null)
			{
				CollisionController objCollisionCtrl = new CollisionController();
				m_objIdnCcdResult = objCollisionCtrl.LoadConfig(strIdnCcdFile);
				if (m_objIdnCcdResult.IsValid())
				{
					CollisionController.SET_Instance(objCollisionCtrl);
					objCollisionCtrl.Start();
				}
			}
			JoinMaintenance(true);
		}

		// loads the maintenance config (once per MaintenanceController: stop resets it, the next connection loads it
		// again) and registers as settings observer; an entry read again (server config reloaded) hands its properties
		// to the registered observer, so that the pages change the entry in use
		private void JoinMaintenance(bool bConfigure)
		{
			string strConfigFile = m_objConfig.Get("maintainancectrl");
			if (strConfigFile == "")
			{
				return;
			}
			lock (typeof(ServerConfigLoader))
			{
				MaintenanceController objMaintenance = MaintenanceController.GET_Instance();
				if (MT_CTRL == objMaintenance)
				{
					if (bConfigure)
					{
						MT_OBSERVER.m_objConfig = m_objConfig;
					}
					return;
				}
				if (MT_CTRL != null)
				{
					MT_CTRL.StopSessions();
				}
				MT_CTRL = objMaintenance;
				MT_OBSERVER = this;
				m_objMaintenanceResult = objMaintenance.LoadConfig(strConfigFile, CollisionController.GET_Instance());
				objMaintenance.SetProtocol(CollisionController.GET_Instance());
				objMaintenance.StartSessions();
				MaintenanceController.ADD_MtObserver(this);
			}
		}

		// the settings pages: firewall, urlmonitor, idnwebshieldconfig; changes go into the entry and the server config
		public void Observe(StringTable objMtObserverParam, MtObserverCallback fcnObserverCallback)
		{
			string strCommand = objMtObserverParam.Get(ObserverConstants.MT_OBSERVER_CommandKey);
			string[] arrKeys = new string[0];
			bool bChange = false;
			if (strCommand == ObserverConstants.MT_OBSERVER_Command_GetPort)
			{
				objMtObserverParam.SetValue(ObserverConstants.MT_OBSERVER_ValueKey_Port, AppGlobals.SERVICE_PORT.ToString());
			}
			else if (strCommand == ObserverConstants.MT_OBSERVER_Command_GetBaseUrl)
			{
				objMtObserverParam.SetValue(ObserverConstants.MT_OBSERVER_ValueKey_BaseUrl, "http://" + AppGlobals.SERVICE_IP + ":" + AppGlobals.SERVICE_PORT + "/");
			}
			else if (strCommand == ObserverConstants.MT_OBSERVER_Command_ObtainProxySettingsApp || strCommand == ObserverConstants.MT_OBSERVER_Command_ChangeProxySettingsApp)
			{
				arrKeys = new string[] { ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyIp, ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyPort,
					ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyEnabled, ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyIp,
					ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyPort, ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyEnabled };
				bChange = strCommand == ObserverConstants.MT_OBSERVER_Command_ChangeProxySettingsApp;
			}
			else if (strCommand == ObserverConstants.MT_OBSERVER_Command_UrlMonitor)
			{
				arrKeys = new string[] { "ConventionalPhishingWarningLevel" };
				bChange = objMtObserverParam.Contains(arrKeys[0]);
			}
			else if (strCommand == ObserverConstants.MT_OBSERVER_Command_Firewall || strCommand == ObserverConstants.MT_OBSERVER_Command_GetFirewallSettings)
			{
				arrKeys = new string[] { "firewall", "netmask" };
				bChange = strCommand == ObserverConstants.MT_OBSERVER_Command_Firewall;
			}
			else
			{
				return;
			}
			for (int i = 0; i < arrKeys.Length; i++)
			{
				if (bChange && objMtObserverParam.Contains(arrKeys[i]))
				{
					m_objConfig.SetValue(arrKeys[i], objMtObserverParam.Get(arrKeys[i]));
				}
				objMtObserverParam.SetValue(arrKeys[i], m_objConfig.Get(arrKeys[i]));
			}
			if (bChange)
			{
				ResultBase objResult = ServerManager.REWRITE_Config();
				if (!objResult.IsValid())
				{
					objMtObserverParam.SetValue(ObserverConstants.MT_OBSERVER_ValueKey_ErrorMessage, objResult.Error().FormatAll());
				}
			}
			fcnObserverCallback(objMtObserverParam);
		}

		public ResultBase Validate()
		{
			ResultBase objResult = new SuccessResult();
			string[] arrNumbers = new string[] { "clientbuffersize", "serverbuffersize", "connectionlimit",
				ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyPort, ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyPort,
				"ConventionalPhishingWarningLevel", AppConstants.TraceKey_TRACEING_Flag };
			ErrorList objErrors = new ErrorList();
			int nValue = 0;
			for (int i = 0; i < arrNumbers.Length; i++)
			{
				string strValue = m_objConfig.Get(arrNumbers[i]);
				if (strValue != "" && !Int32.TryParse(strValue, out nValue))
				{
					objErrors.Add(ErrorCatalog.GetError("ClsProtocolMsg.Init", arrNumbers[i] + ": " + strValue + "; " + m_strName));
				}
			}
			if (!m_objIdnCcdResult.IsValid())
			{
				objErrors.Add(m_objIdnCcdResult.Error());
			}
			if (!m_objMaintenanceResult.IsValid())
			{
				objErrors.Add(m_objMaintenanceResult.Error());
			}
			if (objErrors.Count() > 0)
			{
				objResult = new ErrorList(objErrors);
			}
			return objResult;
		}

		public bool IsReady()
		{
			return m_objServerPool != null && Validate().IsValid();
		}

		public INetProtocol GetClone()
		{
			ServerConfigLoader objClone = new ServerConfigLoader();
			objClone.m_strName = m_strName;
			objClone.m_objParentServer = m_objParentServer;
			objClone.m_objConfig = m_objConfig;
			return objClone;
		}

		// serves the next connection of the pool until it is closed
		public void Initialize()
		{
			ConnectedSocket objSocket = m_objServerPool.GetSocket();
			if (objSocket == null)
			{
				return;
			}
			ProxyConnection objState = new ProxyConnection(GetNumber("clientbuffersize", 1024), GetNumber("serverbuffersize", 10240),
				GetNumber("connectionlimit", 65536), 1);
			m_objConnection = objState;
			objState.ClientSocket = objSocket.Socket;
			objState.m_objParentWorkflowContext = m_objServerPool;
			try
			{
				IPEndPoint objLocal = (IPEndPoint)objSocket.Socket.LocalEndPoint;
				if (!IsServed(((IPEndPoint)objSocket.Socket.RemoteEndPoint).Address, objLocal.Address))
				{
					return;
				}
				objState.ResolverName = objLocal.Address.ToString();
				objState.ConnectionId = objLocal.Port;
				objState.m_objLocalServerIp = IPAddress.Any;

				objState.IsBusy = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyEnabled) == ObserverConstants.CONST_ENABLED;
				objState.PrimaryServerAddress = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyIp);
				objState.PrimaryServerPort = GetNumber(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyPort, 0);
				objState.IsClientShutdown = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyEnabled) == ObserverConstants.CONST_ENABLED;
				objState.SecondaryServerAddress = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyIp);
				objState.SecondaryServerPort = GetNumber(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyPort, 0);
				objState.LastErrorCode = GetNumber("ConventionalPhishingWarningLevel", -1);
				objState.ConnectionMonitor = new ResettableEvent(false);

				JoinMaintenance(false);
				HttpTunnelHandler objHandler = new HttpTunnelHandler(m_objServerPool, GetNumber(AppConstants.TraceKey_TRACEING_Flag, 0), 0);
				objHandler.Start(objState, CollisionController.GET_Instance(), MaintenanceController.GET_Instance());
				objState.RunConnectionMonitor();
			}
			finally
			{
				objState.CloseAllSockets();
			}
		}

		// ends the connection being served
		public void Release()
		{
			ProxyConnection objState = m_objConnection;
			if (objState != null)
			{
				objState.StopMonitor();
				objState.CloseAllSockets();
			}
		}

		// firewall of the entry (page firewall): off (or none) serves every client, net the clients of the proxy's
		// network under netmask, ip only the proxy's own address
		private bool IsServed(IPAddress objClient, IPAddress objLocal)
		{
			string strFirewall = m_objConfig.Get("firewall");
			bool bServed = strFirewall == "" || strFirewall == "off" || objClient.Equals(objLocal);
			IPAddress objMask = null;
			if (!bServed && strFirewall == "net" && IPAddress.TryParse(m_objConfig.Get("netmask"), out objMask))
			{
				byte[] arrClient = objClient.GetAddressBytes();
				byte[] arrLocal = objLocal.GetAddressBytes();
				byte[] arrMask = objMask.GetAddressBytes();
				bServed = arrClient.Length == arrMask.Length && arrLocal.Length == arrMask.Length;
				for (int i = 0; i < arrMask.Length && bServed; i++)
				{
					bServed = (arrClient[i] & arrMask[i]) == (arrLocal[i] & arrMask[i]);
				}
			}
			return bServed;
		}

		private int GetNumber(string key, int nDefault)
		{
			int nValue = nDefault;
			string strValue = m_objConfig.Get(key);
			if (strValue != "" && !Int32.TryParse(strValue, out nValue))
			{
				nValue = nDefault;
			}
			return nValue;
		}
	}
}
