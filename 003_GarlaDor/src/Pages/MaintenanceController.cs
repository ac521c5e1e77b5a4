/*
 * Process-wide maintenance gateway. It is a lazily created singleton holding the maintenance
 * settings, the access list, the page controller and the per-IP sessions. LoadConfig parses the
 * XML (LoadFile stores the dataset) and then runs Initialize, which reads the timeout and the
 * on/off switch, loads the access list and pages, and registers with AutomationController.
 * SetProtocol creates the session store and must run before ProcessRequest, Start/StopSessions or
 * any session use. Static helpers relay maintenance events to the registered observers.
 */
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.Automation;
using GarlaDor.DynamicConfig;
namespace GarlaDor.Pages
{
    public class MaintenanceController : IXmlDataSetLoader, IUpdateObservable
    {
        /// <summary>
        /// GET_Instance creates this on first use. RESET_Instance clears it, so the next
        /// GET_Instance returns a fresh, unconfigured controller.
        /// </summary>
        public static MaintenanceController MAINTAINANCE_CTRL = null;
        private StringTable m_objConfig = null;
        private string m_strName = "";
        private AccessController m_objAccessCtrl = null;
        private PageController m_objPageCtrl = null;
        private CollisionController m_objIdnCcd = null;
        private bool m_bMaintenanceActive = false;
        private SessionStore m_objSessions = null;
        /// <summary>
        /// Starts at 120 and can be replaced by "sessiontimeout". DynamicFlagsConfig refreshes it
        /// again each time a new session starts.
        /// </summary>
        private int m_nSessionTimeout = 120;
        private CharsetCollection m_objCharsets = null;
        /// <summary>
        /// Subscribe can set this false, but ProcessRequest sets it back to true after each
        /// request. A "not available" update therefore affects only the next request.
        /// </summary>
        private bool m_bTechnicalAvailability = false;
        /// <summary>
        /// Command keys that Subscribe reacts to. Initialize fills it with the single Ae key, so
        /// Subscribe depends on Initialize having run.
        /// </summary>
        private StringTable m_objAutCommands = null;
        protected MessageList observers = null;

        public MaintenanceController()
        {
            observers = new MessageList();
        }

        public static void RESET_Instance()
        {
             MAINTAINANCE_CTRL = null;
        }

        public static MaintenanceController GET_Instance()
        {
            if (MAINTAINANCE_CTRL == null)
            {
                MAINTAINANCE_CTRL = new MaintenanceController();
            }
            return MAINTAINANCE_CTRL;
        }

        public static void ADD_MtObserver(IMtObservable objMtObserver)
        {
            MaintenanceController oMaintainanceCtrl = GET_Instance();
            oMaintainanceCtrl.AddObserver(objMtObserver);
        }

        public static void NOTIFY_MtObservers(StringTable objMtObserverParam, MtObserverCallback fcnObserverCallback)
        {
            MaintenanceController oMaintainanceCtrl = GET_Instance();
            oMaintainanceCtrl.NotifyObservers(objMtObserverParam, fcnObserverCallback);
        }

        public void AddObserver(IMtObservable objMtObserver)
        {
            observers.Add(objMtObserver);
        }

        /// <summary>
        /// Calls Observe on every registered observer, in the order they were added, with the same
        /// parameters and callback.
        /// </summary>
        public void NotifyObservers(StringTable objMtObserverParam, MtObserverCallback fcnObserverCallback)
        {
            for (int i = 0; i < observers.Count(); i++)
            {
                IMtObservable MtObserver = ((IMtObservable)observers.Get(i));
                MtObserver.Observe(objMtObserverParam, fcnObserverCallback);
            }
        }

