using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GarlaDor.Common;
using GarlaDor.Services;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Automation
{
	/// <summary>
	/// Class implements the status update procedure. Before installing a new version the proxy server
	/// checks if a internet connection is available.
	/// </summary>
	public class NewVersionInstaller:AutomationBase,ILifecycle
	{
        private IServiceRunner m_oCtrlProc = null;
        private bool installing = false;

        private string className = "IBosLwWorkflow.CAutInstallNewVersion";
        private int actionTimeout = 60000;  //ACTION_TIMEOUT sleep cycle
        private int localPort = 11000; //Local Port

        private NewVersionInstaller()
		{
		}

        public NewVersionInstaller(string automationConfigName, StringTable objAutConfig, AutomationController objParent)
            : base(automationConfigName, objAutConfig, objParent)
		{
        }

		public void Shutdown()
		{
            Deactivate();
            Activate();
            installing = false;
            if (m_oCtrlProc.IsHealthy())
            {
                m_oCtrlProc.Reset();
            }
            Complete();
        }

		public void Open()
		{
            try
            {
                installing = true;
                TraceMessage("*************** BEGIN INSTALL NEW VERSION: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);
                if ((enabled) && (installing))
                {
                    //Loop
                    Deactivate();
                    Activate();
                    if (installing)
                    {
                        UpdateList objInstaller = UpdateList.GET_Instance();
                        if (objInstaller.Count() > 0)
                        {
                            for (int i = 0; i < objInstaller.Count(); i++)
                            {
                                ResettableEvent objUpdEvent = new ResettableEvent(true);
                                UpdateItem objInstall = objInstaller.Get(i);
                                objUpdEvent.Reset();
                                ResultBase objValid = objInstall.Process(objUpdEvent);
                                objUpdEvent.Wait();
                                if (!objValid.IsValid())
                                {
                                    TraceMessage("EXCEPTION zx967 Installation: ", objValid.Error().FormatAll(), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
                                }
                            }
                        }
                    }
                    Complete();
                }
                TraceMessage("*************** FINISHED INSTALL NEW VERSION: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);
            }
            catch (Exception e)
            {
                TraceError("ERROR zx821.zx28 ", className, e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
            }
        }

		public virtual void OnObserverNotified(StringTable objAutObserverParam)
		{
			if(objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey)) 
			{
				string strCommand = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);

				if (supportedCommands.Contains(strCommand))
				{
					if (strCommand == AutomationConstants.AUT_OBSERVER_ValueKey_InstallNewVersion)
					{
					}
				}
			}
		}

		public string GetName()
		{
			return className;
		}

        public void Start()
        {
            m_oCtrlProc = new WorkerProcess(this);
            m_oCtrlProc.Unregister(className);
            m_oCtrlProc.Start();
        }

		public override void Stop()
        {
            if ((m_oCtrlProc != null) && (!m_oCtrlProc.IsPaused()))
            {
                m_oCtrlProc.Stop();
            }
		}

        public string GetStateInfo()
        {
            string outInfo = "no state info available";
            if (m_oCtrlProc != null)
            {
                outInfo = m_oCtrlProc.GetName();
            }
            return outInfo;
        }

        /// <summary>
        /// Call the management function of the ctrl process
        /// </summary>
        /// <returns></returns>
        public bool Activate()
        {
			return m_oCtrlProc.IsRegistered(className);
        }

        public void Abort()
        {
            if (m_oCtrlProc != null )
            {
                if (m_oCtrlProc.IsHealthy())
                {
                    m_oCtrlProc.Reset();
                }
            }
		}

		public bool Deactivate()
		{
			return m_oCtrlProc.IsAllowed(className);
		}

		public bool Complete()
		{
			return m_oCtrlProc.IsBlocked(className);
		}

		public override ResultBase Init()
		{
			supportedCommands.Add(AutomationConstants.AUT_OBSERVER_ValueKey_InstallNewVersion, AutomationConstants.AUT_OBSERVER_ValueKey_DetectConn);
			AutomationController.ADD_AutObserver(this);

			ResultBase objValid;
			objValid = new SuccessResult();
			ErrorList lvErrors = new ErrorList();

			try
			{
				ResultBase lvobjValid = base.Init();
				if (!lvobjValid.IsValid())
				{
					lvErrors.Add(lvobjValid.Error());
				}
			}
			catch (System.Exception e)
			{
				lvErrors.Add(ErrorCatalog.GetError("CAutInstallNewVersion.Init", e.Message + ";" + BuildContext("Automation Name:--s1--", automationName, "")));
			}

			if (lvErrors.Count() > 0)
			{
				objValid = new ErrorList(lvErrors);
			}

			return objValid;
		}
        public override void Subscribe(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback)
		{
			if (objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey))
			{
				string strCommand = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);

				if (supportedCommands.Contains(strCommand) && strCommand == AutomationConstants.AUT_OBSERVER_ValueKey_InstallNewVersion)
				{
                    try
                    {
                        if (m_oCtrlProc != null)
                        {
                            if (installing == false)
                            {
                                installing = true;
                                TraceMessage("*************** BEGIN INSTALL NEW VERSION: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);
                                Start();
                            }
                        }
                        else
                        {
                            installing = true;
                            TraceMessage("OBSERVER CALLED BY LISTENER: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);
                            Start();
                        }
                    }
                    catch (System.Exception e)
                    {
                        installing = false;
                        TraceError("ERROR zx821.zx28 ", className, e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
                    }
				}
			}
		}

		public override void Refresh()
		{
			try
			{
				if (enabled) 
				{
				}
			}
			catch (Exception) { }
		}

		private StringTable CreateObserverParameters()
		{
			return new StringTable();
		}

        /// <summary>
        /// Get to know the IP of the current active adaped, which is used for internet communication
        /// </summary>
        /// <returns></returns>
        private string GetActiveAdapterAddress()
        {
            string strInfo = "";

            try
            {
                IPHostEntry ipEntry = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
                IPAddress[] addr = ipEntry.AddressList;
                bool blAvailable = false;
                for (int i = 0; i < addr.Length && (!blAvailable); i++)
                {
                    string strTest = addr[i].ToString();
                    if (strTest.StartsWith("10.0.") == false)
                    {
                        if (IsPortAvailable(localPort + 20, addr[i].ToString()))
                        {
                            strInfo = addr[i].ToString();
                            blAvailable = true;
                        }
                    }
                }
            }
            catch (System.Exception) { }
            return strInfo;
        }

        private bool IsHostResolvable(string strWebReference)
        {
            bool blValid = false;
            try
            {
                IPHostEntry ipEntry = System.Net.Dns.GetHostByName(strWebReference);
                IPAddress[] addr = ipEntry.AddressList;
                if (addr.Length > 0)
                {
                     blValid = true;
                }
            }
            catch (System.Exception) 
            {
                blValid = false;
            }
            return blValid;
        }

        /// <summary>
        /// Check if a port is available
        /// </summary>
        /// <param name="port"></param>
        /// <param name="strIpServer"></param>
        /// <returns></returns>
        private bool IsPortAvailable(int port, string strIpServer)
        {
            bool lvblInternetConnection = false;

            bool blAvailable = false;
            int nTrials = 1;
            try
            {
                Socket listener = CreateSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                while ((!blAvailable) && nTrials < 20)
                {
                    try
                    {
                        nTrials++;
                        IPEndPoint ep = new IPEndPoint(IPAddress.Parse(strIpServer), port);
                        listener.Bind(ep);
                        blAvailable = true;
                        CloseSocket(listener);
                    }
                    catch (System.Exception) 
                    {
                        blAvailable = false;
                        port++;
                    }
                }
                lvblInternetConnection = blAvailable;
            }
            catch (System.Exception) 
            {
                lvblInternetConnection = false;
            }
			return lvblInternetConnection;
		}

		public void CloseSocket(Socket objSocket)
		{
			if (objSocket != null)
			{
				try
				{
					objSocket.Shutdown(SocketShutdown.Both);
				}
				catch (Exception) { }
				try
				{
					objSocket.Close();
				}
				catch (Exception) { }
			}
		}

        private Socket CreateSocket(AddressFamily af, SocketType st, ProtocolType pt)
        {
            return new Socket(af, st, pt);
        }
    }
}
