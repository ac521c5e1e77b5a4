using System;
using System.Net.Sockets;
using System.Xml;

namespace GarlaDor.Automation {
	using ResultBase = GarlaDor.Common.ResultBase;
	using SuccessResult = GarlaDor.Common.SuccessResult;
	using ErrorCatalog = GarlaDor.Common.ErrorCatalog;
	using ErrorList = GarlaDor.Common.ErrorList;
	using StringTable = GarlaDor.Common.StringTable;
	using System.Text;

	/// <summary>
	/// AutomationBase ist die Automationsbasisklasse welche die einzelne Aktion zur Verfuegung stellt.
	/// Ihre Konfiguration wird aus der Xml-Konfigurationsdatei geladen.
	/// </summary>
	public class AutomationBase : IUpdateObservable {
		protected AutomationController controller = null;
		protected int verbosity = 0;
		protected StringTable settings = null;
		#region properties
		/// <summary>
		/// Name der Automation
		/// </summary>
		protected string automationName = "";
		/// <summary>
		/// Automation aktiviert
		/// </summary>
		protected bool enabled = true;
		/// <summary>
		///	Trace Level der Automationsinformationen
		/// </summary>
		protected int infoLevel = 0;
		/// <summary>
		///	Unterstuetzte Observer-Kommandos
		/// </summary>
		protected StringTable supportedCommands = null;
		/// <summary>
		/// Callbackobjekt z.B. bei Parserautomationen
		/// </summary>
		protected AutomationController callbackController = null;
		#endregion
		#region constructor
		public AutomationBase(){}
		public AutomationBase(string strName, StringTable objAutConfig, AutomationController objParent) {
			settings = objAutConfig;
			automationName = strName;
			supportedCommands = new StringTable();
			controller = objParent;
		}
		#endregion
		/// <summary>
		///  Setzt den Callback-Kontroller
		/// </summary>
		public void SetCallbackController(AutomationController objCallbackAutCtrl) {
			callbackController = objCallbackAutCtrl;
		}
		/// <summary>
		///	Konfiguration der Automation als Xml
		/// </summary>
		/// <returns></returns>
		public string ToXml() {
			
			StringBuilder objXmlWriter = new StringBuilder();
			objXmlWriter.Append("\t<AutomationConfig name=\""+automationName+"\">\r\n");
			objXmlWriter.Append("\t\t<properties>\r\n");
			
			string strPropertyString = "\t\t\t<property key=\"--key--\" value=\"--value--\" />\r\n"; 
			int nPropertyCount = settings.Count();
			for(int i=0;i<nPropertyCount;i++) {
				string strKey = settings.GetKeyAt(i);
				string strValue = settings.Get(i);
				objXmlWriter.Append(strPropertyString.Replace("--key--", strKey).Replace("--value--", strValue));
			}
			
			objXmlWriter.Append("\t\t</properties>\r\n");
			objXmlWriter.Append("\t</AutomationConfig>\r\n");
			return objXmlWriter.ToString();
		}
		#region methods
		/// <summary>
		/// UPDATE UpdateConfig description of the method.
		/// </summary>
		/// <param name="strValue">new value.</param>
		/// <param name="strKey">with key.</param>
		public void UpdateConfig(string strValue, string strKey) {
			if(settings!=null) {
				settings.SetValue(strKey, strValue);
			}
		}

		/// <summary>
		/// Setzen der Loglevels
		/// </summary>
		public void SetVerbosity(int nLevel) {
			verbosity = nLevel;
		}
		/// <summary>
		/// Initialisieren der Automation.
		/// Laden der Configuration, Konfiguration Tracing
		/// </summary>
		public virtual ResultBase Init() {
			ResultBase objError = new SuccessResult();
			try
			{
				string strTraceConfigID = settings.Get("traceing");
				if(strTraceConfigID!=null) {
					try
					{
						verbosity = int.Parse(strTraceConfigID);
					}
					catch(Exception) {}
				}
				
				strTraceConfigID = settings.Get(this.automationName);
				if(strTraceConfigID!=null && strTraceConfigID!="" ) {
					if(strTraceConfigID==AutomationConstants.CONST_DISABLED) {
						enabled = false;
					}
				}
				// read trace level for TraceLevelKey_GLOB_AutoInfo
				strTraceConfigID = settings.Get(AutomationConstants.TraceLevelKey_GLOB_AutoInfo);
				if(strTraceConfigID!=null) {
					try
					{
						infoLevel = int.Parse(strTraceConfigID);
					}
					catch(Exception) {}
				}
				// trace configuration for TraceFileKey_GLOB_AutoInfo
				strTraceConfigID = settings.Get(AutomationConstants.TraceFileKey_GLOB_AutoInfo);
				if(strTraceConfigID!=null && strTraceConfigID!="" ) {
					TraceRouter.ADD(AutomationConstants.TraceFileKey_GLOB_AutoInfo, strTraceConfigID);
				}
			}
			catch(Exception e)
			{
				objError = ErrorCatalog.GetError("CAutomation.Init",e.Message);
			}
			return objError;
		}
		/// <summary>
		/// Stopp Methode der Automation.
		/// </summary>
		public virtual void Stop() { 
			
		}
		/// <summary>
		/// Main Methode der Automation.
		/// </summary>
		public virtual void Refresh() { 
		}
		/// <summary>
		/// Callback für die Observer.
		/// </summary>
		public virtual void Subscribe(StringTable objObserverParam, UpdateObserverCallback fcnObserverCallback) {
		}
		/// <summary>
		/// Callback für die Observer.
		/// </summary>
		public virtual void OnObserverNotified(StringTable objAutObserverParam) {
		}
		// Kontext schreiben in den LogFile
		protected string BuildContext(string strTemplate, string s1, string s2) {
			string strContext = "CONTEXT: ";
			try
			{
				strTemplate = strTemplate.Replace("--s1--", s1);
				strTemplate = strTemplate.Replace("--s2--", s2);
				strContext+=strTemplate;
			}
			catch(Exception) {}
			strContext+=" ";
			return strContext;
		}
		// Kontext schreiben in den LogFile
		protected string BuildContext(string strTemplate, string s1, string s2, string s3) {
			string strContext = "CONTEXT: ";
			try
			{
				strTemplate = strTemplate.Replace("--s1--", s1);
				strTemplate = strTemplate.Replace("--s2--", s2);
				strTemplate = strTemplate.Replace("--s3--", s3);
				strContext+=strTemplate;
			}
			catch(Exception) {}
			strContext+=" ";
			return strContext;
		}

