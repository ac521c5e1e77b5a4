using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Net;
using GarlaDor.Configuration;
using GarlaDor.Services;
using GarlaDor.Network;
using GarlaDor.Pages;
using GarlaDor.Dns;
using GarlaDor.Common;
using GarlaDor.DynamicConfig;
using GarlaDor.Automation;

namespace GarlaDor.Http
{
    /// <summary>
    /// Top-level lifecycle for the proxy. LoadConfig builds servers, queues, the response list and
    /// the DNS helpers from the XML config. StartServices and StopServices start and stop them.
    /// Open is the worker loop that polls three config files and reloads whichever has changed.
    /// </summary>
    public class HttpProxyService : IXmlDataSetLoader, ILifecycle
    {
        ServerManager serverManager = null;
        CollisionController collisionController = null;
        HttpProxyResponseList responseList = null;
        AutomationController automation = null;
        DnsCacheControl dnsCacheControl = null;
        LicenceChecker licenceChecker = null;
        private HttpProxyWorkflow proxyWorkflow = null;
        private DnsCache dnsCache = null;
        GarlaDor.Network.ConnectionQueue connectionQueue = null;
        private bool started = false;
        private string workflowName = "IBosLwWorkflow.CHttpProxy";
        private IMessageWriter m_Output = null;
        private long serverConfigTicks = 0;
        private long proxyConfigTicks = 0, responseConfigTicks = 0;
        string proxyConfigFile = "", serverConfigFile = "", responseConfigFile = "";
        private StringTable proxyConfig;
        private int errorCount = 0;
        private IServiceRunner m_oCtrlProc = null;
        private int refreshInterval = 0;
        public string LicenseKey = "";
        public static HttpProxyService HPPT_PROXY_OBJ = null;
        bool checkConfigUpdate = false, running = false;
        int traceLevel = 0, maxInboundPorts = 10000, inboundPorts = 5, counter = 0;
        GarlaDor.Network.ServerQueue serverQueue = null;
        private string configBase = "";
        private string configName = "";
        private HostsController hostsController = null;
        private DynamicFlagsConfig dynamicFlags = null;
        private DnsProxy idnDns = null;
        /// <summary>
        /// obscureCode rewrites the shared Constants.Seed, so each new instance transforms Seed
        /// once more.
        /// </summary>
        public HttpProxyService()
        {
            licenceChecker = new LicenceChecker();
            obscureCode();
        }
        /// <summary>
        /// Needs m_oCtrlProc, which Start creates. Clearing running makes Open leave its loop after
        /// the current iteration.
        /// </summary>
        public void Shutdown()
        {
            AcquireWorkflow();
            Execute();
            running = false;
            if (m_oCtrlProc.IsHealthy() == true)
            {
                m_oCtrlProc.Reset();
            }
            ReleaseWorkflow();
        }
        /// <summary>
        /// The loop runs only while checkConfigUpdate is true. If the config does not set
        /// checkconfigupdate to "1", Open returns at once. Every iteration sleeps for the
        /// refreshInterval read at its start. An exception ends only the current iteration: it is
        /// traced and polling continues.
        /// </summary>
        public void Open()
        {
            running = true;
            while ((running == true) && (checkConfigUpdate == true))
            {
                int nInterval = refreshInterval;
                AcquireWorkflow();
                try
                {
                    Execute();
                    // Lese Zeitstempel der konfigurationsdateien
                    if (running == true && (checkConfigUpdate == true))
                    {
                        
                        //-Proxy Server Konfiguration
                        long ticksCurrentTicks = System.IO.File.GetLastWriteTime(proxyConfigFile).Ticks;
                        ResultBase objResult;
                        // A file is reloaded when its last write time is newer than the value
                        // stored at load time. File.GetLastWriteTime reports a fixed early time
                        // for a missing file, so a deleted file never triggers a reload.
                        if (proxyConfigTicks < ticksCurrentTicks)
                        {
                            // The DNS cache and the HTTP listeners are stopped while the config is
                            // reread. They are restarted whether or not the reload succeeded. The
                            // stored ticks are updated even on failure, so a broken file is
                            // retried only after it is written again.
                            DnsCache.SYNC_STOP();
                            serverManager.StopMatching("ServerHttpListener");
                            objResult = LoadConfig(configBase, proxyConfigFile);
                            if (objResult.IsValid() == false)
                            {
                                TraceError("ERROR zx821.zx28 Reload Tcp Server ", workflowName, objResult.Error().FormatAll(), AppConstants.TraceFileKey_GLOB_Lookup_Error, AppConstants.TraceLevelKey_GLOB_Lookup_Error, 1);
                                dnsCache.Start();
                                serverManager.StartMatching("ServerHttpListener");
                            }
                            else
                            {
                                dnsCache.Start();
                                serverManager.StartMatching("ServerHttpListener");
                                Write2Output("PROXY SERVER CONFIG RELOADED:\n" + GetServerStatus());
                            }
                            proxyConfigTicks = ticksCurrentTicks;
                        }
                        //-Resolver Lookup Server
                        ticksCurrentTicks = System.IO.File.GetLastWriteTime(serverConfigFile).Ticks;
                        if (serverConfigTicks < ticksCurrentTicks)
                        {
                            // Builds a separate ServerManager for the lookup server. Only its
                            // "ServerHttpLookup" server is handed to serverQueue, and the
                            // serverManager field is not replaced here.
                            GarlaDor.Network.ServerManager objXml = GarlaDor.Network.ServerManager.NEW_BOSSERVER_OBJ();
                            objResult = objXml.LoadTcpServer(serverConfigFile, new ServerConfigLoader());
                            if (objResult.IsValid() == false)
                            {
                                TraceError("ERROR zx821.zx28 Reload Tcp Server ", workflowName, objResult.Error().FormatAll(), AppConstants.TraceFileKey_GLOB_Lookup_Error, AppConstants.TraceLevelKey_GLOB_Lookup_Error, 1);
                            }
                            else
                            {
                                GarlaDor.Network.INetServer lsObj_ = objXml.GetServer("ServerHttpLookup");
                               
                                if (serverQueue != null)
                                {
                                    serverQueue.SetServer(lsObj_);
                                    Write2Output("LOOKUP SERVER CONFIG RELOADED:\n" + serverQueue.DescribeServers());
                                }
                            }
                            serverConfigTicks = ticksCurrentTicks;
                        }
                        //-Reload Response
                        ticksCurrentTicks = System.IO.File.GetLastWriteTime(responseConfigFile).Ticks;
                        if (responseConfigTicks < ticksCurrentTicks)
                        {
                            // Loads into a fresh list and publishes it only on success, so a
                            // failed reload keeps the previous templates in use.
                            HttpProxyResponseList respList = new HttpProxyResponseList();
                            objResult = respList.LoadResponses(responseConfigFile);
                            if (objResult.IsValid() == false)
                            {
                                TraceError("ERROR zx821.zx28 Reload Response Config List ", workflowName, objResult.Error().FormatAll(), AppConstants.TraceFileKey_GLOB_Lookup_Error, AppConstants.TraceLevelKey_GLOB_Lookup_Error, 1);
                            }
                            else
                            {
                                HttpProxyResponseList.HTTP_PROXY_RESPONSE = respList;
                                Write2Output("PROXY RESPONSE CONFIG RELOADED");
                            }
                            // vergleiche neuste wert mit letzen wert, überschreibe letzen wert
                            responseConfigTicks = ticksCurrentTicks;
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceError("ERROR zx821.zx28 ", workflowName, e.Message, AppConstants.TraceFileKey_GLOB_Lookup_Error, AppConstants.TraceLevelKey_GLOB_Lookup_Error, 1);
                }
                ReleaseWorkflow();
                m_oCtrlProc.Sleep(nInterval);
            }
        }
        public string GetName()
        {
            return workflowName;
        }
        /// <summary>
        /// Starts the host independent processing.
        /// </summary>
        /// <return>none</return>
        public void Start()
        {
            // workflowName comes from configName, which LoadFile sets during LoadConfig. Start
            // must therefore run after LoadConfig, or the name is empty.
            workflowName = configName;
            m_oCtrlProc = new WorkerProcess(this);
            m_oCtrlProc.Unregister(workflowName);
            m_oCtrlProc.Start();
        }
        /// <summary>
        /// Stopps the host independent processing and closes all
        /// open resources.
        /// </summary>
        /// <return>none</return>
        public void Stop()
        {
            // The worker process is stopped only when it is not paused, and only then is the end
            // message traced.
            if (m_oCtrlProc != null)
            {
                if (m_oCtrlProc.IsPaused() == false)
                {
                    m_oCtrlProc.Stop();
                    TraceMessage("----------------END HTTP PROXY WORKFLOW-----------", workflowName, FormatDateTime(System.DateTime.Now), AppConstants.TraceFileKey_WFL);
                }
            }   
        }
        /// <summary>
        /// Gets the status of workflow object.
        /// </summary>
        public string GetStateInfo()
        {
            string nsState = "no state info available";
            if (m_oCtrlProc != null)
            {
                nsState = m_oCtrlProc.GetName();
            }
            return nsState;
        }
        public bool Execute()
        {
            return m_oCtrlProc.IsRegistered(workflowName);
        }
        public void PauseWorkflow()
        {
            if (m_oCtrlProc != null)
            {
                if (m_oCtrlProc.IsHealthy() == true)
                {
                    m_oCtrlProc.Reset();
                }
            }
        }
        public bool AcquireWorkflow()
        {
            return m_oCtrlProc.IsAllowed(workflowName);
        }
        public bool ReleaseWorkflow()
        {
            return m_oCtrlProc.IsBlocked(workflowName);
        }
        /// <summary>
        /// Passes an output device generic interface to output device collection instance
        /// </summary>
        /// <return>none</return>
        public void SetOutput(IMessageWriter oOutput)
        {
            this.m_Output = oOutput;
        }
        static public HttpProxyService NEW_HTTP_PROXY()
        {
            HPPT_PROXY_OBJ = new HttpProxyService();
            return HPPT_PROXY_OBJ;
        }
        /// <summary>
        /// Does nothing before NEW_HTTP_PROXY has run or when IP is null. The lock on the shared
        /// instance serializes interrupts.
        /// </summary>
        static public void SYNC_INTERRUPT_SERVER(string IP)
        {
            if (HPPT_PROXY_OBJ != null)
            {
                if (IP != null)
                {
                    lock (HPPT_PROXY_OBJ)
                    {
                        HPPT_PROXY_OBJ.InterruptServer(IP);
                    }
                }
            }
        }
        public void InterruptServer(string IP)
        {
            if (serverManager != null )
            {
                if(IP != null )
                {
                    serverManager.ResetMatchingServers(IP);
                }
            }
        }
        /// <summary>
        /// The steps depend on their order. ParseXml fills proxyConfig through LoadFile. The folder
        /// base is set before relative paths in proxyConfig are turned into absolute ones. Code
        /// pages are set before the response list reads its files. serverManager must exist before
        /// serverQueue takes its lookup server. Each stage runs only if the previous one succeeded,
        /// and the first failure is returned.
        /// </summary>
        public ResultBase LoadConfig(string configbase, string proxyconfig)
        {
            configBase = configbase;
            proxyConfigFile = proxyconfig;
            ResultBase objResult = new SuccessResult();
            objResult = ParseXml(proxyconfig, CreateXmlMapping());
            if (objResult.IsValid() == true)
            {
                //Set further properties-----------
                string folder_sep = proxyConfig.Get("folder_separator");
                if ((folder_sep != null) && (folder_sep.CompareTo("") != 0))
                {
                    // char.Parse throws unless the value is exactly one character. The exception
                    // is not caught here; when reached from Open it is traced there.
                    AppGlobals.FOLDER_SEPARATOR = char.Parse(folder_sep);
                }
                string apptype = proxyConfig.Get("apptype");
                if ((apptype != null) && (apptype.CompareTo("") != 0))
                {
                    AppGlobals.APPLICATION_TYPE = apptype;
                }
                string os = proxyConfig.Get("os");
                if ((os != null) && (os.CompareTo("") != 0))
                {
                    AppGlobals.OS = os;
                }
                string lFolder = proxyConfig.Get("serverconfig_base");
                // An empty serverconfig_base keeps the configbase argument. A non-empty one
                // replaces configBase for all later path resolution.
                if (lFolder == null || lFolder == "" )
                {
                    lFolder = configBase;
                }
                else
                {
                    //overwrite default content
                    configBase = lFolder;
                }
                objResult = AppConstants.SET_FolderBase(configBase, configName);
                // AppGlobals.OS, possibly set just above from "os", selects the Windows or the
                // Unix update-info file.
                GarlaDor.DynamicConfig.UpdateConfig.GET_Instance().LoadUpdateInfo(AppConstants.FOLDERBASE_CONFIG + (AppGlobals.OS == AppGlobals.CONST_OS_WIN ? AppGlobals.CONST_UPDINFO_WIN : AppGlobals.CONST_UPDINFO_UX));
                //Set further properties-----------
            }
            if (objResult.IsValid() == true)
            {
                GarlaDor.Configuration.RelativePathResolver.FOLDER_FILTER_PREFIX = AppConstants.FOLDER_FILTER_PREFIX;
                GarlaDor.Configuration.RelativePathResolver.FOLDER_BASE = AppConstants.FOLDERBASE_CONFIG;
                GarlaDor.Configuration.RelativePathResolver.SET_Relative2AbsolutePath(proxyConfig);
                AppConstants.CP_IDNCCD_RESPONSE = AppConstants.GET_CodePage(proxyConfig.Get("cp_idnccdnotify"));
                AppConstants.CP_HTTP = AppConstants.GET_CodePage(proxyConfig.Get("cp_http"));
                AppConstants.CP_MAINTAINACNE = AppConstants.GET_CodePage(proxyConfig.Get("cp_maintainance"));
                string tracelevel = proxyConfig.Get(AppConstants.TraceKey_TRACEING_Flag);
                if (tracelevel != null && tracelevel.CompareTo("") != 0)
                {
                    // int.Parse throws on a non-numeric value, and the exception propagates to the
                    // caller.
                    traceLevel = int.Parse(tracelevel);
                }
                //Refresh all Configs in given Interval
                string interval = proxyConfig.Get("refreshinterval");
                if (interval != null && interval.Length > 0)
                {
                    refreshInterval = int.Parse(interval);
                }
                string objName; 
                if (objResult.IsValid() == true)
                {
                    objName = proxyConfig.Get("serverconfig_automation");
                    automation = AutomationController.GET_Instance();
                    automation.SetTraceLevel(traceLevel);
                    objResult = automation.LoadConfig(objName);
                }
                if (objResult.IsValid() == true)
                {
                    //load config check paramater for running proxy
                    interval = proxyConfig.Get("checkconfigupdate");
                    if (interval != null && interval.Length > 0) {
                        // Only the exact string "1" enables polling. Nothing in this class ever
                        // sets checkConfigUpdate back to false, so removing the key and reloading
                        // does not stop polling.
                        if (interval.Equals("1")) { checkConfigUpdate = true; }
                    }
                    // Stores the current write time so that Open does not reload a file that is
                    // unchanged since this load.
                    proxyConfigTicks = System.IO.File.GetLastWriteTime(proxyConfigFile).Ticks;
                    string inPorts = proxyConfig.Get("inports");
                    if ((inPorts != null) && (inPorts != ""))
                    {
                        inboundPorts = int.Parse(inPorts);
                    }
                    serverManager = ServerManager.NEW_BOSSERVER_OBJ();
                    //Set HTTP Server Objects and Parameters for server API
                    string objFileName = proxyConfig.Get("serverconfig");
                    serverConfigFile = objFileName;
                    serverConfigTicks = System.IO.File.GetLastWriteTime(objFileName).Ticks;
                    // maxinboundports below is read even if LoadTcpServer failed, but the failure
                    // still stops the later stages.
                    objResult = serverManager.LoadTcpServer(objFileName, new ServerConfigLoader());
                    inPorts = proxyConfig.Get("maxinboundports");
                    if ((inPorts != null) && (inPorts != ""))
                    {
                        maxInboundPorts = int.Parse(inPorts);
                    }

                }
            }
            if (objResult.IsValid() == true)
            {
                //---- Create the output queue 
                GarlaDor.Network.SocketQueue.NEW_SOCKET_QUEUE();
            }
            if (objResult.IsValid() == true)
            {
                GarlaDor.Network.INetServer lsObj = serverManager.GetServer("ServerHttpLookup");
                serverQueue = GarlaDor.Network.ServerQueue.NEW_SERVER_QUEUE();
                // Defaults apply unless the config overrides them: 5 inbound ports and a maximum
                // of 10000.
                serverQueue.Initialize(inboundPorts, lsObj, new HttpProxyWorkflow(), maxInboundPorts);
            }
            //Load proxy response configuration
            if (objResult.IsValid() == true)
            {
                //Set response configuration behavior
                responseConfigFile = proxyConfig.Get("proxyresponseconfig");
                responseConfigTicks = System.IO.File.GetLastWriteTime(responseConfigFile).Ticks;
                // NEW_HTTPPROXY_RESPONSE publishes the shared list before it is loaded.
                // GET_RESPONSE can use it while it fills, and it stays published even if loading
                // fails.
                responseList = HttpProxyResponseList.NEW_HTTPPROXY_RESPONSE();
                objResult = responseList.LoadResponses(responseConfigFile);
            }
            if (objResult.IsValid() == true)
            {
                dynamicFlags = GarlaDor.DynamicConfig.DynamicFlagsConfig.GET_Instance();
                dynamicFlags.SetDefaultRootServers();
                // DNS Cache
                dnsCache = DnsCache.NEW_DNS_CACHE_OBJ();
                dnsCacheControl = GarlaDor.Dns.DnsCacheControl.GET_Instance();
                string ctrlFile = proxyConfig.Get("dnscachectrl");
                if (ctrlFile != null && ctrlFile != "")
                {
                    // A dnscachectrl failure is carried in objResult and skips the blacklist,
                    // dynamic-flags and idndns steps. The hostsctrl result is not captured.
                    // Without hostsctrl, the hosts path is detected instead.
                    objResult = dnsCacheControl.Initialize(ctrlFile);
                }
                hostsController = HostsController.GET_Instance();
                ctrlFile = proxyConfig.Get("hostsctrl");
                if (ctrlFile != null && ctrlFile != "")
                {
                    hostsController.Initialize(ctrlFile);
                }
                else
                {
                    hostsController.DetectHostsPath();
                }
                ctrlFile = proxyConfig.Get("blacklistctrl");
                if (objResult.IsValid() == true && ctrlFile != null && ctrlFile != "")
                {
                    objResult = BlacklistManager.GET_Instance().Initialize(ctrlFile);
                }
                ctrlFile = proxyConfig.Get("dynamicflags");
                if (objResult.IsValid() == true && ctrlFile != null && ctrlFile != "")
                {
                    objResult = dynamicFlags.LoadDynamicFlags(ctrlFile);
                }
                ctrlFile = proxyConfig.Get("idndns");
                // idnDns is created at most once per service instance, so a later LoadConfig keeps
                // the existing proxy.
                if (objResult.IsValid() == true && ctrlFile != null && ctrlFile != "" && idnDns == null)
                {
                    idnDns = DnsProxy.NEW_IDNDNS_PROXY();
                    objResult = idnDns.Initialize(ctrlFile);
                }
            }
            return objResult;
        }
        public string GetServerStatus()
        {
            string lsConfigured_Servers = "";
            if (serverManager != null)
            {
                lsConfigured_Servers = serverManager.DescribeServers();
            }
            if (serverQueue != null)
            {
                lsConfigured_Servers +=  serverQueue.DescribeServers();
            }
            if (idnDns != null) { lsConfigured_Servers += idnDns.GetStatus(); }
            return lsConfigured_Servers;
        }
        public bool IsStarted()
        {
            return started;
        }
        public void SetStarted(bool SartedFlag)
        {
            started = SartedFlag;
        }
        /// <summary>
        /// Does nothing unless LoadConfig got as far as building serverQueue. checkTrialPeriod runs
        /// only while m_bLicenseCalculated is false, and the flag is set right after the listeners
        /// start, so it runs once per process. This overload does not set started.
        /// </summary>
        public void StartServices()
        {
            if (serverManager != null && serverQueue != null)
            {
                if (GarlaDor.Common.Constants.m_bLicenseCalculated == false) { checkTrialPeriod(); }
                this.Start();
                licenceChecker.Start();
                dnsCache.Start();
                serverManager.StartMatching("ServerHttpListener");
                GarlaDor.Common.Constants.m_bLicenseCalculated = true;
                dnsCacheControl.Start();
                hostsController.Start();
                if (idnDns != null) { idnDns.StartListener(); }
                BlacklistManager blacklist = BlacklistManager.GET_Instance();
                blacklist.Start();
            }
        }
        /// <summary>
        /// Counterpart of StartServices. The automation and maintenance instances are reset last,
        /// after their automations have been stopped. This overload does not clear started.
        /// </summary>
        public void StopServices()
        {
            if (serverManager != null && serverQueue != null)
            {
                this.Stop();
                DnsCache.SYNC_STOP();
                automation.StopAutomations();
                serverManager.StopMatching("ServerHttpListener");
                serverManager.ResetAllServers();
                licenceChecker.Stop();
                LogoController logo = LogoController.GET_Instance();
                logo.Stop();
                BlacklistManager blacklist = BlacklistManager.GET_Instance();
                blacklist.Stop();
           
                dnsCacheControl.Stop();
                hostsController.Stop();
                if (idnDns != null) { idnDns.StopListener(); }
                AutomationController.RESET_Instance();
                MaintenanceController.RESET_Instance();
            }
        }
        /// <summary>
        /// Also sets started. objLockedEvent is signalled even when nothing was started, so a
        /// waiting thread is always released.
        /// </summary>
        public void StartServices(ResettableEvent objLockedEvent)
        {
            if (serverManager != null && serverQueue != null)
            {
                if (GarlaDor.Common.Constants.m_bLicenseCalculated == false) { checkTrialPeriod(); }
                this.Start();
                licenceChecker.Start();
                dnsCache.Start();
                serverManager.StartMatching("ServerHttpListener");
                GarlaDor.Common.Constants.m_bLicenseCalculated = true;
                started = true;
                dnsCacheControl.Start();
                hostsController.Start();
                if (idnDns != null) { idnDns.StartListener(); }
                BlacklistManager blacklist = BlacklistManager.GET_Instance();
                blacklist.Start();
            }
            objLockedEvent.Set();
        }
        /// <summary>
        /// Clears started. objLockedEvent is always signalled, as in the start overload.
        /// </summary>
        public void StopServices(ResettableEvent objLockedEvent)
        {
            if (serverManager != null && serverQueue != null)
            {
                this.Stop();
                DnsCache.SYNC_STOP();
                automation.StopAutomations();
                serverManager.StopMatching("ServerHttpListener");
                serverManager.ResetAllServers();
                licenceChecker.Stop();
                LogoController logo = LogoController.GET_Instance();
                logo.Stop();
                BlacklistManager blacklist = BlacklistManager.GET_Instance();
                blacklist.Stop();                
                started = false;
                dnsCacheControl.Stop();
                hostsController.Stop();
                if (idnDns != null) { idnDns.StopListener(); }
                AutomationController.RESET_Instance();
                MaintenanceController.RESET_Instance();
            }
            objLockedEvent.Set();
        }
        public ResultBase ParseXmlString(string xml, IXmlDataSetLoader objXml2Ds)
        {
            return null;
        }
        public ResultBase ParseXml(string fileName, IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(fileName, this);
        }
        public void LoadFile(string name, StringTable oStrColl)
        {
            configName = name;
            proxyConfig = oStrColl;
        }
        public static XmlParser CreateXmlMapping()
        {
            XmlParser parser = new XmlParser();
            parser.AddBaseNode("httpproxy");
            parser.AddPrimaryKey("httpproxyconfig", "name");
            parser.AddKeyValueNode("properties", "property");
            return parser;
        }
        /// <summary>
        /// Strips CR and LF from Seed, then shifts the ASCII bytes by 18: up at even indexes, down
        /// at odd ones. The byte arithmetic wraps modulo 256 in the default unchecked context, so
        /// 250 + 18 becomes 12. The result is stored as Base64. If an exception occurs, Seed keeps
        /// whatever steps had already completed.
        /// </summary>
        void obscureCode() {
            try
            {
                GarlaDor.Common.Constants.Seed = GarlaDor.Common.Constants.Seed.Replace("\r", "");
                GarlaDor.Common.Constants.Seed = GarlaDor.Common.Constants.Seed.Replace("\n", "");
                byte[] lizenz = Encoding.ASCII.GetBytes(GarlaDor.Common.Constants.Seed);
                for(int i=0;i<lizenz.Length;i++){
                    if(i%2==0){
                        lizenz[i] += (byte) 18;
                    }else{
                        lizenz[i] -= (byte) 18;
                    }
                }
                GarlaDor.Common.Constants.Seed = Convert.ToBase64String(lizenz);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rewrites Seed in place and swallows any error. Seed is assigned only at the end, so a
        /// failure leaves it unchanged.
        /// </summary>
        void checkTrialPeriod()
        {
            try
            {
                int seed = 2059831193;
                int j = 0, k = 8;
                byte[] lizenz = new byte[0];
                // Only 8-character chunks that end strictly before the end of Seed are used. A
                // 20-character Seed uses the chunks at 0 and 8. A 16-character Seed uses only the
                // chunk at 0. Each chunk used adds 8 bytes to lizenz.
                while (j < GarlaDor.Common.Constants.Seed.Length)
                {
                    if (j + k < GarlaDor.Common.Constants.Seed.Length)
                    {
                        string tmp = GarlaDor.Common.Constants.Seed.Substring(j, k);
                        byte[] num = Encoding.ASCII.GetBytes(tmp);
                        Array.Reverse(num, 0, k);
                        // Encoding.ASCII yields only bytes below 0x80, so val is never negative.
                        // valfinal is below seed, which fits in 31 bits, so the upper four bytes
                        // of each 8-byte block are zero.
                        long val = BitConverter.ToInt64(num, 0);
                        long valremain = (val / seed);
                        long valfinal = valremain % seed;
                        byte[] strArray = BitConverter.GetBytes(valfinal);
                        byte[] buffer = new byte[lizenz.Length + strArray.Length];
                        Array.Copy(lizenz, 0, buffer, 0, lizenz.Length);
                        Array.Copy(strArray, 0, buffer, lizenz.Length, strArray.Length);
                        lizenz = buffer;
                    }
                    j = j + k;
                }
                int schl = 17;
                for (int i = 0; i < lizenz.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        lizenz[i] += (byte)schl;
                    }
                    else
                    {
                        // Odd bytes of 17 or less are left as they are and never wrap. Even bytes
                        // always get 17 added, with wrap-around.
                        if (lizenz[i] > schl) { lizenz[i] -= (byte)schl; }
                    }
                }
                Array.Reverse(lizenz, 0, lizenz.Length);
                GarlaDor.Common.Constants.Seed = Convert.ToBase64String(lizenz);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Does nothing until SetOutput has supplied a writer.
        /// </summary>
        private void Write2Output(string outputString)
        {
            if (m_Output != null)
            {
                m_Output.write(outputString);
            }
        }
        /// <summary>
        /// Rereads only the trace level, refresh interval, update-check flag and inbound port
        /// count. Servers are not rebuilt. Any exception is traced and reported as false.
        /// </summary>
        private bool ReloadProxyConfig()
        {
            bool lbFlag = true;
            try
            {
                GarlaDor.Common.ResultBase objResult = new SuccessResult();
                objResult = ParseXml(proxyConfigFile, CreateXmlMapping());
                if (objResult.IsValid() == true)
                {
                    string tracelevel = proxyConfig.Get(AppConstants.TraceKey_TRACEING_Flag);
                    if (tracelevel != null && tracelevel.CompareTo("") != 0)
                    {
                        traceLevel = int.Parse(tracelevel);
                    }
                    //Refresh all Configs in given Interval
                    string interval = proxyConfig.Get("refreshinterval");
                    if (interval != null && interval.Length > 0)
                    {
                        refreshInterval = int.Parse(interval);
                    }
                    // is config check enabled?
                    interval = proxyConfig.Get("checkconfigupdate");
                    if (interval != null && interval.Length > 0)
                    {
                        if (interval.Equals("1")) { checkConfigUpdate = true; }
                    }
                    string inPorts = proxyConfig.Get("inports");
                    if ((inPorts != null) && (inPorts != ""))
                    {
                        inboundPorts = int.Parse(inPorts);
                    }
                }
            }
            catch (Exception e)
            {
                TraceError("ERROR zx821.zx848 ", workflowName, e.Message, AppConstants.TraceFileKey_GLOB_Lookup_Error, AppConstants.TraceLevelKey_GLOB_Lookup_Error, 1);
                lbFlag = false;
            }
            return lbFlag;
        }
        /// <summary>
        /// All TraceMessage overloads write nothing while traceLevel is 0, which is the value until
        /// the config sets it. Errors are swallowed so that tracing never throws into the caller.
        /// </summary>
        private void TraceMessage(string prefix, string context, string message, string logType)
        {
            try
            {
                if (traceLevel > 0)
                {
                    System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
                    sbMessage.Append("\n");
                    sbMessage.Append(prefix);
                    sbMessage.Append(context);
                    sbMessage.Append(message);
                    TraceRouter.TRACE(logType, sbMessage.ToString());
                }
            }
            catch (Exception)
            {

            }
        }
        private void TraceMessage(string prefix, string context, string message, string measuredata, string logType)
        {
            try
            {
                if (traceLevel > 0)
                {
                    System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
                    sbMessage.Append("\n");
                    sbMessage.Append(prefix);
                    sbMessage.Append(context);
                    sbMessage.Append(message);
                    sbMessage.Append(measuredata);
                    TraceRouter.TRACE(logType, sbMessage.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
        private void TraceMessage(string prefix, string context, string message, string measuredata, int level, string logType)
        {
            try
            {
                if (traceLevel > 0)
                {
                    System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
                    sbMessage.Append("\n");
                    sbMessage.Append(prefix);
                    sbMessage.Append(context);
                    sbMessage.Append(message);
                    sbMessage.Append(measuredata);
                    sbMessage.Append(level.ToString());
                    TraceRouter.TRACE(logType, sbMessage.ToString());
                }
            }
            catch (Exception)
            {

            }
        }
        private void TraceMessage(string prefix, string message, int level, string measuredata, int level2, string log_type)
        {
            try
            {
                if (traceLevel > 0)
                {
                    System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
                    sbMessage.Append("\n");
                    sbMessage.Append(prefix);
                    sbMessage.Append(message);
                    sbMessage.Append(level.ToString());
                    sbMessage.Append(measuredata);
                    sbMessage.Append(level2.ToString());
                    TraceRouter.TRACE(log_type, sbMessage.ToString());
                }
            }
            catch (Exception)
            {

            }
        }
        private void TraceMessage(string prefix, string context, string message, string measuredata, string measuredata2, string logType)
        {
            try
            {
                if (traceLevel > 0)
                {
                    System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
                    sbMessage.Append("\n");
                    sbMessage.Append(prefix);
                    sbMessage.Append(context);
                    sbMessage.Append(message);
                    sbMessage.Append(measuredata);
                    sbMessage.Append(measuredata2);
                    TraceRouter.TRACE(logType, sbMessage.ToString());
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Unlike TraceMessage, this writes regardless of traceLevel.
        /// </summary>
        private void TraceError(string prefix, string context, string message, string errorType, string errorLevel, int level)
        {
            try
            {
                System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
                sbMessage.Append("\n");
                sbMessage.Append(prefix);
                sbMessage.Append(context);
                sbMessage.Append(message);
                TraceRouter.TRACE(errorType, errorLevel, sbMessage.ToString(), level);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns an empty string while tracing is off. Fields are not zero-padded, so the time
        /// 9:07:05.042 is written as "9:7:5 42".
        /// </summary>
        private string FormatDateTime(System.DateTime dt_)
        {
            string dateTimeString = "";
            if (traceLevel > 0)
            {
                System.Text.StringBuilder dt = new System.Text.StringBuilder();
                dt.Append("" + dt_.Day.ToString());
                dt.Append(".");
                dt.Append("" + dt_.Month.ToString());
                dt.Append(".");
                dt.Append("" + dt_.Year.ToString());
                dt.Append(" ");
                dt.Append("" + dt_.Hour.ToString());
                dt.Append(":");
                dt.Append("" + dt_.Minute.ToString());
                dt.Append(":");
                dt.Append("" + dt_.Second.ToString());
                dt.Append(" ");
                dt.Append("" + dt_.Millisecond.ToString());
                dateTimeString = dt.ToString();
            }
            return dateTimeString;
        }
    }
}