        /// <summary>
        /// Ignores updates without the command key or with a command that is not registered. For
        /// the Ae command, availability becomes true only when the value under
        /// AUT_OBSERVER_ValueKey_Avalid equals CONST_ENABLED; any other value sets it false.
        /// </summary>
        public void Subscribe(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback)
        {
            //techical request
            if (objAutObserverParam != null && objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey))
            {
                string strWKey = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);
                if (m_objAutCommands.Contains(strWKey) )
                {
                    if (strWKey == AutomationConstants.AUT_OBSERVER_ValueKey_Ae)
                    {
                        if (objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_Avalid) == AutomationConstants.CONST_ENABLED)
                        {
                            m_bTechnicalAvailability = true;
                
                        }
                        else
                        {
                            m_bTechnicalAvailability = false;
                        }
                    }

                }

            }
        }

        public void SetProtocol(CollisionController objIdnCCD)
        {
            m_objIdnCcd = objIdnCCD;
            m_objSessions = new SessionStore(m_objIdnCcd.GetIdnCcdConfig());
        }

        /// <summary>
        /// Returns null unless maintenance is on, the request and link are non-null and non-empty,
        /// the remote IP is non-empty, and that IP is either on the access list or equal to the
        /// local IP. Sessions are keyed by remote IP: the first request starts one, and later
        /// requests from the same IP are processed by it.
        /// </summary>
        public ProxySession ProcessRequest(byte[] byteRequest, string strLink, string strRemoteIp, string strLocalIp, int nPort)
        {
            ProxySession ret_maintainanceRequest = null;
            ResultBase retErr = new SuccessResult();
            if (m_bMaintenanceActive && byteRequest != null && strLink != null)
            {
                bool bIsMaintaince = false;
                if (m_objAccessCtrl.IsAllowed(strRemoteIp) || strRemoteIp == strLocalIp)
                {
                    bIsMaintaince = true;
                }

                if (byteRequest.Length > 0 && strRemoteIp.Length > 0)
                {
                    if (bIsMaintaince)
                    {
                        try
                        {
                            // Depends on SetProtocol having created m_objSessions. Without it the
                            // lookup throws, the catch below runs and null is returned.
                            if((ret_maintainanceRequest = m_objSessions.GetSession(strRemoteIp)) == null)
                            { 
                                ret_maintainanceRequest = new ProxySession();
                                string strSessionID = System.Guid.NewGuid().ToString();
                                m_nSessionTimeout = DynamicFlagsConfig.CHECK_4_SESSION_TIMEOUT_UPDATE(m_nSessionTimeout);

                                // The session is stored only when Start succeeds, but it is
                                // returned to the caller even when Start failed.
                                retErr = ret_maintainanceRequest.Start(byteRequest, strLink, strRemoteIp, strLocalIp, strSessionID, m_nSessionTimeout, m_objPageCtrl, m_bTechnicalAvailability);
                                m_bTechnicalAvailability = true;
                                if (retErr.IsValid())
                                {
                                    m_objSessions.Add(strRemoteIp, ret_maintainanceRequest);
                                }
                            }
                            else
                            {
                                ret_maintainanceRequest.Process(byteRequest, strLink, strRemoteIp, strLocalIp, m_bTechnicalAvailability);
                                m_bTechnicalAvailability = true;
                            }

                        }
                        catch (System.Exception excep)
                        {
                            // Any exception makes the request return null.
                            ret_maintainanceRequest = null;
                            retErr = ErrorCatalog.GetError("CMaintainanceCtrl.ProcessMaintainanceRequest", excep.Message + ";" + FormatContext("requested link:--s1-- remoted ip:--s2--", strLink, strRemoteIp));
                        }

                    }
                }

            }
            return ret_maintainanceRequest;
        }

        /// <summary>
        /// Does nothing while maintenance is off or before SetProtocol has created the session
        /// store.
        /// </summary>
        public void StartSessions()
        {
            if (m_bMaintenanceActive && m_objSessions != null)
            {
                m_objSessions.Start();
            }
        }
        public void StopSessions()
        {
            if (m_bMaintenanceActive && m_objSessions != null)
            {
                m_objSessions.Stop();
            }
        }

        public XmlParser GetXmlMapping()
        {
            XmlParser retObjProps = new XmlParser();
            retObjProps.AddBaseNode("MaintainanceConfigs");
            retObjProps.AddPrimaryKey("MaintainanceConfig", "name");
            retObjProps.AddKeyValueNode("properties", "property");
            return retObjProps;
        }

        /// <summary>
        /// Initialize runs only when parsing succeeded. A failure from either step is wrapped in an
        /// ErrorList. The collision controller is stored first because Initialize passes it to the
        /// page controller.
        /// </summary>
        public ResultBase LoadConfig(string strConfigFile, CollisionController objIdnCCDProtocol)
        {
            ResultBase retErr = new SuccessResult();
            m_objIdnCcd = objIdnCCDProtocol;
            ErrorList multiErr = new ErrorList();
            ResultBase wrkError = ParseXml(strConfigFile, GetXmlMapping());
            if (wrkError.IsValid())
            {
                wrkError = Initialize();
            }
            if (!wrkError.IsValid())
            {
                multiErr.Add(wrkError.Error());
            }

            if (multiErr.Count() > 0)
            {
                retErr = new ErrorList(multiErr);
            }
            return retErr;
        }



        public ResultBase ParseXmlString(string strXml, IXmlDataSetLoader objXml2Ds)
        {

            return null;
        }
        public ResultBase ParseXml(string strConfigFile, IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(strConfigFile, this);
        }
        public void LoadFile(string strName, StringTable oStrColl)
        {
            // Each dataset received replaces the previous one, so only the last one loaded is
            // used.
            this.m_objConfig = oStrColl;
            this.m_strName = strName;
        }




        /// <summary>
        /// Steps run in order. An exception stops everything after it: a non-numeric
        /// "sessiontimeout" makes int.Parse throw, so the on/off switch is never read and the
        /// access and page controllers are never built. Failures reported by the access list or the
        /// pages are collected without stopping.
        /// </summary>
        public ResultBase Initialize()
        {
            ResultBase retErr = new SuccessResult();
            ErrorList oWErr = new ErrorList();
            try
            {
                //technical avairability
                m_objAutCommands = new StringTable();
                m_objAutCommands.Add(AutomationConstants.AUT_OBSERVER_ValueKey_Ae, AutomationConstants.AUT_OBSERVER_ValueKey_Ae);
                AutomationController.ADD_AutObserver(this);

               

                //session time out
                string strWC_SessionTimeout = this.m_objConfig.Get("sessiontimeout");
                if (strWC_SessionTimeout.Length > 0)
                {
                    m_nSessionTimeout = int.Parse(strWC_SessionTimeout);
                }

                string strWC_MaintainnanceAcvitve = this.m_objConfig.Get("maintainanceprocess");
                // The comparison ignores case, so "on", "On" and "ON" all switch maintenance on;
                // any other value leaves it off.
                if (strWC_MaintainnanceAcvitve.ToUpper().Equals("ON"))
                {
                    this.m_bMaintenanceActive = true;
                }

                m_objAccessCtrl = new AccessController();
                // "accessperm" names the XML file that holds the allowed IP list.
                ResultBase wrkError = m_objAccessCtrl.Load(this.m_objConfig.Get("accessperm"));
                if (!wrkError.IsValid())
                {
                    oWErr.Add(wrkError.Error());
                }

                m_objPageCtrl = new PageController();
                wrkError = m_objPageCtrl.InitPages(this.m_objConfig.Get("mainpages"), this.m_objIdnCcd);
                if (!wrkError.IsValid())
                {
                    oWErr.Add(wrkError.Error());
                }


            }
            catch (System.Exception excep)
            {
                oWErr.Add(ErrorCatalog.GetError("CMaintainaceCtrl.Init", excep.Message + ";" + FormatContext("Maintainance:--s1--", this.m_strName, "")));
            }
            if (oWErr.Count() > 0)
            {
                retErr = new ErrorList(oWErr);
            }
            return retErr;
        }



        /// <summary>
        /// Same placeholder substitution as IdnCharset.FormatContext: the result is "CONTEXT: "
        /// followed by the filled template and a trailing space.
        /// </summary>
        private string FormatContext(string strTemplate, string s1, string s2)
        {
            string strRet = "CONTEXT: ";
            try
            {
                strTemplate = strTemplate.Replace("--s1--", s1);
                strTemplate = strTemplate.Replace("--s2--", s2);
                strRet += strTemplate;
            }
            catch (System.Exception ex)
            {
            }
            strRet += " ";
            return strRet;
        }
    }
}