		// writes the trace. writes on trace level 1 and higher

		protected void TraceMessage(string strMsg, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the trace. writes on trace level 1 and higher

		protected void TraceMessage(string strMsg, string strMsg2, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					objStrWrt.Append(strMsg2);
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the trace. writes on trace level 1 and higher

		protected void TraceMessage(string strMsg, string strMsg2, string strMsg3, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					objStrWrt.Append(strMsg2);
					objStrWrt.Append(strMsg3);
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the trace. writes on trace level 1 and higher

		protected void TraceMessage(string strMsg, string strMsg2, string strMsg3, string strMsg4, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					objStrWrt.Append(strMsg2);
					objStrWrt.Append(strMsg3);
					objStrWrt.Append(strMsg4);
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the trace. writes on trace level 1 and higher

		protected void TraceMessage(string strMsg, string strMsg2, string strMsg3, string strMsg4, int n1, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					objStrWrt.Append(strMsg2);
					objStrWrt.Append(strMsg3);
					objStrWrt.Append(strMsg4);
					objStrWrt.Append(n1.ToString());
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the trace. writes on trace level 1 and higher

		protected void TraceMessage(string strMsg, string strMsg2, int n1, string strMsg3, int n2, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					objStrWrt.Append(strMsg2);
					objStrWrt.Append(n1.ToString());
					objStrWrt.Append(strMsg3);
					objStrWrt.Append(n2.ToString());
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the trace. writes on trace level 1 and higher
	
		protected void TraceMessage(string strMsg, string strMsg2, string strMsg3, string strMsg4, string strMsg5, string strTraceKey) {
			try
			{
				if(verbosity>0)
				{
					StringBuilder objStrWrt = new StringBuilder();
					objStrWrt.Append("\n");
					objStrWrt.Append(strMsg);
					objStrWrt.Append(strMsg2);
					objStrWrt.Append(strMsg3);
					objStrWrt.Append(strMsg4);
					objStrWrt.Append(strMsg5);
					TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
				}
			}
			catch (Exception ) {}
		}

		// writes the error trace, independent of the trace level

		protected void TraceError(string strMsg, string strMsg2, string strTraceKey) {
			try
			{
				StringBuilder objStrWrt = new StringBuilder();
				objStrWrt.Append("\n");
				objStrWrt.Append(strMsg);
				objStrWrt.Append(strMsg2);
				TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
			}
			catch (Exception ) {}
		}

		// writes the error trace, independent of the trace level

		protected void TraceError(string strMsg, string strMsg2, string strMsg3, string strTraceKey) {
			try
			{
				StringBuilder objStrWrt = new StringBuilder();
				objStrWrt.Append("\n");
				objStrWrt.Append(strMsg);
				objStrWrt.Append(strMsg2);
				objStrWrt.Append(strMsg3);
				TraceRouter.TRACE(strTraceKey, objStrWrt.ToString());
			}
			catch (Exception ) {}
		}
		/// <summary>
		/// formated trace output.
		/// </summary>
		/// <param name="dt_"></param>
		/// <returns>string</returns>
		protected string FormatDateTime(DateTime dt_)
		{
			string strValue = "";
			if(verbosity>0)
			{
				StringBuilder objStrWrt = new StringBuilder();
				objStrWrt.Append(dt_.Day.ToString());
				objStrWrt.Append(".");
				objStrWrt.Append(dt_.Month.ToString());
				objStrWrt.Append(".");
				objStrWrt.Append(dt_.Year.ToString());
				objStrWrt.Append(" ");
				objStrWrt.Append(dt_.Hour.ToString());
				objStrWrt.Append(":");
				objStrWrt.Append(dt_.Minute.ToString());
				objStrWrt.Append(":");
				objStrWrt.Append(dt_.Second.ToString());
				objStrWrt.Append(" ");
				objStrWrt.Append(dt_.Millisecond.ToString());
				strValue = objStrWrt.ToString();
			}
			return strValue;
		}
		#endregion
	}
}
