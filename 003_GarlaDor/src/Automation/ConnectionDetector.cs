using System;
using System.Net;
using System.Net.Sockets;

namespace GarlaDor.Automation {
	using ResultBase = GarlaDor.Common.ResultBase;
	using SuccessResult = GarlaDor.Common.SuccessResult;
	using ErrorCatalog = GarlaDor.Common.ErrorCatalog;
	using ErrorList = GarlaDor.Common.ErrorList;
	using StringTable = GarlaDor.Common.StringTable;
	using WorkerProcess = GarlaDor.Services.WorkerProcess;
	using ILifecycle = GarlaDor.Services.ILifecycle;
	using IServiceRunner = GarlaDor.Services.IServiceRunner;
	/// <summary>
	/// ConnectionDetector detects the network connection
	/// </summary>
	public class ConnectionDetector : AutomationBase, ILifecycle {
		private IServiceRunner m_oCtrlProc = null;
		private bool m_bThreadStarted = false;
		private string m_strWorkflow = "IBosLwWorkflow.zx15";

		private int m_nCurrentPort = 0;
		private string m_strCurrentIp = "";
		private bool m_bChangeProxy = false;
		private string m_strProxyIp = "";
		private int m_nProxyPort = 0;
		private int m_nTimeIntervallMS = 5000;
		private string m_strLOOPBACK_IP = "127.0.0.1";
		private string m_strInternalIpList = "10.0";

		public static ConnectionDetector OBJ_AUT_CONNECTION = null;
		
		#region constructor
		private ConnectionDetector() {}
		public ConnectionDetector(string strName, StringTable objAutConfig, AutomationController objParent) : base(strName, objAutConfig, objParent) {}
		#endregion

		#region STATIC methods
		/// <summary>
		/// Current Automation
		/// </summary>
		/// <returns></returns>
		public static ConnectionDetector GET_Instance() {
			return ConnectionDetector.OBJ_AUT_CONNECTION;
		}

		/// <summary>
		/// Current Automation
		/// </summary>
		/// <returns></returns>
		public static void SET_Instance(ConnectionDetector objCurrentAutConn) {
			ConnectionDetector.OBJ_AUT_CONNECTION = objCurrentAutConn;
		}


		#endregion
		/// <summary>
		/// STOP the method.
		/// </summary>
		public void Shutdown() { 
			this.PrepareProcess();
			this.IsProcessActive();
			m_bThreadStarted = false;
			if(m_oCtrlProc.IsHealthy()) 
			{	m_oCtrlProc.Reset(); }
			this.ReleaseProcess();
		}
		
