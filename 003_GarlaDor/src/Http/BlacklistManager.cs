using System;
using System.Text;
using System.IO;
using GarlaDor.Common;
using GarlaDor.Services;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;

namespace GarlaDor
{
	namespace Http
	{
        // Loads the blacklist (UrlBlacklist.CURRENT_BLACKLIST) and keeps it current.
        // Config file (main-config key "blacklistctrl"): blacklistconfig / blacklistctrl@name, keys
        // source (list file or http URL), sendlicense ("on" sends the licence key with an online load),
        // maxentries, format ("text" or xml), backup (file written after an online load, used when a load fails),
        // interval (ms between two loads), reporturl (where ReportLink sends a reported link).
        public class BlacklistManager : IXmlDataSetLoader, ILifecycle
		{
            public static BlacklistManager BLACKLIST_CTRL = null;

            IServiceRunner m_oCtrlProc = null;
            bool m_running = false;

            private string m_name = "IBosLwWorkflow.CBlacklistCtrl";

            StringTable m_config = null;
            private string m_source = "";
            private string m_sendLicense = "";
            private int m_maxEntries = 1000;
            private string m_format = "";
            private string m_backupFile = "";
            private int m_interval = 3600000;
            private string m_reportUrl = "";
            private bool m_ptBlocker = true;

            private DateTime m_dtLastUpdate = DateTime.MinValue;
            private DateTime m_dtLastSync = DateTime.MinValue;

	        public BlacklistManager()
	        {
                m_config = new StringTable();
	        }

            public static BlacklistManager GET_Instance()
            {
                if (BLACKLIST_CTRL == null)
                {
                    BLACKLIST_CTRL = new BlacklistManager();
                }
                return BLACKLIST_CTRL;
            }

	        public ResultBase Initialize(string configFile)
	        {
		        ResultBase oError = new SuccessResult();

		        if (m_running == false)
		        {
                    oError = ParseXml(configFile, BuildConfigSchema());
                    if (oError.IsValid() == true)
                    {
                        try
                        {
                            m_source = m_config.Get("source");
                            m_sendLicense = m_config.Get("sendlicense");
                            m_format = m_config.Get("format");
                            m_backupFile = m_config.Get("backup");
                            m_reportUrl = m_config.Get("reporturl");
                            string value = m_config.Get("maxentries");
                            if (value.Length > 0)
                            {
                                m_maxEntries = int.Parse(value);
                            }
                            value = m_config.Get("interval");
                            if (value.Length > 0)
                            {
                                m_interval = int.Parse(value);
                            }
                        }
                        catch (Exception e)
                        {
                            oError = ErrorCatalog.GetError("CBlacklistCtrl.Initialize", e.Message + ";" + FormatContext("File:--s1--", configFile, ""));
                        }
                    }
                }
		        return oError;
	        }

            public void Shutdown()
            {
                EnterControl();
                IsProcessActive();
                m_running = false;
                if (m_oCtrlProc.IsHealthy() == true)
                {
                    m_oCtrlProc.Reset();
                }
                ExitControl();
            }

			public void Open()
			{
				try
				{
					m_running = true;
					while (m_running == true)
					{
						EnterControl();
						IsProcessActive();
						if (m_running == true)
						{
							LoadBlacklist();
						}
						ExitControl();
						m_oCtrlProc.Sleep(m_interval);
					}
				}
				catch (Exception)
				{
				}
			}

            // loads the list from the source (the backup when that fails) and makes it the current blacklist
            private ResultBase LoadBlacklist()
            {
                ResultBase result = new SuccessResult();
                try
                {
                    bool online = m_source.IndexOf("http") >= 0;
                    UrlBlacklist objList = new UrlBlacklist();
                    result = objList.LoadBlacklist(m_source, m_sendLicense, m_maxEntries, m_format);
                    if (result.IsValid() == true && online == true && m_backupFile.Length > 0)
                    {
                        objList.SaveBackup(m_backupFile);
                    }
                    if (result.IsValid() == false && System.IO.File.Exists(m_backupFile) == true)
                    {
                        objList = new UrlBlacklist();
                        result = objList.LoadBlacklist(m_backupFile, "", m_maxEntries, m_format);
                    }
                    m_dtLastSync = DateTime.Now;
                    if (result.IsValid() == true)
                    {
                        objList.SetPhishingToolkitCheck(m_ptBlocker);
                        UrlBlacklist.CURRENT_BLACKLIST = objList;
                        m_dtLastUpdate = m_dtLastSync;
                    }
                }
                catch (Exception e)
                {
                    result = ErrorCatalog.GetError("CBlacklistCtrl.LoadBlacklist", e.Message);
                }
                if (result.IsValid() == false)
                {
                    AppGlobals.WRITE_ToStdout("EXCEPTION: " + result.Error().FormatAll() + FormatContext("Source:--s1--", m_source, ""));
                }
                return result;
            }

