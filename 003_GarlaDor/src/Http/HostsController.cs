using System;
using System.Text;
using System.IO;
using GarlaDor.Http;
using GarlaDor.Common;
using GarlaDor.Services;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;


namespace GarlaDor
{
	namespace Http
	{
        public class HostsController : IXmlDataSetLoader, ILifecycle
		{
            public static HostsController Hosts_CTRL = null;

            String m_CtrlLabel = null;
            IServiceRunner m_oCtrlProc = null;

            int m_traceLevel = 0;
            bool m_running = false;

            private string m_name = "IBosLwWorkflow.CHostsCtrl";
            private string m_hostsFile = "";

            private DateTime m_dtLastChange = DateTime.Now;
            private DateTime m_dtOnlineChange = DateTime.Now;

            StringTable m_config = null;
            bool m_hostsFileFromConfig = false;

	        public HostsController()
	        {
                m_config = new StringTable();
                m_hostsEntries = new StringTable();
                m_accessHosts = new StringTable();
	        }

            public static HostsController GET_Instance()
            {
                if (Hosts_CTRL == null)
                {
                    Hosts_CTRL = new HostsController();

                }
                return Hosts_CTRL;
            }

	        public ResultBase Initialize(string configFile)
	        {
		        ResultBase oError = new SuccessResult();
                m_CtrlLabel = configFile;

		        if (m_running == false) 
		        {
			                // Get config File.
                            oError = ParseXml(configFile, BuildConfigSchema());

                            if (oError.IsValid() == true)
			                {
                                DetectHostsPath();
                                if (m_hostsFile.Length == 0)
                                {
                                    string wxFileName = m_config.Get("source");
                                    if (System.IO.File.Exists(wxFileName) == true)
                                    {
                                        m_hostsFileFromConfig = true;
                                        m_hostsFile = wxFileName;
                                    }

                                }
                            }
                }


		        return oError;
	        }

            long m_lastLoadTicks = 0;
            StringTable m_accessHosts = null;
            StringTable m_hostsEntries = null;
            private int m_interval = 20000;
            private int m_maxInterval = 40000;

            public string GetAccessHostValue(string host)
            {
                return m_accessHosts.Get(host);
            }

            public bool ContainsAccessHost(string host)
            {
                bool result = false;
                try
                {
                    result = m_accessHosts.Contains(host);
                }
                catch (Exception)
                {
                }
                return result;
            }

            public ResultBase DeleteHostsEntry(string host)
            {
                ResultBase result = new SuccessResult();
                ErrorList oErrorColl = new ErrorList();
                bool foundEntry = false;
                try
                {
                    host = host.Trim().ToLower();
                    if (host.Length > 0)
                    {
                        StringBuilder objStr = new StringBuilder();

                        for (int i = 0; i < m_hostsEntries.Count(); i++)
                        {
                            string hostData = m_hostsEntries.GetKeyAt(i);
                            if (hostData == host)
                            {
                                foundEntry = true;
                            }
                            else
                            {
                                objStr.Append(m_hostsEntries.Get(i));
                                objStr.Append("\n");
                            }
                        }
                        if (foundEntry == true)
                        {

                            ResultBase objResult = WriteHostsFile(m_hostsFile, objStr);
                            if (objResult.IsValid() == false)
                            {
                                oErrorColl.Add(objResult.Error());
                            }
                            else
                            {
                                StopControlProcess();
                            }

                        }

                    }
                }
                catch (System.Exception e)
                {
                    oErrorColl.Add(ErrorCatalog.GetError("CHostsCtrl.DeleteHostsEntry", e.Message));

                }

                if (oErrorColl.Count() > 0)
                {
                    result = new ErrorList(oErrorColl);
                }

                return result;


            }

