using System;
using System.Xml;


namespace GarlaDor.Automation {
	using ResultBase = GarlaDor.Common.ResultBase;
	using SuccessResult = GarlaDor.Common.SuccessResult;
	using ErrorList = GarlaDor.Common.ErrorList;
	using ObjectDictionary = GarlaDor.Common.ObjectDictionary;
	using MessageList = GarlaDor.Common.MessageList;
	using StringTable = GarlaDor.Common.StringTable;
	using System.Text;
	using IXmlDataSetLoader = GarlaDor.Configuration.IXmlDataSetLoader;
	using FileAccess = GarlaDor.Configuration.FileAccess;
	using XmlParser = GarlaDor.Configuration.XmlParser;

	/// <summary>
	/// Configuration Erstellung
	/// </summary>
	public class AutomationController : GarlaDor.Configuration.IXmlDataSetLoader {

		#region static properties 
		/// <summary>
		/// *SINGLETON* Objekt der Autmoatisierungs-Kontroller-Klasse
		/// </summary>
		public static AutomationController AUT_CTRL = null;
		#endregion

		#region private Properties 
		/// <summary>
		///	Konfiguration des Steuerverhaltens
		///	Die Objekte in den automatisierten Ablaeufen werden jeweils als
		/// Instanz dieser Collection gehalten
		/// </summary>
		private ObjectDictionary m_objCurrentAutControllerConfig = null;

		/// <summary>
		///	Liste aller Observer
		/// </summary>
		protected MessageList observers = null;

		/// <summary>
		///	Trace Level
		/// </summary>
		protected int traceLevel = 0;
		/// <summary>
		/// Name der aktuell verwendeten Konfigurationsdatei
		/// </summary>
		private string m_strCurrentConfigName = "";
		#endregion
		#region constructor 
		#region #region Constructor
		public AutomationController() {
			m_objCurrentAutControllerConfig = new ObjectDictionary();
			observers = new MessageList();
		}
		#endregion
		#endregion

		#region public methods 
		/// <summary>
		/// RESET Instance member.
		/// </summary>
		public static void RESET_Instance() { 
			AutomationController.AUT_CTRL = null;
		}
		/// <summary>
		/// REWRITE Konfiguration: schreibt die akt. Konfiguration mit gesetzten Werten zurueck in die Datei
		/// </summary>
		public static ResultBase REWRITE_Config() {
			ResultBase objError = new SuccessResult();
			
			AutomationController objCurrentAutCtrl = AutomationController.AUT_CTRL;
			if(objCurrentAutCtrl!=null) { 
				objError = objCurrentAutCtrl.BuildConfigXml();
			}
			return objError;
		}
		/// <summary>
		/// Get the current Instance of the Automation Controller object.
		/// </summary>
		/// <returns>AutomationController</returns>
		public static AutomationController GET_Instance() {
			if(AutomationController.AUT_CTRL==null) {
				AutomationController.AUT_CTRL = new AutomationController();
			}
			return AutomationController.AUT_CTRL;
		}
		
		/// <summary>
		/// Setzen der Loglevels
		/// </summary>
		public void SetTraceLevel(int nLevel) {
			traceLevel = nLevel;
		}
		/// <summary>
		/// STATIC Add AutomationObserver object.
		/// </summary>
		/// <param name="objAutObserver"></param>
		public static void ADD_AutObserver(IUpdateObservable objAutObserver) { 
			AutomationController objCurrentAutCtrl = AutomationController.GET_Instance();
			objCurrentAutCtrl.AddObserver(objAutObserver);
		}
		/// <summary>
		/// Benachrichtigt alle registrierten AutomationObserver.
		/// </summary>
		/// <param name="objAutObserverParam">Wertobjekt der Oberservercallbackfunktion</param>
		/// <param name="fcnObserverCallback">delegatevariable auf eine Observercallbackfunktion</param>
		public static void NOTIFY_AutObservers(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback) {
			AutomationController objCurrentAutCtrl = AutomationController.GET_Instance();
			objCurrentAutCtrl.NotifyObservers(objAutObserverParam, fcnObserverCallback);
		}
		/// <summary>
		/// Fügt einen AutomationObserver in die Collection der Observer ein.
		/// </summary>
		/// <param name="objAutObserver">Observer Objektinstanz</param>
		public void AddObserver(IUpdateObservable objAutObserver) { 
			observers.Add(objAutObserver);
		}
		/// <summary>
		/// Führt den Aufruf jedes registrierten Automation callbacks aus.
		/// </summary>
		/// <param name="objAutObserverParam"></param>
		/// <param name="fcnObserverCallback"></param>
		public void NotifyObservers(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback) { 
			for(int i = 0;i< observers.Count();i++) {
				IUpdateObservable objAutObserver = (IUpdateObservable)observers.Get(i);
				objAutObserver.Subscribe(objAutObserverParam, fcnObserverCallback);
			}
		}
		/// <summary>
		/// Schreibt die aktuelle Konfiguration aller Automationen in die Konfigurationsdatei.
		/// </summary>
		/// <returns></returns>
		public ResultBase BuildConfigXml() {
			ResultBase objCurrentError = new SuccessResult();
			ErrorList objErrorCollector = new ErrorList();
				
			StringBuilder objConfigWriter = new StringBuilder();
			objConfigWriter.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
			objConfigWriter.Append("<AutomationConfigs>\r\n");
			int nCoutnt =  m_objCurrentAutControllerConfig.Count();
			for(int i=0;i<nCoutnt;i++) {
				AutomationBase objAut = (AutomationBase)m_objCurrentAutControllerConfig.Get(i);
				string strConfiguration = objAut.ToXml();
				objConfigWriter.Append(strConfiguration);
			}
			objConfigWriter.Append("</AutomationConfigs>\r\n");
			
			FileAccess objConfigXmlWriter = new FileAccess();
			objConfigXmlWriter.DeleteFile(m_strCurrentConfigName);
			ResultBase objConfigWirteError = objConfigXmlWriter.WriteText(m_strCurrentConfigName, objConfigWriter);
						
			if(!objConfigWirteError.IsValid()) {
				objErrorCollector.Add(objConfigWirteError.Error());
			}
						
			if(objErrorCollector.Count() > 0 ) {
				objCurrentError = new ErrorList(objConfigWirteError.Error());
			}
			return objCurrentError;
		}
		/// <summary>
		/// Stopt die laufenden Automatisierungen
		/// </summary>
		public void StopAutomations() {
			int nContentCount = m_objCurrentAutControllerConfig.Count();
			int i = 0;
			for(i=0; i<nContentCount; i++) { 
				AutomationBase objAut = (AutomationBase)m_objCurrentAutControllerConfig.Get(i);
				objAut.Stop();
			}
		}
		/// <summary>
		/// StringGeter für den aktuellen Konfigurationsnamen
		/// Name der aktuell verwendeten Konfigurationsdatei
		/// </summary>
		public string GetConfigName() {
			return m_strCurrentConfigName;
		}
		/// <summary>
		/// Erzeugt die Xml-Struktur der Konfigurationsdatei.
		/// </summary>
		/// <returns>XmlParser</returns>
		public XmlParser CreateXmlMapping() {
			XmlParser objXmlStructure = new XmlParser();
			objXmlStructure.AddBaseNode("AutomationConfigs");
			objXmlStructure.AddPrimaryKey("AutomationConfig", "name");
			objXmlStructure.AddKeyValueNode("properties",  "property");
			return objXmlStructure;
		}
		
