using System.Text;
using GarlaDor.Common;
using GarlaDor.Configuration;
using GarlaDor.Http;
using GarlaDor.Services;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Pages {
	public class PageBase {
		protected StringTable Config = null;
		protected PageController Controller = null;
		protected string PageName = "";
		protected string Title = "";
		protected string TemplateName = null;
		protected int PageIndex = -99999;
		private bool mainNavigationOn = true;
		public PageBase() {}
		public PageBase(string pageName, StringTable objPageConfig, PageController objPageCtrl) {
			this.Config = objPageConfig;
			this.PageName = pageName;
			this.Controller = objPageCtrl;
		}
		public virtual void MtObserverCallback(StringTable objMtObserverParam) {}
		public TemplatePage GetMainPage() {
			TemplatePage x = null;
			if (this.Config.Contains("mainpage_name")) {
				x = (TemplatePage)this.Controller.GetPage(this.Config.Get("mainpage_name"));
			}
			return x;
		}
		public bool ShowPathNavigation() {
			bool x = true;
			if (this.Config.Contains("display_pathnavigation")) {
				string state = this.Config.Get("display_pathnavigation");
				if (state.ToLower() == "off") {
					x = false;
				}
			}
			return x;
		}
		public string GetValue(string key) {
			return this.Config.Get(key);
		}
		public string GetPageName() {
			return this.PageName;
		}
		public int GetPageIndex() {
			return this.PageIndex;
		}
		public NavigationPage BuildSubPage(string prefix) {
			StringTable subConfig = new StringTable();
			if (this.Config.Contains(prefix + "_name")) {
				for (int i = 0; i < this.Config.Count(); i++) {
					string value = this.Config.Get(i);
					string key = this.Config.GetKeyAt(i);
					if (key.IndexOf(prefix) >= 0) {
						string[] split = key.Split('_');
						key = key.Replace(split[0], "");
						key = key.TrimStart('_');
						subConfig.Add(key, value);
					}
				}
			}
			NavigationPage p = null;
			if (subConfig.Count() > 0) {
				p = new NavigationPage(subConfig.Get("name"), subConfig, this.Controller);
			}
			return p;
		}
		public string ResolveKeyPrefix(string prefix) {
			bool stop = false;
			if (this.Config.Contains(prefix + "_name")) {
				for (int i = 0; i < this.Config.Count() && !stop; i++) {
					string key = this.Config.GetKeyAt(i);
					if (key.IndexOf(prefix) >= 0) {
						string[] split = key.Split('_');
						prefix = split[0];
						stop = true;
					}
				}
			}
			return prefix;
		}
		public virtual ResultBase Init() {
			ResultBase objError = new SuccessResult();
			StringBuilder strResult = new StringBuilder();
			this.Title = this.Config.Get("title");
			this.TemplateName = this.Config.Get("pagetemplate");
			FileAccess file = new FileAccess();
			if (this.TemplateName.Length > 0) {
				objError = file.ReadTextFile(this.Config.Get("pagetemplate"), strResult, AppConstants.CP_MAINTAINACNE);
			}
			try {
				if (objError.IsValid()) {
					string str = this.Config.Get("index");
					if (str != null && str != "") {
						this.PageIndex = int.Parse(str);
					}
					str = this.Config.Get("mainnavigation_state");
					if (str != null && str != "" && (str.Trim().ToLower() == "off")) {
						this.mainNavigationOn = false;
					}
				}
				else {
					throw new System.Exception(objError.Error().FormatAll());
				}
			}
			catch (System.Exception ex) {
				objError = ErrorCatalog.GetError("CMtPage.Init", ex.Message + ";" + FormatContext("Mt Page Title:--s1--", this.Title, ""));
			}
			return objError;
		}
		public bool IsMainNavigationOn() {
			return this.mainNavigationOn;
		}
		public virtual string Render() {
			string result = "";
			try {
				StringBuilder strResult = new StringBuilder();
				FileAccess file = new FileAccess();
				if (this.TemplateName.Length > 0) {
					ResultBase objError;
					objError = file.ReadTextFile(this.TemplateName, strResult, AppConstants.CP_MAINTAINACNE);
					if (!objError.IsValid()) {
						throw new System.Exception(objError.Error().FormatAll());
					}
					result = strResult.ToString();
					result = result.Replace("<%pageid%>", this.PageName);
				}
			}
			catch (System.Exception e) {
				result = "<div style='color:#FF0000;font-weight:bold;'>An exception has occured on processing page: " + FormatContext("page name: --s1-- error details: --s2--", this.PageName, e.Message) + "</div>";
			}
			return result;
		}
		public virtual void ProcessCommand(StringTable objRequParam) {}
		public virtual byte[] GetContent(StringTable objRequParam) {
			byte[] result = new byte[0];
			return result;
		}
		public string RenderTemplate(string fileName) {
			StringBuilder strResult = new StringBuilder();
			try {
				FileAccess file = new FileAccess();
				file.ReadTextFile(fileName, strResult, AppConstants.CP_MAINTAINACNE);
			}
			catch (System.Exception) {}
			return strResult.ToString();
		}
		public string RenderConfigValue(string key) {
			string result = "";
			try {
				if (this.Config.Contains(key)) {
					result = this.RenderTemplate(this.Config.Get(key));
				}
			}
			catch (System.Exception) {}
			return result;
		}
		protected string FormatContext(string format, string s1, string s2) {
			string result = "CONTEXT: ";
			try {
				format = format.Replace("--s1--", s1);
				format = format.Replace("--s2--", s2);
				result += format;
			}
			catch (System.Exception) {}
			result += " ";
			return result;
		}
		protected string FormatContext(string format, string s1, string s2, string s3) {
			string result = "CONTEXT: ";
			try {
				format = format.Replace("--s1--", s1);
				format = format.Replace("--s2--", s2);
				format = format.Replace("--s3--", s3);
				result += format;
			}
			catch (System.Exception) {}
			result += " ";
			return result;
		}
	}
	public class BlacklistPage:PageBase {
		private MessageList errorMessages = null;
		private string reportResponse = "";
		private string linkToPrefill = "";
		private string commentToPrefill = "";
		private BlacklistPage() {}
		public BlacklistPage(string pageName, StringTable objPageConfig, PageController objPageCtrl):base(pageName, objPageConfig, objPageCtrl) {
			this.errorMessages = new MessageList();
		}
		public override ResultBase Init() {
			ResultBase objError = new SuccessResult();
			ErrorList objErrorColl = new ErrorList();
			try {
				ResultBase inherited;
				inherited = base.Init();
				if (!inherited.IsValid()) {
					objErrorColl.Add(inherited.Error());
				}
			}
			catch (System.Exception ex) {
				objErrorColl.Add(ErrorCatalog.GetError("CMtAntiPhishingBlacklist.Init", ex.Message + ";" + FormatContext("Pagename:--s1--", this.PageName, "")));
			}
			if (objErrorColl.Count() > 0) {
				objError = new ErrorList(objErrorColl);
			}
			return objError;
		}
		public override void ProcessCommand(StringTable objRequParam) {
			try {
				this.reportResponse = "";
				this.linkToPrefill = "";
				this.commentToPrefill = "";
				if (objRequParam.Contains("reportlink") && objRequParam.Contains("link")) {
					string link = objRequParam.Get("link");
					link = link.Replace("%2f", "/");
					link = link.Replace("%3a", ":");
					link = link.Replace("%2b", "+");
					link = link.Replace("%2F", "/");
					link = link.Replace("%3A", ":");
					link = link.Replace("%2B", "+");
					this.linkToPrefill = link;
					string comment = objRequParam.Get("comment");
					comment = comment.Replace("%0D", "\r");
					comment = comment.Replace("%0A", "\n");
					comment = comment.Replace("%0d", "\r");
					comment = comment.Replace("%0a", "\n");
					this.commentToPrefill = comment;
					string cmdLine = link + ";" + comment;
					byte[] buff = this.ConvertHttpStringToBinary(cmdLine);
					string b64Str = System.Convert.ToBase64String(buff);
					b64Str = b64Str.Replace("=", "%3D");
					b64Str = b64Str.Replace("/", "%2F");
					b64Str = b64Str.Replace("+", "%2B");
					BlacklistManager ctrl = BlacklistManager.GET_Instance();
					StringBuilder strParam = new StringBuilder();
					string response;
					response = ctrl.ReportLink(b64Str);
					string[] str = response.Split(new char[] { '\r', '\n' });
					for (int i = 0; i < str.Length; i++) {
						if (str[i].IndexOf("<result>") >= 0) {
							strParam.Append(str[i]);
							strParam.Append("<br />");
						}
					}
					this.reportResponse = strParam.ToString();
				}
				else {
					if (objRequParam.Contains("prefill") && objRequParam.Contains("link")) {
						string link = objRequParam.Get("link");
						try {
							byte[] link2Bin = System.Convert.FromBase64String(link);
							link = System.Text.Encoding.ASCII.GetString(link2Bin);
						}
						catch (System.Exception) {}
						link = link.Replace("%2f", "/");
						link = link.Replace("%3a", ":");
						link = link.Replace("%2b", "+");
						this.linkToPrefill = link;
					}
					else {
						if (objRequParam.Contains("changeptblocker") && objRequParam.Contains("ptblocker")) {
							string state = objRequParam.Get("ptblocker");
							if (state == "0") {
								BlacklistManager ctrl = BlacklistManager.GET_Instance();
								ctrl.DisablePtBlocker();
							}
							else if (state == "1") {
								BlacklistManager ctrl = BlacklistManager.GET_Instance();
								ctrl.EnablePtBlocker();
							}
						}
					}
				}
			}
			catch (System.Exception e) {
				this.AddErrors(ErrorCatalog.GetError("CMtPageBlacklist::ProcessCommand", e.Message));
			}
		}
		public override void MtObserverCallback(StringTable objMtObserverParam) {}
		private byte[] ConvertHttpStringToBinary(string text) {
			byte[] result = null;
			if (text != null) {
				result = System.Text.Encoding.UTF8.GetBytes(text);
			}
			return result;
		}
		private string InsertErrorMessages(string html) {
			StringBuilder strHtml = new StringBuilder();
			string template = "<div zx547='formerror'><%error%></div>";
			for (int i = 0; i < this.errorMessages.Count(); i++) {
				strHtml.Append(template.Replace("<%error%>", (string)this.errorMessages.Get(i)));
			}
			html = html.Replace("<%errormessages%>", strHtml.ToString());
			return html;
		}
		private void AddErrors(ErrorList objError) {
			if (objError != null) {
				for (int i = 0; i < objError.Count(); i++) {
					this.errorMessages.Add(objError.GetMessage(i));
				}
			}
		}
		public override string Render() {
			string result = base.Render();
			UrlBlacklist objBlacklist = UrlBlacklist.CURRENT_BLACKLIST;
			BlacklistManager ctrl = BlacklistManager.GET_Instance();
			bool pt = ctrl.IsPtBlockerEnabled();
			string lastUpdate = "";
			string lastSync = "";
			string nextSync = "";
			string ptOnChecked = "";
			string ptOffChecked = "";
			try {
				if (pt) {
					ptOnChecked = "checked";
				}
				else {
					ptOffChecked = "checked";
				}
				System.DateTime time1 = ctrl.GetLastUpdate();
				System.DateTime time2 = ctrl.GetLastSync();
				System.DateTime time3 = ctrl.GetNextSync();
				lastUpdate = time1.ToShortDateString() + " " + time1.ToShortTimeString();
				lastSync = time2.ToShortDateString() + " " + time2.ToShortTimeString();
				nextSync = time3.ToShortDateString() + " " + time3.ToShortTimeString();
				int count = objBlacklist.CountEntries();
				int ptCount = objBlacklist.CountPhishingEntries();
				result = result.Replace("<%lastblacklistupdate%>", lastUpdate);
				result = result.Replace("<%pton%>", ptOnChecked);
				result = result.Replace("<%ptoff%>", ptOffChecked);
				result = result.Replace("<%lastblacklistcountentries%>", count.ToString());
				result = result.Replace("<%lastblacklistcountentriespt%>", ptCount.ToString());
				result = result.Replace("<%lastblacklistsync%>", lastSync);
				result = result.Replace("<%nextblacklistsync%>", nextSync);
				result = result.Replace("<%link2prefill%>", this.linkToPrefill);
				result = result.Replace("<%comment2prefill%>", this.commentToPrefill);
				result = result.Replace("<%blacklistreportresponse%>", this.reportResponse);
			}
			catch (System.Exception) {}
			result = this.InsertErrorMessages(result);
			return result;
		}
	}
	public class CommonInfo {
		public static CommonInfo MT_COMMONINFO = null;
		private StringTable infoTable = null;
		public CommonInfo() {
			this.infoTable = new StringTable();
		}
		public static CommonInfo GET_Instance() {
			if (MT_COMMONINFO == null) {
				MT_COMMONINFO = new CommonInfo();
			}
			return MT_COMMONINFO;
		}
		public static void ADD_Info(string key, string value) {
			if (MT_COMMONINFO != null) {
				MT_COMMONINFO.StoreInfo(key, value);
			}
		}
		public static string GET_Info(string key) {
			string result = "";
			if (MT_COMMONINFO != null) {
				result = MT_COMMONINFO.FindInfo(key);
			}
			return result;
		}
		public void StoreInfo(string key, string value) {
			this.infoTable.Add(key, value);
		}
		public string FindInfo(string key) {
			string result = "";
			if (this.infoTable.Contains(key)) {
				result = this.infoTable.Get(key);
			}
			return result;
		}
	}
	public class ObserverConstants {
		public static string MT_OBSERVER_CommandKey = "command";
		public static string MT_OBSERVER_ValueKey_Port = "currentport";
		public static string MT_OBSERVER_ValueKey_BaseUrl = "baseurl";
		public static string CONST_ENABLED = "1";
		public static string CONST_DISABLED = "0";
		public static string CONST_MT_CTX_NOTIFY = "notify";
		public static string CONST_MT_CTX_CONFIG = "config";
		public static string MT_OBSERVER_ValueKey_ErrorMessage = "error";
		public static string MT_OBSERVER_Command_ChangeProxySettingsApp = "changeproxysettingsapp";
		public static string MT_OBSERVER_Command_ObtainProxySettingsApp = "obtainproxysettingsapp";
		public static string MT_OBSERVER_Command_GetPort = "getport";
		public static string MT_OBSERVER_Command_SetPort = "setport";
		public static string MT_OBSERVER_Command_GetBaseUrl = "getbaseurl";
		public static string MT_OBSERVER_Command_UrlMonitor = "urlmonitor";
		public static string MT_OBSERVER_Command_Firewall = "firewall";
		public static string MT_OBSERVER_Command_GetFirewallSettings = "get_firewall_settings";
		public static string MT_OBSERVER_ValueKey_HttpProxyPort = "http_proxy_port";
		public static string MT_OBSERVER_ValueKey_HttpProxyIp = "http_proxy_ip";
		public static string MT_OBSERVER_ValueKey_HttpsProxyPort = "https_proxy_port";
		public static string MT_OBSERVER_ValueKey_HttpsProxyIp = "https_proxy_ip";
		public static string MT_OBSERVER_ValueKey_HttpProxyEnabled = "http_proxy_enabled";
		public static string MT_OBSERVER_ValueKey_HttpsProxyEnabled = "https_proxy_enabled";
	}
	public class LicensePage:PageBase {
		public static LicensePage LICENSE_CTRL = null;
		private string licenseUrl = "http://www.vendor.example";
		private string newLicenseKey = "";
		private string infoMessage = "";
		private string errorMessage = "";
		private LicensePage() {}
		public LicensePage(string pageName, StringTable objPageConfig, PageController objPageCtrl):base(pageName, objPageConfig, objPageCtrl) {}
		public void SetLicenseUrl(string url) {
			this.licenseUrl = url;
		}
		public override void ProcessCommand(StringTable objRequParam) {
			try {
				this.errorMessage = "";
				this.infoMessage = "";
				this.newLicenseKey = "";
				if (objRequParam.Contains("setnewlicensekey")) {
					string licenseKey = objRequParam.Get("licensekey");
					if (licenseKey != null && licenseKey != "") {
						this.newLicenseKey = licenseKey;
						LicenseServer objLicCtrl = LicenseServer.GET_Instance();
						bool valid1 = objLicCtrl.IsValidKey(licenseKey);
						if (valid1) {
							objLicCtrl.SetKey(licenseKey);
							int lastPageVersion = objLicCtrl.SetKeyLengthFromKey(licenseKey);
							DynamicFlagsConfig objDnrmUpdateCtrl = DynamicFlagsConfig.GET_Instance();
							ResultBase objUpdateError = objDnrmUpdateCtrl.UpdateLicenseKey(licenseKey, lastPageVersion);
							if (objUpdateError.IsValid()) {
								objUpdateError = objDnrmUpdateCtrl.SaveFlags();
							}
							if (!objUpdateError.IsValid()) {
								this.errorMessage = objUpdateError.Error().FormatAll().Replace("\n", "<br />");
							}
							else {
								this.infoMessage = licenseKey + ": OK";
							}
						}
						else {
							this.errorMessage = licenseKey + ": NOT OK";
						}
					}
				}
			}
			catch (System.Exception e) {
				this.errorMessage = e.Message;
			}
		}
		public override string Render() {
			string result = base.Render();
			LicenseServer objLicCtrl = LicenseServer.GET_Instance();
			bool valid1 = objLicCtrl.IsValidKey();
			if (valid1) {
				result = result.Replace("<%valid%>", "VALID");
				result = result.Replace("<%invalid%>", "");
			}
			else {
				result = result.Replace("<%valid%>", "");
				result = result.Replace("<%invalid%>", "INVALID");
			}
			result = result.Replace("<%currentlicensekey%>", objLicCtrl.GetKey());
			result = result.Replace("<%version%>", AppConstants.VERSION);
			result = result.Replace("<%newlicensekey%>", this.newLicenseKey);
			result = result.Replace("<%infomessage%>", this.infoMessage);
			result = result.Replace("<%licensekey%>", this.licenseUrl);
			result = result.Replace("<%error%>", this.errorMessage);
			return result;
		}
	}
	public class LogoController:IXmlDataSetLoader, ILifecycle {
		public static LogoController LOGO_CTRL = null;
		private string logoUrl = "http://logo.vendor.example/logo.xml";
		private IServiceRunner m_oCtrlProc = null;
		private bool running = false;
		private string processName = "IBosLwWorkflow.CMtLogoCtrl";
		private ObjectDictionary m_objLogoInfo = null;
		private ObjectDictionary m_objLogoInfoStart = null;
		private ObjectDictionary m_objLogoInfoBackup = null;
		private int updateInterval = 18000000;
		public LogoController() {
			this.m_objLogoInfo = new ObjectDictionary();
			this.m_objLogoInfoBackup = new ObjectDictionary();
		}
		public static LogoController GET_Instance() {
			if (LOGO_CTRL == null) {
				LOGO_CTRL = new LogoController();
			}
			return LOGO_CTRL;
		}
		public string GetHeaderHtml(string context, string pageName) {
			PageTemplates template = new PageTemplates();
			string htmlStr = this.GetLogoText(context, pageName, "headertxt");
			if (htmlStr == "" || htmlStr == null) {
				htmlStr = template.ConfigPageTemplate;
				if (context == ObserverConstants.CONST_MT_CTX_NOTIFY) {
					htmlStr = template.WarningPageTemplate;
				}
				for (int i = 0; i < this.m_objLogoInfo.Count(); i++) {
					string key = this.m_objLogoInfo.GetKeyAsString(i);
					StringTable objLogoInfo = (StringTable)this.m_objLogoInfo.Get(i);
					htmlStr = htmlStr.Replace("<%" + key + "_text%>", objLogoInfo.Get("text"));
					htmlStr = htmlStr.Replace("<%" + key + "_target%>", objLogoInfo.Get("target"));
				}
			}
			else {
				htmlStr = template.BasePageTemplate.Replace("<%header_logo_html%>", htmlStr);
			}
			return htmlStr;
		}
		private string GetLogoText(string context, string pageName, string textKey) {
			string result = "";
			try {
				if (this.m_objLogoInfo.Contains(pageName)) {
					StringTable objLogoInfo = (StringTable)this.m_objLogoInfo.Get(pageName);
					if (objLogoInfo.Contains(textKey)) {
						string html = objLogoInfo.Get(textKey);
						byte[] buffer = System.Convert.FromBase64String(html);
						result = this.DecodeUtf8(buffer);
					}
				}
				else if (this.m_objLogoInfo.Contains(context)) {
					StringTable objLogoInfo = (StringTable)this.m_objLogoInfo.Get(context);
					if (objLogoInfo.Contains(textKey)) {
						string html = objLogoInfo.Get(textKey);
						byte[] buffer = System.Convert.FromBase64String(html);
						result = this.DecodeUtf8(buffer);
					}
				}
				else if (this.m_objLogoInfo.Contains("all")) {
					StringTable objLogoInfo = (StringTable)this.m_objLogoInfo.Get("all");
					if (objLogoInfo.Contains(textKey)) {
						string html = objLogoInfo.Get(textKey);
						byte[] buffer = System.Convert.FromBase64String(html);
						result = this.DecodeUtf8(buffer);
					}
				}
			}
			catch (System.Exception) {
				result = "";
			}
			return result;
		}
		public string GetStylesHtml(string context, string pageName) {
			PageTemplates cssTemplate = new PageTemplates();
			string cssStr = this.GetLogoText(context, pageName, "stylestxt");
			if (cssStr == "" || cssStr == null) {
				cssStr = cssTemplate.ImageHeaderStyles;
				bool start = true;
				for (int i = 0; i < this.m_objLogoInfo.Count() && start != false; i++) {
					string key = this.m_objLogoInfo.GetKeyAsString(i);
					StringTable objLogoInfo = (StringTable)this.m_objLogoInfo.Get(i);
					string source = objLogoInfo.Get("source");
					string source_active = objLogoInfo.Get("source_active");
					if (source.ToLower().IndexOf("http://") < 0) {
						cssStr = cssTemplate.TextHeaderStyles;
						start = false;
						source = "file:///" + source;
					}
					if (source_active.ToLower().IndexOf("http://") < 0) {
						cssStr = cssTemplate.TextHeaderStyles;
						start = false;
						source_active = "file:///" + source_active;
					}
					cssStr = cssStr.Replace("<%" + key + "_source%>", source);
					cssStr = cssStr.Replace("<%" + key + "_source_active%>", source_active);
				}
			}
			return cssStr;
		}
		public ResultBase Init(string fileName) {
			ResultBase objError = new SuccessResult();
			if (!this.running) {
				this.m_objLogoInfoBackup = new ObjectDictionary();
				objError = this.ParseXml(fileName, this.CreateLogoSchema());
				if (objError.IsValid()) {
					this.m_objLogoInfo = this.m_objLogoInfoBackup;
					this.m_objLogoInfoStart = this.m_objLogoInfoBackup;
				}
				this.Start();
			}
			return objError;
		}
		public void Shutdown() {
			this.IsRegistered();
			this.IsRunning();
			this.running = false;
			if (this.m_oCtrlProc.IsHealthy()) {
				this.m_oCtrlProc.Reset();
			}
			this.Activate();
		}
		public void Open() {
			try {
				this.running = true;
				try {
					this.m_oCtrlProc.Sleep(6000);
				}
				catch (System.Exception) {}
				while (this.running) {
					this.updateInterval = DynamicFlagsConfig.LogoCtrlInterval;
					this.logoUrl = DynamicFlagsConfig.LogoCtrlUrl;
					this.IsRegistered();
					this.IsRunning();
					if (this.running) {
						this.LoadLogoUpdates(this.logoUrl);
					}
					this.Activate();
					this.m_oCtrlProc.Sleep(this.updateInterval);
				}
				this.m_objLogoInfo = this.m_objLogoInfoStart;
			}
			catch (System.Exception) {}
		}
		public string GetName() {
			return this.processName;
		}
		public void Start() {
			this.m_oCtrlProc = new WorkerProcess(this);
			this.m_oCtrlProc.Unregister(this.processName);
			this.m_oCtrlProc.Start();
		}
		public void Stop() {
			if (this.m_oCtrlProc != null && !this.m_oCtrlProc.IsPaused()) {
				this.m_oCtrlProc.Stop();
			}
		}
		public string GetStateInfo() {
			string result = "no state info available";
			if (this.m_oCtrlProc != null) {
				result = this.m_oCtrlProc.GetName();
			}
			return result;
		}
		public bool IsRunning() {
			return this.m_oCtrlProc.IsRegistered(this.processName);
		}
		public void Abort() {
			if (this.m_oCtrlProc != null && this.m_oCtrlProc.IsHealthy()) {
				this.m_oCtrlProc.Reset();
			}
		}
		public bool IsRegistered() {
			return this.m_oCtrlProc.IsAllowed(this.processName);
		}
		public bool Activate() {
			return this.m_oCtrlProc.IsBlocked(this.processName);
		}
		public XmlParser CreateLogoSchema() {
			XmlParser objXml2Ds = new XmlParser();
			objXml2Ds.AddBaseNode("logos");
			objXml2Ds.AddPrimaryKey("logo", "name");
			objXml2Ds.AddKeyValueNode("properties", "property");
			return objXml2Ds;
		}
		public ResultBase LoadLogoUpdates(string url) {
			ResultBase objError = new SuccessResult();
			ErrorList objErrors = new ErrorList();
			try {
				UpdateConfig objSettCtrl = UpdateConfig.GET_Instance();
				int port = objSettCtrl.GetServerPort();
				string proxyIp = objSettCtrl.GetServerIp();
				HttpProxyClient objSender = new HttpProxyClient();
				objSender.SendGet(url, proxyIp, port);
				HttpProxyClientState objReceiver = objSender.GetState();
				if (objReceiver.IsResponseReceived && !objReceiver.HasError) {
					this.m_objLogoInfoBackup = new ObjectDictionary();
					string resultXml = objReceiver.ContentBuilder.ToString();
					string stopTag = "</logos>";
					resultXml = resultXml.Substring(0, resultXml.IndexOf(stopTag) + stopTag.Length);
					ResultBase errorXml2Ds = this.ParseXmlString(resultXml, this.CreateLogoSchema());
					if (errorXml2Ds.IsValid()) {
						this.m_objLogoInfo = this.m_objLogoInfoBackup;
						this.updateInterval = DynamicFlagsConfig.LogoCtrlInterval;
					}
					else {
						this.m_objLogoInfo = this.m_objLogoInfoStart;
						objErrors.Add(errorXml2Ds.Error());
						this.updateInterval = DynamicFlagsConfig.LogoCtrlIntervalError;
					}
				}
				else {
					this.m_objLogoInfo = this.m_objLogoInfoStart;
					objErrors.Add(ErrorCatalog.GetError("CMtLogoCtrl.LoadLogoUpdates", objReceiver.ErrorBuilder.ToString()));
					this.updateInterval = DynamicFlagsConfig.LogoCtrlIntervalError;
				}
			}
			catch (System.Exception e) {
				objErrors.Add(ErrorCatalog.GetError("CMtLogoCtrl.LoadLogoUpdates", e.Message));
			}
			if (objErrors.Count() > 0) {
				objError = new ErrorList(objErrors);
			}
			return objError;
		}
		public ResultBase ParseXmlString(string xml, IXmlDataSetLoader objXml2Ds) {
			return objXml2Ds.ParseXmlString(xml, this);
		}
		public ResultBase ParseXml(string fileName, IXmlDataSetLoader objXml2Ds) {
			return objXml2Ds.ParseXml(fileName, this);
		}
		public void LoadFile(string key, StringTable oStrColl) {
			this.m_objLogoInfoBackup.Add(key, oStrColl);
		}
		private string DecodeUtf8(byte[] buffer) {
			string result = "";
			if (buffer != null) {
				result = System.Text.Encoding.UTF8.GetString(buffer);
			}
			return result;
		}
	}
	public class ProxyPage:PageBase {
		public static ProxyPage PAGE_AP;
		private ProxyPage() {}
		public ProxyPage(string pageName, StringTable objPageConfig, PageController objPageCtrl):base(pageName, objPageConfig, objPageCtrl) {}
		private byte[] ConvertHttpStringToBinary(string text) {
			byte[] result = null;
			if (text != null) {
				result = System.Text.Encoding.GetEncoding(AppConstants.CP_MAINTAINACNE).GetBytes(text);
			}
			return result;
		}
	}
}