            public ResultBase WriteHostsFile(string fileName, StringBuilder objStr)
            {
                ResultBase result = new SuccessResult();
                try
                {
                    if (System.IO.File.Exists(fileName) == true)
                    {
                        System.IO.File.Delete(fileName);
                    }
				    FileStream objFStreamOut = new FileStream(fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                    StreamWriter objStreamOut = new StreamWriter(objFStreamOut);

                    objStreamOut.Write(objStr.ToString());

                    objStreamOut.Close();
                    objFStreamOut.Close();
                }
                catch (System.Exception e)
                {
                    result = ErrorCatalog.GetError("CHostsCtrl.Backup", e.Message + ";" + 
                        FormatContext("CBlacklistCtrl zx1404 File:--s1--",  fileName, ""));

                }
                return result;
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
					
					// Ablaufsteuerung

					while (m_running == true)
					{


                        m_interval = GarlaDor.DynamicConfig.DynamicFlagsConfig.HOSTS_CTRL_INTERVALL;
						EnterControl();

					IsProcessActive();
					if (m_running == true)
					{
						// synchroner Teil

                        if (m_hostsFileFromConfig == false)
                        {
                            DetectHostsPath();
                        }

                        LoadHostsInfo(m_hostsFile);


					}

					ExitControl();

					m_oCtrlProc.Sleep(m_interval);
				}
		
				}
				catch (Exception)
				{
				}
			}

            private ResultBase LoadHostsInfo(string fileName)
            {
                ResultBase result = new SuccessResult();
                ErrorList oErrorColl = new ErrorList();
                try
                {
                    long wxHostFileLastChange = GetLastWriteTicks(fileName);

                    if (wxHostFileLastChange > m_lastLoadTicks)
                    {
                        FileStream wxFilestream = System.IO.File.OpenRead(fileName);

                        StreamReader wxInfoReader = new StreamReader(wxFilestream);
                        string wxEntry = "";

                        StringTable wxHostEntries = new StringTable();
                        StringTable wxHostRefEntries = new StringTable();

                        while ((wxEntry = wxInfoReader.ReadLine()) != null)
                        {
                            if (wxEntry.Length > 0)
                            {
                                ParseHostsLine(wxEntry, wxHostEntries, wxHostRefEntries);
                            }
                            else
                            {
                                // Empty lines are kept as they are.

                                wxHostEntries.AppendValue(wxEntry);

                            }
                        }

                        m_lastLoadTicks = wxHostFileLastChange;
                        m_hostsEntries = wxHostEntries;
                        m_accessHosts = wxHostRefEntries;

                        wxInfoReader.Close();
                        wxFilestream.Close();
                    }

                }
                catch (Exception e)
                {

                    oErrorColl.Add(ErrorCatalog.GetError("CHostsCtrl.LoadHostsInfo", e.Message));
                }

                if (oErrorColl.Count() > 0)
                {
                    result = new ErrorList(oErrorColl);
                }

                return result;
            }

            private long GetLastWriteTicks(string fileName)
            {
                long result = 0;

                try
                {
                    result = System.IO.File.GetLastWriteTime(fileName).Ticks;

                }
                catch (Exception)
                {
                }

                return result;
            }

