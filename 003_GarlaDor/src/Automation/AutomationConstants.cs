namespace GarlaDor.Automation
{
	public class AutomationConstants
	{

		/**
		 * automation management
		 * */
        public static string AUT_OBSERVER_ValueKey_DetectNewVersion = "detectnewversion";
        public static string AUT_OBSERVER_ValueKey_InstallNewVersion = "installnewversion";
        public static string AUT_OBSERVER_ValueKey_NotifyAboutNewUpdates = "newupdatesavailable";
        public static string AUT_OBSERVER_ValueKey_UPD_FLAG = "newupd";
        public static string AUT_OBSERVER_ValueKey_UPD_COUNT = "count";
        public static string AUT_OBSERVER_ValueKey_UPD_INFOS = "infos";
        public static string AUT_OBSERVER_ValueKey_UPD_FOUND = "updfound";
        public static string AUT_OBSERVER_ValueKey_NOUPD_FOUND = "noupdfound";
        public static string AUT_OBSERVER_ValueKey_UPD_ERROR = "upderror";
        public static string AUT_OBSERVER_ValueKey_Ae = "ae";
        public static string AUT_OBSERVER_ValueKey_Avalid = "a_valid";
        public static string AUT_OBSERVER_CommandKey = "command";
        public static string AUT_OBSERVER_ValueKey_DetectConn = "detectconnection";
        public static string AUT_OBSERVER_ValueKey_UpdateConn = "updateconnection";
        public static string AUT_OBSERVER_ValueKey_FlagAutProxySettingsIE = "flagautproxysettings";
        public static string AUT_OBSERVER_ValueKey_ChangeProxySettings = "changeproxysettings";
        public static string AUT_OBSERVER_ValueKey_ModifyFlagAutomaticProxySettings = "modifyflagautomaticproxysettings";
        public static string AUT_OBSERVER_ValueKey_EnablePortIE = "enableproxyie";
        public static string AUT_OBSERVER_ValueKey_UpdateProxySettings = "updateproxysettings";
        public static string AUT_OBSERVER_ValueKey_Inform4ExistingProxySettings = "inform4existingproxysettings";
        public static string AUT_OBSERVER_ValueKey_RestoreProxySettings = "restoreproxysettings";
        public static string AUT_OBSERVER_Command_ObtainProxySettingsIE = "getproxysettingsie";

        //store parameters
        public static string AUT_OBSERVER_ValueKey_CurrentPort = "current_port";
        public static string AUT_OBSERVER_ValueKey_CurrentIp = "current_ip";
        public static string AUT_OBSERVER_ValueKey_ErrorMessage = "error";

        //http port
        public static string AUT_OBSERVER_ValueKey_HttpProxyPort = "http_proxy_port";
        public static string AUT_OBSERVER_ValueKey_HttpProxyIp = "http_proxy_ip";

        //https port
        public static string AUT_OBSERVER_ValueKey_HttpsProxyPort = "https_proxy_port";
        public static string AUT_OBSERVER_ValueKey_HttpsProxyIp = "https_proxy_ip";

        public static string AUT_OBSERVER_ValueKey_HttpProxyEnabled = "http_proxy_enabled";
        
        


        /**
		 * fileds for maintaining ie setting for proxy
		 * */
        public static string FIELD_PROXY_ENABLED_IE = "ProxyEnable";

        public static string CONST_ENABLED = "1";
		public static string CONST_DISABLED  = "0";

		public static string CONST_ACTIVATED  = "activate";
		public static string CONST_DEACTIVATED  = "deactivate";

		public static string CONST_ISACTIVATED  = "is activated";
		public static string CONST_ISDEACTIVATED  = "is deactivated";

        public static string FIELD_AUT_PROXY_SETTINGS = "automatic_proxy_settings";

		public static string TraceFileKey_GLOB_AutoInfo = "log_file_automation_info";
        public static string TraceLevelKey_GLOB_AutoInfo = "log_level_automation_info";

		public AutomationConstants()
		{
		}
	}
}