		/// <summary>
		/// MAIN FUNCTION: detect the network connection
		/// </summary>
		public void Open() {

			try {

				m_bThreadStarted = true;
				this.TraceMessage("*************** BEGIN CONNECTION DETECTION: ",  m_strCurrentIp, ":", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
				while(enabled && m_bThreadStarted) {
					int n100ScheduleTime = m_nTimeIntervallMS;// 5000ms
					
					this.PrepareProcess();
					this.IsProcessActive();
					if(m_bThreadStarted) {
						
						string strCurrentCallIp = DetectCurrentIp();
						if(strCurrentCallIp.Length==0 && m_strCurrentIp!=m_strLOOPBACK_IP) {
							strCurrentCallIp = m_strLOOPBACK_IP;
							this.TraceMessage("NO CONNECTION DETECTION POSSIBLE new connection will be: ",  strCurrentCallIp, ":", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
						}
						if(strCurrentCallIp.Length>0 && strCurrentCallIp!=m_strCurrentIp) {
							StringTable objAutObserverParam = this.CreateUpdateConnParam(strCurrentCallIp);
							this.TraceMessage("network connection detected NOTIFY LISTENER: ", strCurrentCallIp, ":", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
							
							AutomationController.NOTIFY_AutObservers(objAutObserverParam, new UpdateObserverCallback(this.OnObserverNotified));
						}
						
					}
					this.ReleaseProcess();
					
					m_oCtrlProc.Sleep(n100ScheduleTime);
				}
				this.TraceMessage("*************** FINISHED CONNECTION DETECTION: ",  m_strCurrentIp, ":", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
			} catch (Exception e){ 
				this.TraceError("ERROR zx15.zx28 ",  m_strWorkflow, e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
			}
		}

		/// <summary>
		/// callback for observer have to prepared for the respective class 
		/// </summary>
		/// <param name="objAutObserverParam"></param>
		public virtual void OnObserverNotified(StringTable objAutObserverParam) {
			
			if(objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey)) {
				string strCommand = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);
				if(supportedCommands.Contains(strCommand) 
					&& strCommand==AutomationConstants.AUT_OBSERVER_ValueKey_UpdateConn) {
					// 1. Aktualisieren der aktuellen Internetverbindungsinformationen:
					// zu welchem Port sowohl zu welchem Endgerät wurde die Socketverbindung aufgebaut?
					this.TraceMessage("CALLBACK BY LISTENER: ",  "SUCCESS connection detection for port: ", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
					m_strCurrentIp  = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp);
					this.TraceMessage("UPDATE CURRENT IP: ",  m_strCurrentIp, ":", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
				} else {
					// keine Trigger durch die Observer betroffen
				}
			}
		}
		#region interface methods

		/// <summary>
		/// Name des Workflows.
		/// </summary>
		/// <returns></returns>
		public string GetName() {
			return m_strWorkflow;
		}
		/// <summary>
		/// Start() description of the method
		/// </summary>
		public void Start() {
			
			m_oCtrlProc = new WorkerProcess(this);
			m_oCtrlProc.Unregister(m_strWorkflow);
			
			m_oCtrlProc.Start();
		}

		/// <summary>
		/// Stop() description of the method.
		/// </summary>
		public override void Stop() {
			if(m_oCtrlProc != null && !m_oCtrlProc.IsPaused()) {
				m_oCtrlProc.Stop();
			}
		}
		#endregion


		#region public
		/// <summary>
		/// Statusinformation des Prozesses.
		/// </summary>
		/// <returns></returns>
		public string GetProcessState() {
			string strCurrCtrlState = "no state info available";
			if(m_oCtrlProc != null) {
				strCurrCtrlState = m_oCtrlProc.GetName();
			}
			return strCurrCtrlState;
		}

		/// <summary>
		/// Prueft, ob der Workflow registriert ist.
		/// </summary>
		/// <returns></returns>
		public bool IsProcessActive() {
			return m_oCtrlProc.IsRegistered(m_strWorkflow); 
		}

		/// <summary>
		/// Setzt den Prozess zurueck, falls er laeuft.
		/// </summary>
		public void StopProcessIfRunning() {
			if(m_oCtrlProc != null) {
				if(m_oCtrlProc.IsHealthy()) {
					m_oCtrlProc.Reset();
				}
			}
		}

		/// <summary>
		/// Bereitet den Prozess fuer den Workflow vor.
		/// </summary>
		/// <returns></returns>
		public bool PrepareProcess() {
			return m_oCtrlProc.IsAllowed(m_strWorkflow);
		}

		/// <summary>
		/// Gibt den Prozess fuer den Workflow frei.
		/// </summary>
		/// <returns></returns>
		public bool ReleaseProcess() {
			return m_oCtrlProc.IsBlocked(m_strWorkflow);
		}
		#endregion

		#region public methods

		/// <summary>
		/// Initialisieren der Verbindungserkennung.
		/// </summary>
		/// <returns></returns>
		public override ResultBase Init () { 
			supportedCommands.Add(AutomationConstants.AUT_OBSERVER_ValueKey_DetectConn,AutomationConstants.AUT_OBSERVER_ValueKey_DetectConn);
			supportedCommands.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UpdateConn,AutomationConstants.AUT_OBSERVER_ValueKey_UpdateConn);
			// // // add instance of detection connection
			AutomationController.ADD_AutObserver(this);
			ResultBase objError = new SuccessResult();
			ErrorList objErrorCollector = new ErrorList();
			try
			{
				ResultBase objConfigError = base.Init();
				if(!objConfigError.IsValid()) { 
					objErrorCollector.Add(objConfigError.Error());
				}
				else {
					string strTime_ms = settings.Get("action_timeout");
					if(strTime_ms!=null) {
						if(strTime_ms.Length>0) {
							try
							{
								m_nTimeIntervallMS = int.Parse(strTime_ms);
							}
							catch(Exception) {}
						}
					}
					string strInternalIpList = settings.Get("internal_ipaddr_list");
					if(strInternalIpList!="" && strInternalIpList!=null) {
						m_strInternalIpList= strInternalIpList.Trim();
					}

				}
				
				
			}
			catch(Exception e)
			{
				objErrorCollector.Add(ErrorCatalog.GetError("zx15.Init",e.Message + ";" + BuildContext("Automation Name:--s1--", this.automationName,"")));
			}

			if(objErrorCollector.Count() > 0 ) {
				objError = new ErrorList(objErrorCollector);
			}
			return objError;
		}
		/// <summary>
		/// KAPSELUNG der CALLBACK METHODE
		/// zwischen Observer und Automation
		/// </summary>
		/// <param name="objAutObserverParam"></param>
		/// <param name="fcnObserverCallback"></param>
		public override void Subscribe(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback) {
			if(objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey)) {
				string strCommand = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);
				if(supportedCommands.Contains(strCommand)) {
					
					if(strCommand==AutomationConstants.AUT_OBSERVER_ValueKey_DetectConn) {
						try
						{
							if(m_oCtrlProc!=null) {
								if(!m_bThreadStarted) {
									m_nCurrentPort = int.Parse(objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentPort));
									m_strCurrentIp = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp);

									m_bThreadStarted = true;
									this.TraceMessage("*************** BEGIN CONNECTION DETECTION: ", "START connection detection for port: ", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
									this.Start();
								}

							} else {
								m_nCurrentPort = int.Parse(objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentPort));
								m_strCurrentIp = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp);

								m_bThreadStarted = true;
								// create Process CtrlCommands
								this.TraceMessage("OBSERVER CALLED BY LISTENER: ", "start connection detection for port: ", m_nCurrentPort.ToString(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
								this.Start();
							}
						}
						catch(Exception ) {
							// error case not possible
						}
					} else if(strCommand==AutomationConstants.AUT_OBSERVER_ValueKey_ChangeProxySettings) {
						try
						{
							if(objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_HttpProxyEnabled) == AutomationConstants.CONST_ENABLED) {
								m_strProxyIp = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_HttpProxyIp);
								m_nProxyPort = int.Parse(objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_HttpProxyPort));
								m_bChangeProxy = true;
							} else {
								m_bChangeProxy = false;
								m_strProxyIp = "";
								m_nProxyPort = 0;
							}
						}
						catch(Exception ) {
							// error case not possible
						}
					}
				}
			}
		}
		/// <summary>
		/// Main Methode der Automation.
		/// </summary>
		public override void Refresh() { 
		}

		/// <summary>
		/// SetAutoIntervall description of the method .
		/// </summary>
		/// <param name="nIntervall">new value.</param>
		/// <returns>bool</returns>
		public bool SetAutoIntervall(int nIntervall) {
			bool bRet = false;
			if(this.m_nTimeIntervallMS != nIntervall) {
				bRet = true;
				this.m_nTimeIntervallMS = nIntervall;
			}
			return bRet;
		}
		/// <summary>
		/// SetInternalIpList description of the SetInternalIpList.
		/// </summary>
		/// <param name="strInternalIpList">new value.</param>
		/// <returns>bool</returns>
		public bool SetInternalIpList(string strInternalIpList) {
			bool bRet = false;
			if(this.m_strInternalIpList!=strInternalIpList) {
				bRet = true;
				this.m_strInternalIpList = strInternalIpList;
			}
			return bRet;
		}
		/// <summary>
		/// GetInternalIpList decription
		/// </summary>
		/// <returns>string</returns>
		public string GetInternalIpList(){
			return this.m_strInternalIpList;
		}
		#endregion 
		#region protected

		private StringTable CreateUpdateConnParam(string strCurrentIp) {
			StringTable objAutObserverParam = new StringTable();
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey, AutomationConstants.AUT_OBSERVER_ValueKey_UpdateConn);
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_CurrentIp, strCurrentIp);
			return objAutObserverParam;
		}
        private string DetectCurrentIp() {
            string strCurrentCallIp = "";
            try
            {
                IPHostEntry objIpHostInfo;

                objIpHostInfo = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
                IPAddress[] objIpAddrList = objIpHostInfo.AddressList;
                bool bHostNameFound = false;
                string strLocalIps = this.m_strInternalIpList;
                // // // strLocalIps uses a ; devider!!
                string[] strInternalIpAdress = strLocalIps.Split(';'); 
                // indicvate an IP address to be considered as 
                // internal adress (eth0 class)
                for (int i = 0; (i < objIpAddrList.Length) && !bHostNameFound; i++){

                    bool bWrongIp = true;// assumend that no valid address is given
                    // check all IPs
                    for(int j = 0; j < strInternalIpAdress.Length && bWrongIp != false; j++) {
                        string s = strInternalIpAdress[j];
                        if(objIpAddrList[i].ToString().StartsWith(s) == true) {
                            bWrongIp = false;
                        }
                    }
                    
                    if(bWrongIp) {
                        strCurrentCallIp = objIpAddrList[i].ToString();
                        bHostNameFound= true;
                    }
                }

            }
            catch (Exception){
            }
            return strCurrentCallIp;

        }
        /// <summary>
        /// trennt die Verbindung
        /// </summary>
        /// <param name="objSocket"></param>
        public void ShutdownSocket(Socket objSocket) {
            if(objSocket != null) {
                try {
                    objSocket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception) {
                }
            }
        }
		#endregion
	}
}