            private void ParseHostsLine(string line, StringTable objCurrentHostsInfo, StringTable objAccessHostsInfo)
            {
                try
                {
                    if (line != null)
                    {
                        string wxEntry_Full = line;
                        line = line.Trim().ToLower();
                        if (line.IndexOf('#') != 0)
                        {
                            line = line.Replace(" ", " ");
                            line = line.Replace(" ", " ");
                            line = line.Replace(" ", " ");
                            line = line.Replace(" ", " ");
                            line = line.Replace(" ", " ");
                            line = line.Replace("	", " ");
                            string[] hostinfos = line.Split(new char[1] { ' ' });

                            string ip_ = "";
                            string host_ = "";
                            for (int i = 0; i < hostinfos.Length; i++)
                            {
                                if (hostinfos[i].Length > 0)
                                {
                                    if (IsIpAddress(hostinfos[i]) == true)
                                    {
                                        ip_ = hostinfos[i];
                                    }
                                    else
                                    {
                                        host_ = hostinfos[i];
                                    }
                                }
                            }
                            if (ip_ != "" && host_ != "")
                            {
                                objAccessHostsInfo.Add(host_, ip_);
                                objCurrentHostsInfo.Add(host_, wxEntry_Full);

                            }

                            else
                            {
                                objCurrentHostsInfo.AppendValue(wxEntry_Full);

                            }

                        }

                        else
                        {
                            objCurrentHostsInfo.AppendValue(wxEntry_Full);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            private byte[] ConvertHttpStringToBinary(string text)
            {
                byte[] result = null;

                if (text != null)
                {

                    result = System.Text.Encoding.UTF8.GetBytes(text);


                }

                return result;
            }

            private bool IsIpAddress(string text)
            {
                bool result = false;
                if (text != null)
                {
                    if (text.Length > 0)
                    {
                        byte[] stringAsByteArray = ConvertHttpStringToBinary(text);

                        if (stringAsByteArray.Length <= 15)
                        {
                            result = true;
                            for (int i = 0; i < stringAsByteArray.Length && result != false; i++)
                            {
                                byte c = stringAsByteArray[i];
                                if (c < '0' || c > '9')
                                {
                                    if (c != '.')
                                    {
                                        result = false;
                                    }
                                }
                            }

                        }
                    }
                }
                return result;
            }

            public string GetName()
            {
                return m_name;
            }

            public void Start()
            {
                m_oCtrlProc = new WorkerProcess(this);
                m_oCtrlProc.Unregister(m_name);
                m_oCtrlProc.Start();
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

            public string GetStateInfo()
            {
                string result = "no state info available";
                if (m_oCtrlProc != null)
                {
                    result = m_oCtrlProc.GetName();
                }

                return result;
            }

            public bool IsProcessActive()
            {
                return m_oCtrlProc.IsRegistered(m_name);
            }

            public void StopControlProcess()
            {
                if (m_oCtrlProc != null)
                {
                    if (m_oCtrlProc.IsHealthy() == true)
                    {
                        m_oCtrlProc.Reset();
                    }
                }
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
                result.AddBaseNode("hostsconfig");
                result.AddPrimaryKey("hosts", "name");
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
                m_name = name;
                m_config = oStrColl;
            }

            private string FormatContext(string template, string s1, string s2, string s3)
            {
                string result = "CONTEXT: ";
                try
                {
                    if (m_traceLevel > 0)
                    {
                        template = template.Replace("--s1--", s1);
                        template = template.Replace("--s2--", s2);
                        template = template.Replace("--s3--", s3);
                        result += template;

                    }
                }
                catch (Exception)
                {
                }
                result += " ";
                return result;
            }

            public void DetectHostsPath()
            {
                if (AppGlobals.OS == AppGlobals.CONST_OS_UNIX)
                {
                    string wxHostsFile = System.Environment.SystemDirectory + AppGlobals.FOLDER_SEPARATOR + "etc" + AppGlobals.FOLDER_SEPARATOR + "hosts";

                    if (System.IO.File.Exists(wxHostsFile) == true)
                    {
                        m_hostsFile = wxHostsFile;
                        return;
                    }

                    string wxHostsFile2 = AppGlobals.FOLDER_SEPARATOR + "etc" + AppGlobals.FOLDER_SEPARATOR + "hosts";

                    if (System.IO.File.Exists(wxHostsFile2) == true)
                    {
                        m_hostsFile = wxHostsFile2;
                        return;
                    }


                }
                else
                {
                    string wxHostsFile = System.Environment.SystemDirectory + AppGlobals.FOLDER_SEPARATOR + "drivers" + AppGlobals.FOLDER_SEPARATOR + "etc" + AppGlobals.FOLDER_SEPARATOR + "hosts";

                    if (System.IO.File.Exists(wxHostsFile) == true)
                    {
                        m_hostsFile = wxHostsFile;
                        return;
                    }
                    string wxHostsFile2 = System.Environment.SystemDirectory + AppGlobals.FOLDER_SEPARATOR + "etc" + AppGlobals.FOLDER_SEPARATOR + "hosts";
                    if (System.IO.File.Exists(wxHostsFile2) == true)
                    {
                        m_hostsFile = wxHostsFile2;
                        return;
                    }

                    string wxHostsFile3 = System.Environment.SystemDirectory + AppGlobals.FOLDER_SEPARATOR + "hosts";
                    if (System.IO.File.Exists(wxHostsFile3) == true)
                    {
                        m_hostsFile = wxHostsFile3;
                        return;
                    }
                }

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
