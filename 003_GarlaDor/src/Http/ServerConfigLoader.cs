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
		// the MaintenanceController that a protocol has joined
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
			JoinMaintenance();
		}

		// loads the maintenance config once per MaintenanceController (stop resets it: the next connection joins the
		// new one) and registers as settings observer; a join that fails is tried again by the next connection
		private void JoinMaintenance()
		{
			string strConfigFile = m_objConfig.Get("maintainancectrl");
			lock (typeof(ServerConfigLoader))
			{
				MaintenanceController objMaintenance = MaintenanceController.GET_Instance();
				if (strConfigFile != "" && MT_CTRL != objMaintenance)
				{
					if (MT_CTRL != null)
					{
						MT_CTRL.StopSessions();
						MT_CTRL = null;
					}
					try
					{
						objMaintenance.SetProtocol(CollisionController.GET_Instance());
						m_objMaintenanceResult = objMaintenance.LoadConfig(strConfigFile, CollisionController.GET_Instance());
						objMaintenance.StartSessions();
						MaintenanceController.ADD_MtObserver(this);
						MT_CTRL = objMaintenance;
					}
					catch (Exception e)
					{
						m_objMaintenanceResult = ErrorCatalog.GetError("ClsProtocolMsg.Init", e.Message + "; " + m_strName);
					}
				}
			}
		}

		// the settings pages: firewall, urlmonitor, idnwebshieldconfig; changes go into the entry in use (server config
		// reloaded: the new one) and the server config
		public void Observe(StringTable objMtObserverParam, MtObserverCallback fcnObserverCallback)
		{
			StringTable objConfig = ServerManager.BOS_SERVER_OBJ.GetServer(m_strName).GetConfig();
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
					objConfig.SetValue(arrKeys[i], objMtObserverParam.Get(arrKeys[i]));
				}
				objMtObserverParam.SetValue(arrKeys[i], objConfig.Get(arrKeys[i]));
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
			ErrorList objErrors = new ErrorList();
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
			IPEndPoint objLocal = (IPEndPoint)objSocket.Socket.LocalEndPoint;
			if (!IsServed(((IPEndPoint)objSocket.Socket.RemoteEndPoint).Address, objLocal.Address))
			{
				return;
			}
			objState.LocalAddress = objLocal.Address.ToString();
			objState.LocalPort = objLocal.Port;
			objState.m_objLocalServerIp = IPAddress.Any;

			objState.IsHttpProxyEnabled = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyEnabled) == ObserverConstants.CONST_ENABLED;
			objState.PrimaryServerAddress = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyIp);
			objState.PrimaryServerPort = GetNumber(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyPort, 0);
			objState.IsHttpsProxyEnabled = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyEnabled) == ObserverConstants.CONST_ENABLED;
			objState.SecondaryServerAddress = m_objConfig.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyIp);
			objState.SecondaryServerPort = GetNumber(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyPort, 0);
			objState.ConventionalPhishingWarningLevel = GetNumber("ConventionalPhishingWarningLevel", -1);
			objState.ConnectionMonitor = new ResettableEvent(false);

			// the clone's join errors (no Validate for it) go to the error trace
			JoinMaintenance();
			if (!m_objMaintenanceResult.IsValid())
			{
				TraceRouter.TRACE(AppConstants.TraceFileKey_GLOB_Lookup_Error, AppConstants.TraceLevelKey_GLOB_Lookup_Error,
					"\nServerConfigLoader.Initialize " + m_objMaintenanceResult.Error().FormatAll(), 1);
			}
			HttpTunnelHandler objHandler = new HttpTunnelHandler(m_objServerPool, GetNumber(AppConstants.TraceKey_TRACEING_Flag, 0), 0);
			objHandler.Start(objState, CollisionController.GET_Instance(), MaintenanceController.GET_Instance());
			objState.RunConnectionMonitor();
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
				bServed = true;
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