		/// <summary>
		/// Laedt die Konfiguration aus der Xml-Datei und initialisiert
		/// anschliessend alle geladenen Automationen.
		/// </summary>
		/// <param name="strXmlFile">Name der Konfigurationsdatei</param>
		public ResultBase LoadConfig(string strXmlFile) {
			ResultBase objCurrentError = new SuccessResult();
			ErrorList objErrorCollector = new ErrorList();
			m_strCurrentConfigName = strXmlFile;
			ResultBase objReloadError = ParseXml(strXmlFile, this.CreateXmlMapping());
			if(objReloadError.IsValid()) {
				int nCoutnt = m_objCurrentAutControllerConfig.Count();
				for(int i = 0;i< nCoutnt;i++) {
					AutomationBase objAut = (AutomationBase)m_objCurrentAutControllerConfig.Get(i);
					objAut.SetVerbosity(traceLevel);
					objReloadError = objAut.Init();
					if(!objReloadError.IsValid()) {
						objErrorCollector.Add(objReloadError.Error());
					}
				}
			}
			if(!objReloadError.IsValid()) {
				objErrorCollector.Add(objReloadError.Error());
			}

			if(objErrorCollector.Count() > 0) {
				objCurrentError = new ErrorList(objErrorCollector);
			}
			return objCurrentError;
		}
		/// <summary>
		/// Get the automation config.
		/// </summary>
		/// <param name="strConfigKey">config key of the Automation object.</param>
		/// <returns>AutomationBase Object</returns>
		public AutomationBase GetAutomation(string strConfigKey) {
			object obj = m_objCurrentAutControllerConfig.Get(strConfigKey);
			AutomationBase objAutomation  = null;
			if(obj!=null) { 
				objAutomation = (AutomationBase) obj;
			}
			return objAutomation;
		}

		public ResultBase ParseXmlString(string strXml, IXmlDataSetLoader objXml2Ds) {
			return null;
		}
		public ResultBase ParseXml(string strXmlFile, IXmlDataSetLoader objXml2Ds) {
			return objXml2Ds.ParseXml(strXmlFile, this);
		}
		public void LoadFile(string strConfigName, StringTable oStrColl) {
			if(strConfigName.ToLower()=="detectconnection") { 
				ConnectionDetector objAutomationConnection = new ConnectionDetector(strConfigName, oStrColl, this);
				ConnectionDetector.SET_Instance(objAutomationConnection);
				m_objCurrentAutControllerConfig.Add(strConfigName, objAutomationConnection);
				
			} else if(strConfigName.ToLower()=="detectproxy") {
				m_objCurrentAutControllerConfig.Add(strConfigName, new ProxySettingsDetector(strConfigName, oStrColl, this));
			} else if(strConfigName.ToLower()=="detectnewversion") {
				m_objCurrentAutControllerConfig.Add(strConfigName, new AutoVersionDetector(strConfigName, oStrColl, this));
			} else if(strConfigName.ToLower()=="installnewversion") {
				m_objCurrentAutControllerConfig.Add(strConfigName, new NewVersionInstaller(strConfigName, oStrColl, this));
			} else {
				m_objCurrentAutControllerConfig.Add(strConfigName, new AutomationBase(strConfigName, oStrColl, this));
			}
		}
		#endregion
	}
}