            // sends a reported link (base64 of "link;comment", url-escaped) to the report URL and returns the answer
            public string ReportLink(string link)
            {
                string result = "";
                try
                {
                    if (m_reportUrl.Length > 0)
                    {
                        UpdateConfig agent = UpdateConfig.GET_Instance();
                        HttpProxyClient objClient = new HttpProxyClient();
                        objClient.SendPost(m_reportUrl, agent.GetServerIp(), agent.GetServerPort(), "reportlink=" + link);
                        HttpProxyClientState objResponse = objClient.GetState();
                        if (objResponse.IsResponseReceived && !objResponse.HasError)
                        {
                            result = objResponse.ContentBuilder.ToString();
                        }
                        else
                        {
                            result = objResponse.ErrorBuilder.ToString();
                        }
                    }
                }
                catch (Exception e)
                {
                    result = e.Message;
                }
                return result;
            }

            // decodes a value of the form "<rounds>x<value>" (blacklist and whois files)
            public ResultBase DecodeValue(string source, StringBuilder decoded)
            {
                UrlBlacklist objList = new UrlBlacklist();
                return objList.CalculateBlacklist(source, decoded);
            }

            // the phishing-toolkit check was switched off on a warning page
            public void Disable()
            {
                DisablePtBlocker();
            }

            public void DisablePtBlocker()
            {
                m_ptBlocker = false;
                ApplyPtBlocker();
            }

            public void EnablePtBlocker()
            {
                m_ptBlocker = true;
                ApplyPtBlocker();
            }

            public bool IsPtBlockerEnabled()
            {
                return m_ptBlocker;
            }

            private void ApplyPtBlocker()
            {
                UrlBlacklist objList = UrlBlacklist.CURRENT_BLACKLIST;
                if (objList != null)
                {
                    objList.SetPhishingToolkitCheck(m_ptBlocker);
                }
            }

            public DateTime GetLastUpdate()
            {
                return m_dtLastUpdate;
            }

            public DateTime GetLastSync()
            {
                return m_dtLastSync;
            }

            public DateTime GetNextSync()
            {
                return m_dtLastSync.AddMilliseconds(m_interval);
            }

            public string GetName()
            {
                return m_name;
            }

            public void Start()
            {
                if (m_source.Length > 0)
                {
                    m_oCtrlProc = new WorkerProcess(this);
                    m_oCtrlProc.Unregister(m_name);
                    m_oCtrlProc.Start();
                }
            }

            public void Stop()
            {
                if (m_oCtrlProc != null)
                {
                    if (m_oCtrlProc.IsPaused() == false)
                    {
                        m_oCtrlProc.Stop();
                    }
                }
            }

            public bool IsProcessActive()
            {
                return m_oCtrlProc.IsRegistered(m_name);
            }

            public bool EnterControl()
            {
                return m_oCtrlProc.IsAllowed(m_name);
            }

            public bool ExitControl()
            {
                return m_oCtrlProc.IsBlocked(m_name);
            }

            public XmlParser BuildConfigSchema()
            {
                XmlParser result = new XmlParser();
                result.AddBaseNode("blacklistconfig");
                result.AddPrimaryKey("blacklistctrl", "name");
                result.AddKeyValueNode("properties", "property");
                return result;
            }

            public ResultBase ParseXmlString(string xmlSource, IXmlDataSetLoader objXml2Ds)
            {
                return objXml2Ds.ParseXmlString(xmlSource, this);
            }

            public ResultBase ParseXml(string xmlSource, IXmlDataSetLoader objXml2Ds)
            {
                return objXml2Ds.ParseXml(xmlSource, this);
            }

            public void LoadFile(string name, StringTable oStrColl)
            {
                m_config = oStrColl;
            }

            private string FormatContext(string template, string s1, string s2)
            {
                string result = "CONTEXT: ";
                try
                {
                    template = template.Replace("--s1--", s1);
                    template = template.Replace("--s2--", s2);
                    result += template;
                }
                catch (Exception)
                {
                }
                result += " ";
                return result;
            }
		}
	}
}
