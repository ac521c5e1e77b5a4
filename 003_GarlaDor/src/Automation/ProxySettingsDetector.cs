using System;
using Microsoft.Win32;

namespace GarlaDor.Automation {
	using ResultBase = GarlaDor.Common.ResultBase;
	using StringTable = GarlaDor.Common.StringTable;
	/// <summary>
	/// ProxySettingsDetector reports the proxy settings of the Internet Settings (IE) in the registry
	/// and keeps the flag for the automatic proxy settings (automatic_proxy_settings, 1/0)
	/// </summary>
	public class ProxySettingsDetector : AutomationBase {
		#region constructor
		public ProxySettingsDetector(string strName, StringTable objAutConfig, AutomationController objParent) : base(strName, objAutConfig, objParent) {}
		#endregion

		/// <summary>
		/// Initialisieren der Erkennung der Proxy-Einstellungen.
		/// </summary>
		/// <returns></returns>
		public override ResultBase Init () {
			supportedCommands.Add(AutomationConstants.AUT_OBSERVER_Command_ObtainProxySettingsIE,AutomationConstants.AUT_OBSERVER_Command_ObtainProxySettingsIE);
			supportedCommands.Add(AutomationConstants.AUT_OBSERVER_ValueKey_ModifyFlagAutomaticProxySettings,AutomationConstants.AUT_OBSERVER_ValueKey_ModifyFlagAutomaticProxySettings);
			AutomationController.ADD_AutObserver(this);
			return base.Init();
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
					if(strCommand==AutomationConstants.AUT_OBSERVER_Command_ObtainProxySettingsIE) {
						ReadProxySettings(objAutObserverParam);
					} else if(strCommand==AutomationConstants.AUT_OBSERVER_ValueKey_ModifyFlagAutomaticProxySettings) {
						string strFlag = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_FlagAutProxySettingsIE);
						UpdateConfig(strFlag, AutomationConstants.FIELD_AUT_PROXY_SETTINGS);
						AutomationController.REWRITE_Config();
					}
				}
			}
		}
		#region protected
		// writes the flag, ProxyEnable and the proxy per protocol (all|http|https|ftp|gopher|socks = host:port) into the table
		private void ReadProxySettings(StringTable objAutObserverParam) {
			string strAutomatic = AutomationConstants.CONST_DEACTIVATED;
			if(settings.Get(AutomationConstants.FIELD_AUT_PROXY_SETTINGS)==AutomationConstants.CONST_ENABLED) {
				strAutomatic = AutomationConstants.CONST_ACTIVATED;
			}
			objAutObserverParam.SetValue(AutomationConstants.FIELD_AUT_PROXY_SETTINGS, strAutomatic);

			string strProxyEnabled = AutomationConstants.CONST_DEACTIVATED;
			try
			{
				RegistryKey objKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings");
				if(objKey!=null) {
					object objEnabled = objKey.GetValue(AutomationConstants.FIELD_PROXY_ENABLED_IE);
					if(objEnabled!=null && objEnabled.ToString()==AutomationConstants.CONST_ENABLED) {
						strProxyEnabled = AutomationConstants.CONST_ACTIVATED;
					}
					object objServer = objKey.GetValue("ProxyServer");
					if(objServer!=null) {
						string[] arrEntries = objServer.ToString().Split(';');
						for(int i=0;i<arrEntries.Length;i++) {
							string strEntry = arrEntries[i].Trim();
							int nPos = strEntry.IndexOf('=');
							if(nPos>0) {
								objAutObserverParam.SetValue(strEntry.Substring(0,nPos).Trim().ToLower(), strEntry.Substring(nPos+1).Trim());
							} else if(strEntry.Length>0) {
								objAutObserverParam.SetValue("all", strEntry);
							}
						}
					}
					objKey.Close();
				}
			}
			catch(Exception e)
			{
				this.TraceError("ERROR CAutDetectProxy ", e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
			}
			objAutObserverParam.SetValue(AutomationConstants.FIELD_PROXY_ENABLED_IE, strProxyEnabled);
		}
		#endregion
	}
}
