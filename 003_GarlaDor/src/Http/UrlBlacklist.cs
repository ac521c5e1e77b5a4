using System;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;

using GarlaDor.Common;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;

// ---------------------------------------------------------------------------
namespace GarlaDor.Http
{
	// Class.....: Blacklist 
	// Zweck.....: Blacklist für IDN URLs und Phishing-Seiten
	// Compiler..: C#
	public class UrlBlacklist : IXmlDataSetLoader
	{
        public static UrlBlacklist CURRENT_BLACKLIST = null;
	
		// Blacklist
		private String m_strSource = "";
		private ObjectDictionary m_objBlacklist = null;
		private ObjectDictionary m_objBlacklistExtensions = null;
        private StringTable m_objBlacklistDomainPatterns = null;
        private StringTable m_objBlacklistLinkPatterns = null;
        private StringTable m_objBlacklistExtendedLinkPatterns = null;
        private StringTable m_objBlacklistPhishingDomainPatternPosition = null;
        private StringTable m_objBlacklistTypes = null;
        private StringTable m_objFirstCharIndex = null;
        private StringTable m_objPrefixIndex = null;
        private StringTable m_objBlacklistPhishingToolkits = null;
        private StringTable m_objWhiteList = null;
        private Boolean m_bWhiteListActive = false;
        private Boolean m_bHasDomainPatterns = false;
        private Boolean m_bHasLinkPatterns = false;
        private Boolean m_bHasAdditionalEntries = false;
        private Boolean m_bHasExtendedLinkPatterns = false;
        private Boolean m_bHasPhishingToolkits = false;
        private Boolean m_bCheckPhishingToolkit = true;
		private Boolean m_bHasPhishingDomainPatternPositions = false;
		private Boolean m_bHasPhishingToolkitDomainPatternPositions = false;
		private StringTable m_objBlacklistPhishingToolkitDomainPatternPosition = null;
		private String m_strOnlineBlacklist = "";

		// Class Blacklist (Default-Konstruktor)
		public UrlBlacklist()
		{
			this.m_objBlacklist = new ObjectDictionary();
			this.m_objBlacklistTypes = new StringTable();
			this.m_objFirstCharIndex = new StringTable();
			this.m_objPrefixIndex = new StringTable();
			this.m_objBlacklistDomainPatterns = new StringTable();
			this.m_objBlacklistLinkPatterns = new StringTable();
			this.m_objBlacklistPhishingToolkits = new StringTable();
			this.m_objBlacklistExtendedLinkPatterns = new StringTable();
			this.m_objWhiteList = new StringTable();
			this.m_objBlacklistExtensions = new ObjectDictionary();
			this.m_objBlacklistPhishingDomainPatternPosition = new StringTable();
			this.m_objBlacklistPhishingToolkitDomainPatternPosition = new StringTable();
		}

        public static void ACTIVATE_WhiteList()
        {
            if (CURRENT_BLACKLIST != null)
            {
                CURRENT_BLACKLIST.EnableWhiteList();
            }
        }

        public static void DEACTIVATE_WhiteList()
        {
            if (CURRENT_BLACKLIST != null)
            {
                CURRENT_BLACKLIST.DisableWhiteList();
            }
        }

        public void EnableWhiteList()
        {
            m_bWhiteListActive = true;
        }

        public void DisableWhiteList()
        {
            m_bWhiteListActive = false;
        }
		
        public ResultBase LoadBlacklist(String strSource, String strSendLicense, int nMaxEntries, String strFormat)
		{
			m_strSource = strSource;
			ResultBase objRes = new SuccessResult();
			// Maximale Anzahl an Einträgen setzen
			try
			{
				m_objBlacklist = new ObjectDictionary(nMaxEntries);
				m_objBlacklistExtensions = new ObjectDictionary(nMaxEntries);
				m_objBlacklistTypes = new StringTable(nMaxEntries);
				// Blacklist laden
				if (strSource.IndexOf("http") >= 0)
				{
					objRes = LoadBlacklistOnline(strSource,strSendLicense,strFormat);
				}
				else
				{
                    String strFileContent = ReadBlacklistFile(strSource);
					String strEndTag = "</blacklist>";
					StringBuilder objDecoded = new StringBuilder();
                    objRes = CalculateBlacklist(strFileContent, objDecoded);
					String strBlacklist = objDecoded.ToString();

					if (objRes.IsValid())
					{
						if (strFormat == "text")
						{
							strBlacklist = strBlacklist.Substring(0,strBlacklist.IndexOf(strEndTag));
							strBlacklist = ConvertTextToXml(strBlacklist);
						}
						else
						{
							strBlacklist = strBlacklist.Substring(0,(strBlacklist.IndexOf(strEndTag) + strEndTag.Length));
						}
                        objRes = ParseXmlString(strBlacklist, BuildBlacklistSchema());
					}
				}
				if (objRes.IsValid())
				{
					objRes = InitBlacklist();
				}
			}
			catch (Exception e)
			{
				objRes = ErrorCatalog.GetError("CBlacklist.LoadBlacklist",e.Message);
			}
			// Ergebnis liefern
			return objRes;
		}

		// Methode.....: InitBlacklist
		// Zweck.......: Blacklist initialisieren
		public ResultBase InitBlacklist()
		{			
			ResultBase objRes = new SuccessResult();

			try
			{
				for (int i = 0; i < m_objBlacklist.Count(); i++)
				{
					String strName = m_objBlacklist.GetKeyAsString(i);
					BlacklistEntry siterec = (BlacklistEntry)m_objBlacklist.Get(i);
					RegisterPrefix(strName,i);
					siterec.Initialize();
					String type = siterec.GetEntryType();
					if (type == "2") { m_bHasAdditionalEntries = true; }
				}
				for (int i = 0; i < m_objBlacklistExtensions.Count(); i++)
				{
					String strName = m_objBlacklistExtensions.GetKeyAsString(i);
					BlacklistEntry siterec = (BlacklistEntry)m_objBlacklistExtensions.Get(i);
					RegisterPrefix(strName,i);
					siterec.Initialize();
					String type = siterec.GetEntryType();
					if (type == "10" || type == "11" || type == "12") { m_objWhiteList.Add(strName, type); EnableWhiteList(); }
					else if (type == "4") { m_bHasDomainPatterns = true; m_objBlacklistDomainPatterns.Add(strName, type); }
                    else if (type == "5") { m_bHasLinkPatterns = true; m_objBlacklistLinkPatterns.Add(strName, type); }
                    else if (type == "6") { m_bHasExtendedLinkPatterns = true; m_objBlacklistExtendedLinkPatterns.Add(strName, type); }
                    else if (type == "7") { m_bHasPhishingToolkits = true; m_objBlacklistPhishingToolkits.Add(strName, type); }
                    else if (type == "8") { m_bHasPhishingDomainPatternPositions = true; m_objBlacklistPhishingDomainPatternPosition.Add(strName, type); }
                    else if (type == "9") { m_bHasPhishingToolkitDomainPatternPositions = true; m_objBlacklistPhishingToolkitDomainPatternPosition.Add(strName, type); }
				}
			}
			catch (Exception e)
			{
				objRes = ErrorCatalog.GetError("CBlacklist.InitBlacklist",e.Message);
			}
	
			// Ergebnis liefern
			return objRes;
		}

		public void SetPhishingToolkitCheck(bool bCheckPhishingToolkit)
		{
			try
			{
				m_bCheckPhishingToolkit = bCheckPhishingToolkit;
			}
			catch (Exception) {}
		}

		public BlacklistEntry Contains(String strHost,String strUrl, String strAdditionalKey, Boolean bIsSSL, ProxyConnection objState)
		{
			String fmhostname = strHost.ToLower().Trim();
			strUrl = strUrl.ToLower().Trim();
			String fmhostpath = strUrl.Replace(fmhostname,"");
			Boolean bFound = false;
			Boolean bOK = false;
			BlacklistEntry objBlacklistEntry = null;
			String fmdomain = "";
			String fmdomainbody = "";

			try
			{
				
				String[] fmhostnameparts = fmhostname.Split(".".ToCharArray());
				if (fmhostnameparts.Length >= 2)
				{
					fmdomain = fmhostnameparts[fmhostnameparts.Length-2] + "." + fmhostnameparts[fmhostnameparts.Length-1];
					fmdomainbody = fmhostnameparts[fmhostnameparts.Length-2];
				}

				if (m_bWhiteListActive)
				{
				for (int i = 0; i < m_objWhiteList.Count() && !bOK; i++)
				{
					String strEntry = m_objWhiteList.GetKeyAt(i);
					String strType = m_objWhiteList.Get(i);
					if (strType == "10") 
					{
						if (fmdomain == strEntry) 
						{
							bOK = true;
						}
					}
					else if (strType == "11") 
					{
						if (fmhostname == strEntry) 
						{
							bOK = true;
						}
					}
					else if (strType == "12")
					{
						String fmwlpath = fmhostpath;
						String fmwldomain = strEntry.Replace(fmhostname,"");
						if (fmwlpath.IndexOf(fmwldomain) >= 0) 
						{
							bOK = true;
						}
						else if (fmwlpath != "/" && fmwldomain.IndexOf(fmwlpath) >= 0) 
						{
							bFound = true;
							objBlacklistEntry = (BlacklistEntry)m_objBlacklist.Get(i);
						}
					}
				}
				}

				if (!bOK) 
				{
					if (objBlacklistEntry == null)
					{
						int hnposn = FindPrefixIndex(fmdomain);
						if (hnposn >= 0)
						{
							Boolean fin = false;
							String ch0p = fmdomain.Substring(0,2);
							for (int i = hnposn; i < m_objBlacklistTypes.Count() && !bFound && !fin; i++)
							{
								String type = m_objBlacklistTypes.Get(i);
								String value = m_objBlacklistTypes.GetKeyAt(i);
								String c0p = value.Substring(0,2);
								if (type == "3" && value == fmdomain) 
								{
									bFound = true;
									objBlacklistEntry = (BlacklistEntry)m_objBlacklist.Get(i);
								}
								if (ch0p != c0p) { fin = true; }
							}
						}
					}

					if (objBlacklistEntry == null && m_bHasDomainPatterns)
					{
						bFound = false;
						for (int i = 0; i < m_objBlacklistDomainPatterns.Count() && !bFound; i++)
						{
							String strPattern = m_objBlacklistDomainPatterns.GetKeyAt(i);
							if (fmhostname.IndexOf(strPattern) >= 0) 
							{
								bFound = true;
								objBlacklistEntry = (BlacklistEntry)m_objBlacklistExtensions.Get(strPattern);
							}
						}
					}
					
					if (objBlacklistEntry == null && m_bHasLinkPatterns)
					{
						bFound = false;
						for (int i = 0; i < m_objBlacklistLinkPatterns.Count() && !bFound; i++)
						{
							String strPattern = m_objBlacklistLinkPatterns.GetKeyAt(i);
							if (fmhostpath.IndexOf(strPattern) >= 0) 
							{
								bFound = true;
								objBlacklistEntry = (BlacklistEntry)m_objBlacklistExtensions.Get(strPattern);
							}
						}
					}
					
					if (objBlacklistEntry == null && m_bHasExtendedLinkPatterns)
					{
						bFound = false;
						for (int i = 0; i < m_objBlacklistExtendedLinkPatterns.Count() && !bFound; i++)
						{
							String strPattern = m_objBlacklistExtendedLinkPatterns.GetKeyAt(i);
							if (fmhostpath.IndexOf(strPattern) >= 0) 
							{
								BlacklistEntry objEntry = (BlacklistEntry)m_objBlacklistExtensions.Get(strPattern);
								String[] excdomains = objEntry.GetExcludedDomainlist();
								if (objEntry.IsCompareDomainBodyOnly())
								{
									Boolean ex = false;
									for (int j = 0; j < excdomains.Length && !ex; j++)
									{
										if (excdomains[j] == fmdomainbody) { ex = true; }
									}
									if (!ex)
									{
										bFound = true;
										objBlacklistEntry = objEntry;
									} 
								}
								else 
								{	
									Boolean ex = false;
									for (int j = 0; j < excdomains.Length && !ex; j++)
									{
										if (excdomains[j] == fmdomain) { ex = true; }
									}
									if (!ex)
									{
										bFound = true;
										objBlacklistEntry = objEntry;
									} 
								}
							}
						}
					}
					
					if (objBlacklistEntry == null)
					{
						int hnposn = FindPrefixIndex(strHost);
						
						if (hnposn >= 0)
						{
							Boolean fin = false;
							String hp0 = strHost.Substring(0,2);
							for (int i = hnposn; i < m_objBlacklistTypes.Count() && !bFound && !fin; i++)
							{
								String type = m_objBlacklistTypes.Get(i);
								String value = m_objBlacklistTypes.GetKeyAt(i);
								String vp0 = value.Substring(0,2);
								if (type != "2" && value.IndexOf(fmhostname) >= 0) 
								{
									if (type == "1") 
									{
										String fmwlpath = fmhostpath;
										String fmwldomain = value.Replace(fmhostname,"");
										if (fmwlpath.IndexOf(fmwldomain) >= 0) 
										{
											bFound = true;
											objBlacklistEntry = (BlacklistEntry)m_objBlacklist.Get(i);
										}
										else if (fmwlpath != "/" && fmwldomain.IndexOf(fmwlpath) >= 0) 
										{
											bFound = true;
											objBlacklistEntry = (BlacklistEntry)m_objBlacklist.Get(i);
										}
									}
									else if (type == "0" && value == fmhostname) 
									{
										bFound = true;
										objBlacklistEntry = (BlacklistEntry)m_objBlacklist.Get(i);
									}
								}
								if (hp0 != vp0) { fin = true; }
							}
						}
					}
					
					if (objBlacklistEntry == null && m_bHasAdditionalEntries)
					{
						int hnposn = FindPrefixIndex(strAdditionalKey);
						if (hnposn >= 0)
						{
							Boolean fin = false;
							String hp0 = strAdditionalKey.Substring(0,2);
							for (int i = hnposn; i < m_objBlacklistTypes.Count() && !bFound && !fin; i++)
							{
								String type = m_objBlacklistTypes.Get(i);
								String value = m_objBlacklistTypes.GetKeyAt(i);
								String vp0 = value.Substring(0,2);
								if (type == "2" && value.IndexOf(strAdditionalKey) >= 0) 
								{
									bFound = true;
									objBlacklistEntry = (BlacklistEntry)m_objBlacklist.Get(i);
								}
								if (hp0 != vp0) { fin = true; }
							}
						}
					}
					
					if (m_bCheckPhishingToolkit && objBlacklistEntry == null && m_bHasPhishingToolkits && !bIsSSL) 
					{
						bFound = false;
						for (int i = 0; i < m_objBlacklistPhishingToolkits.Count() && !bFound; i++)
						{
							String strPattern = m_objBlacklistPhishingToolkits.GetKeyAt(i);
							int tpos = fmhostpath.IndexOf(strPattern);
							if (tpos >= 0) 
							{
								BlacklistEntry objEntry = (BlacklistEntry)m_objBlacklistExtensions.Get(strPattern);
									if (!objState.CheckHostAccess(fmdomain)) 
									{
										int tlvl = objEntry.GetPosition();
										if (tlvl < 0)
										{
											bFound = true;
											objBlacklistEntry = objEntry;
										}
										else if (tlvl == tpos)
										{
											bFound = true;
											objBlacklistEntry = objEntry;
										}
									}
							}
						}
					}
					
					if (objBlacklistEntry == null && m_bHasPhishingDomainPatternPositions) 
					{
						bFound = false;
						for (int i = 0; i < m_objBlacklistPhishingDomainPatternPosition.Count() && !bFound; i++)
						{
							String strPattern = m_objBlacklistPhishingDomainPatternPosition.GetKeyAt(i);
							int tpos = fmhostname.IndexOf(strPattern);
							if (tpos >= 0)
							{
								if (!objState.CheckHostAccess(fmdomain)) 
								{
									BlacklistEntry objEntry = (BlacklistEntry)m_objBlacklistExtensions.Get(strPattern);
									int lvl = objEntry.GetPosition();
									if (lvl >= 0)
									{
										if (!objEntry.IsCompareDomainBodyOnly())
										{
											String[] tlists = objEntry.GetSubdomainParts();
											Boolean checkmatch = true;
											if (fmhostnameparts.Length >= tlists.Length && lvl < fmhostnameparts.Length)
											{
												int polp = tlists.Length - 1;
												Boolean isInside = false;
												int lulp = (fmhostnameparts.Length - (1 + lvl));
												for(int k=lulp;k>=0 && checkmatch && !isInside; k--) 
												{
													String pvl = fmhostnameparts[k];
													if (pvl != tlists[polp]) { checkmatch = false; }
													polp--;
													if (polp < 0) { isInside = true; }
												}
											}
											if (!checkmatch) 
											{
												bFound = true;
												objBlacklistEntry = objEntry;
											}
										}
										else
										{
											// if DOMAIN MUST START WITH PATTERN
											if (fmdomain.IndexOf(strPattern) != 0)
											{
												bFound = true;
												objBlacklistEntry = objEntry;
											}
										}
									}
								}
							}
						}
					}
					
					if (objBlacklistEntry == null && m_bHasPhishingToolkitDomainPatternPositions) 
					{
						bFound = false;
						for (int i = 0; i < m_objBlacklistPhishingToolkitDomainPatternPosition.Count() && !bFound; i++)
						{
							String strPattern = m_objBlacklistPhishingToolkitDomainPatternPosition.GetKeyAt(i);
							int tpos = fmhostname.IndexOf(strPattern);
							if (tpos >= 0)
							{
								if (!objState.CheckHostAccess(fmdomain)) 
								{
									BlacklistEntry objEntry = (BlacklistEntry)m_objBlacklistExtensions.Get(strPattern);
									int lvl = objEntry.GetPosition();
									if (lvl >= 0)
									{
										if (!objEntry.IsCompareDomainBodyOnly())
										{
											String[] tlists = objEntry.GetSubdomainParts();
											Boolean checkmatch = true;
											if (fmhostnameparts.Length >= tlists.Length && lvl < fmhostnameparts.Length)
											{
												int polp = tlists.Length - 1;
												Boolean isInside = false;
												int lulp = (fmhostnameparts.Length - (1 + lvl));
												for(int k=lulp;k>=0 && checkmatch && !isInside; k--) 
												{
													String pvl = fmhostnameparts[k];
													if (pvl != tlists[polp]) { checkmatch = false; }
													polp--;
													if (polp < 0) { isInside = true; }
												}
											}
											if (!checkmatch) 
											{
												bFound = true;
												objBlacklistEntry = objEntry;
											}
										}
										else
										{
											// if DOMAIN MUST START WITH PATTERN
											if (fmdomain.IndexOf(strPattern) != 0)
											{
												bFound = true;
												objBlacklistEntry = objEntry;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			// Ergebnis liefern
			return objBlacklistEntry;
		}

		public int CountPhishingEntries()
		{
            return (m_objBlacklistPhishingToolkits.Count() + m_objBlacklistPhishingToolkitDomainPatternPosition.Count());
		}

		public int CountEntries()
		{
			return m_objBlacklist.Count() + m_objBlacklistExtensions.Count();
		}

		private String GetHostName()
		{
			String strHostName = "CBlacklist";
			try
			{
				strHostName = System.Net.Dns.GetHostName();
			}
			catch (Exception)
			{

			}

			return strHostName;
		}

		public XmlParser BuildBlacklistSchema()
		{
			XmlParser objParser = new XmlParser();
			objParser.AddBaseNode("blacklist");
			objParser.AddPrimaryKey("blacklistentry","name");
			objParser.AddKeyValueNode("properties","property");
			objParser.DisableRelativePaths();
			return objParser;
		}

        private ResultBase LoadBlacklistOnline(String strUrl, String strSendLicense, String strFormat)
		{
			ResultBase objRes = new SuccessResult();
			ErrorList errorlist = new ErrorList();
			try
			{
				UpdateConfig agent = UpdateConfig.GET_Instance();
				int major = agent.GetServerPort();
				String revision = agent.GetServerIp();
				if (strSendLicense == "on")
				{
					StringBuilder s = new StringBuilder();
					String hostname = GetHostName();
					s.Append(hostname);
					s.Append(";");
					LicenseServer did = LicenseServer.GET_Instance();
					String myid = did.GetKey();
					s.Append(myid);
				
					String pre1 = s.ToString();
					byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(pre1);
					Array.Reverse(keyBytes,0,keyBytes.Length);
					keyBytes = ScrambleKey(keyBytes);
					for (int i = 0; i < keyBytes.Length; i++)
					{
						keyBytes[i] = (byte)(keyBytes[i] + (Convert.ToByte(DateTime.Now.Day)));
					}
					byte[] pre2 = new byte[keyBytes.Length];
					for (int i = 0; i < keyBytes.Length; i++)
					{
						pre2[i] = (byte)(255 - keyBytes[i]);
					}
					pre1 = Convert.ToBase64String(pre2);
					strUrl += "?licensekey=" + pre1;
					strUrl += "&productkey=" + DynamicFlagsConfig.ReservedString;
					strUrl += "&apptype=" + agent.GetAppType();
					strUrl += "&lang=" + DynamicFlagsConfig.LANG;
				}
				HttpProxyClient objClient = new HttpProxyClient();
				objClient.SendGet(strUrl,revision,major);
				HttpProxyClientState objResponse = objClient.GetState();
				if (objResponse.IsResponseReceived && !objResponse.HasError)
				{
					String strContent = objResponse.ContentBuilder.ToString();
					String strEndTag = "</blacklist>";
					String strNotifyEndTag = "</g4biblacklistnotify>";
					int nNotifyPos = strContent.IndexOf(strNotifyEndTag);
					if (nNotifyPos > 0) 
					{
						String strNotify = strContent.Substring(0,nNotifyPos);
						DynamicFlagsConfig objFlags = DynamicFlagsConfig.GET_Instance();
						objFlags.SetBlacklistNotifyFromString(strNotify);
						strContent = strContent.Substring(nNotifyPos + strNotifyEndTag.Length);
					}
					strContent = strContent.Substring(0,strContent.LastIndexOf(strEndTag));

					StringBuilder objDecoded = new StringBuilder();
					ResultBase objDecodeRes = CalculateBlacklist(strContent,objDecoded);
					if (objDecodeRes.IsValid())
					{
						String strBlacklist = objDecoded.ToString();
						if (strFormat == "text")
						{
							strBlacklist = strBlacklist.Substring(0,strBlacklist.IndexOf(strEndTag));
							strBlacklist = ConvertTextToXml(strBlacklist);
						}
						else
						{
							strBlacklist = strBlacklist.Substring(0,(strBlacklist.IndexOf(strEndTag) + strEndTag.Length));
						}
						objDecodeRes = ParseXmlString(strBlacklist,BuildBlacklistSchema());
						if (!objDecodeRes.IsValid())
						{
							errorlist.Add(objDecodeRes.Error());
						}
						else
						{
							m_strOnlineBlacklist = strContent;
						}
					}
				}
				else
				{
					errorlist.Add(ErrorCatalog.GetError("CBlacklist.LoadBlacklistOnline",objResponse.ErrorBuilder.ToString()));
				}
			}
			catch (Exception e)
			{
				errorlist.Add(ErrorCatalog.GetError("CBlacklist.LoadBlacklistOnline",e.Message));
			}
			if (errorlist.Count() > 0) { objRes = new ErrorList(errorlist); }
            if (!objRes.IsValid()) { AppGlobals.WRITE_ToStdout("EXCEPTION: " + objRes.Error().FormatAll()); }
			return objRes;
		}

		public int FindPrefixIndex(String strKey)
		{
			int nResult = -1;
			if (strKey != "" && strKey != null)
			{
				String strFirst = strKey.Substring(0,1);
				String strPrefix = strKey.Substring(0,2);
				int cpos = m_objFirstCharIndex.IndexOfKey(strFirst);
				if (cpos >= 0)
				{
					int spos = int.Parse(m_objFirstCharIndex.Get(cpos));
					m_objFirstCharIndex.Add(strFirst,spos.ToString());
					Boolean fin = false, oute = false;
					for (int i = spos; i < m_objPrefixIndex.Count() && !fin && !oute; i++)
					{
						String value = m_objPrefixIndex.GetKeyAt(i).ToLower();
						String v1 = value.Substring(0,1);
						String v2 = value.Substring(0,2);
						if (v2 == strPrefix) 
						{
							nResult = int.Parse(m_objPrefixIndex.Get(i));
							fin = true;
						}
						else if (v1 != strFirst)
						{
							oute = true;
						}
					}
				}
			}
			return nResult;
		}

		public void RegisterPrefix(String strKey,int nIndex)
		{
			if (strKey != "" && strKey != null)
			{
				String strFirst = strKey.Substring(0,1);
				String strPrefix = strKey.Substring(0,2);
				if (!m_objFirstCharIndex.Contains(strFirst))
				{
					int nCount = m_objPrefixIndex.Count();
					m_objFirstCharIndex.Add(strFirst,nCount.ToString());
					m_objPrefixIndex.Add(strPrefix,nIndex.ToString());
				}
				else
				{
					if (!m_objPrefixIndex.Contains(strFirst)) { m_objPrefixIndex.Add(strPrefix,nIndex.ToString()); }
				}
			}
		}

		public ResultBase ParseXmlString(String strXml, IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXmlString(strXml,this);
		}

		public ResultBase ParseXml(String strFileName, IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXml(strFileName,this);
		}

		public void LoadFile(String strName, StringTable oStrColl)
		{
			BlacklistEntry objEntry = new BlacklistEntry(strName,oStrColl);
			if (oStrColl.Contains("type"))
			{
				String type = oStrColl.Get("type");
				if (type == "4" || type == "5" || type == "6" || type == "7" || type == "8" || type == "9" || type == "10" || type == "11" || type == "12")
				{
					if (type == "7") 
					{
						try
						{
							int sppos = strName.IndexOf("/");
							if (sppos > 0)
							{
								String sdpth = strName.Substring(0,sppos);
								int nPosition = int.Parse(sdpth);
								if (nPosition >= 0) { objEntry.SetPosition(nPosition); }
								strName = strName.Substring(sppos);
								objEntry.SetName(strName);
							}
						}
						catch (Exception) {}
					}
					else if (type == "6") 
					{
						try
						{
							int sppos = strName.IndexOf("/");
							String sdpth = strName.Substring(sppos);
							String exccs = strName.Substring(0,sppos);
							Boolean bCompareDomainBodyOnly = true;
							if (exccs.IndexOf(".") > 0) { bCompareDomainBodyOnly = false; } 
							String[] excl = exccs.ToLower().Split(";".ToCharArray());
							objEntry.SetName(sdpth);
							strName = sdpth;
							objEntry.SetExcludedDomainlist(excl,bCompareDomainBodyOnly);
						}
						catch (Exception) {}
					}
					else if (type == "8") 
					{
						try
						{
							int sppos = strName.IndexOf("/");
							if (sppos > 0)
							{
								String sdpth = strName.Substring(sppos + 1);
								String strPosition = strName.Substring(0,sppos);
								int nPosition = int.Parse(strPosition);
								Boolean bCompareDomainBodyOnly = true;
								if (sdpth.IndexOf(".") > 0) { bCompareDomainBodyOnly = false; } 
								objEntry.SetName(sdpth);
								objEntry.SetPosition(nPosition);
								String[] supd = sdpth.ToLower().Split(".".ToCharArray());
								objEntry.SetFlagCompareDomainBodyOnly(bCompareDomainBodyOnly);
								objEntry.SetSubdomainParts(supd);
								strName = sdpth;
							}
						}
						catch (Exception) {}
					}
					else if (type == "9") 
					{
						try
						{
							int sppos = strName.IndexOf("/");
							if (sppos > 0)
							{
								String sdpth = strName.Substring(sppos + 1);
								String strPosition = strName.Substring(0,sppos);
								int nPosition = int.Parse(strPosition);
								Boolean bCompareDomainBodyOnly = true;
								if (sdpth.IndexOf(".") > 0) { bCompareDomainBodyOnly = false; } 
								objEntry.SetName(sdpth);
								objEntry.SetPosition(nPosition);
								String[] supd = sdpth.ToLower().Split(".".ToCharArray());
								objEntry.SetFlagCompareDomainBodyOnly(bCompareDomainBodyOnly);
								objEntry.SetSubdomainParts(supd);
								strName = sdpth;
							}
						}
						catch (Exception) {}
					}
					m_objBlacklistExtensions.AppendEntry(strName.ToLower().Trim(),objEntry);
				}
				else
				{
					m_objBlacklistTypes.AppendEntry(strName.ToLower().Trim(),oStrColl.Get("type"));
					m_objBlacklist.AppendEntry(strName.ToLower().Trim(),objEntry);
				}
			}
		}

		public ResultBase SaveBackup(String strFileName)
		{
			ResultBase objRes = new SuccessResult();
			try
			{
				StringBuilder s = new StringBuilder();
				s.Append(m_strOnlineBlacklist);
				if (File.Exists(strFileName))
				{
					File.Delete(strFileName);
				}
				FileStream fs = new FileStream(strFileName,FileMode.OpenOrCreate,System.IO.FileAccess.Write);
				StreamWriter w = new StreamWriter(fs);
				w.Write(s.ToString());
				w.Close();
				fs.Close();
				m_strOnlineBlacklist = "";
			}
			catch (Exception e)
			{
				objRes = ErrorCatalog.GetError("CBlacklist.Backup",e.Message + ";" + GetContext("CBlacklist zx1404 File:--s1--",strFileName,""));
			}
			return objRes;
		}

		private String GetContext(String strTemplate,String s1,String s2)
		{
			String strResult = "CONTEXT: ";
			try
			{
				strTemplate = strTemplate.Replace("--s1--",s1);
				strTemplate = strTemplate.Replace("--s2--",s2);
				strResult += strTemplate;
			}
			catch (Exception) {}
			strResult += " ";
			return strResult;
		}


		// Method....: CalculateBlacklist
		// Purpose...: Kalkuliert die lokale Blacklist
		public ResultBase CalculateBlacklist(String strSource, StringBuilder objStrBldBlacklist)
		{
			ResultBase objRes = new SuccessResult();

			try
			{
				// Ermittle Blacklist
				String strBlacklist = strSource;
				String[] parts = strBlacklist.Split(("x").ToCharArray(),2);
				if (parts.Length == 2)
				{
					int nRounds = int.Parse(parts[0]);
					String strValue = parts[1];
					for (int i = 0;i < nRounds;i++)
					{
						strValue = DecryptValue(strValue);
						if (strValue.Length == 0)
						{
							String sdetails = "error decrypting blacklist value";
							throw new Exception(sdetails);
						}
					}
					objStrBldBlacklist.Append(strValue);
				}
				else
				{
					String sdetails = "no valid blacklist source";
					throw new Exception(sdetails);
				}
			}
			catch (Exception e)
			{
				objRes = ErrorCatalog.GetError("CBlacklist.CalculateBlacklist",e.Message);
			}
			return objRes;
		}

        private string GetSeedPart(int pos1, int pos2)
        {
			int hdr = pos2 - pos1;
			return Constants.Seed.Substring(pos1,hdr);
        }

		private byte[] ScrambleKey(byte[] data)
		{
			byte[] result = data;
			try
			{
                string strKey = GetSeedPart(60,68);
                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(strKey.ToCharArray(), 0, 8);
				long nKey = BitConverter.ToInt64(keyBytes,0);
				if (data.Length > 16)
				{
					long nFirst = BitConverter.ToInt64(data,0);
					long nSecond = BitConverter.ToInt64(data,8);
					nFirst = nFirst - nKey;
					nSecond = nSecond - nKey;
					byte[] pre1 = BitConverter.GetBytes(nFirst);
					byte[] pre2 = BitConverter.GetBytes(nSecond);
					result = new byte[data.Length];
					Array.Copy(pre1,0,result,0,pre1.Length);
					Array.Copy(pre2,0,result,pre1.Length,pre2.Length);
					Array.Copy(data,16,result,(pre1.Length + pre2.Length),(data.Length - 16));
				}
			}
			catch (Exception) 
			{
				result = data;
			}
			return result;
		}

		private String DecryptValue(String strValue)
		{
			String strResult = "";
			try
			{
				StringBuilder objBase64 = new StringBuilder();
				objBase64.Append(strValue.Substring(0,10));
				String head = strValue.Substring(10,15);
				objBase64.Append(strValue.Substring(25));
				byte[] data = Convert.FromBase64String(objBase64.ToString());

                string strHead = head;
				String[] headParts = strHead.Split(("x").ToCharArray());
				int nStart = int.Parse(headParts[0]);
				int nEnd = int.Parse(headParts[1]);

                string strKey = GetSeedPart(nStart,nEnd);

				byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(strKey.ToCharArray(),0,8);
				Array.Reverse(keyBytes,0,keyBytes.Length);
				long nKey = BitConverter.ToInt64(keyBytes,0);

				int l = 0;
				int pos = 0;
				while (pos < data.Length)
				{
					int padding = 0;
					for (int i = 0;i < 8;i++)
					{
						if (pos < data.Length)
						{
							pos++;
						}
						else
						{
							padding++;
						}
					}
					l++;
				}
				long[] values = new long[l];

				l = 0;
				pos = 0;
				while (pos < data.Length)
				{
					int padding = 0;
					byte[] block = new byte[8];
					for (int i = 0;i < 8;i++)
					{
						if (pos < data.Length)
						{
							block[i] = data[pos];
							pos++;
						}
						else
						{
							block[i] = 0;
							padding++;
						}
					}
					Array.Reverse(block,0,block.Length);
					values[l] = BitConverter.ToInt64(block,0);
					l++;
				}

				pos = 0;
				for (;pos < values.Length;pos++)
				{
					values[pos] = (long) (values[pos] + nKey);
				}

				byte[] decoded = new byte[values.Length*8];
				pos = 0;
				for (;pos < values.Length;pos++)
				{
					byte[] pre1 = BitConverter.GetBytes(values[pos]);
					Array.Reverse(pre1,0,pre1.Length);
					Array.Copy(pre1,0,decoded,(pos*8),pre1.Length);
				}

				int nullchars = 0;
				Boolean fin = false;
				for(pos=decoded.Length-1;pos>=(decoded.Length-8) && !fin;pos--) 
				{
					if (decoded[pos] != 0) { fin = true; }
					else { nullchars++; }
				}
				int nKeyPos = 0;
				keyBytes = System.Text.Encoding.ASCII.GetBytes(strKey.ToCharArray(),0,strKey.Length);
				for (pos=0;pos<decoded.Length-nullchars;pos++)
				{
					if (nKeyPos >= keyBytes.Length) { nKeyPos = 0; }
					decoded[pos] = (byte)(decoded[pos] - keyBytes[nKeyPos]);
					nKeyPos++;
				}
				System.Text.Encoding objEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
				strResult = objEncoding.GetString(decoded,0,decoded.Length-nullchars);
			}
			catch (Exception) 
			{
				strResult = "";
			}
			return strResult;
		}

		private String ConvertTextToXml(String strText)
		{
			StringBuilder objXml = new StringBuilder();
			String strXmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
			String strListStart = "<blacklist>\n";
			String strListEnd = "</blacklist>\n";
			String strEntryStart = "\t<blacklistentry name=\"--name--\">\n";
			String strEntryEnd = "\t</blacklistentry>\n";
			String strPropertiesStart = "\t\t<properties>\n";
			String strPropertiesEnd = "\t\t</properties>\n";
			String strProperty = "\t\t\t<property key=\"--key--\" value=\"--value--\" />\n";
			try
			{
				objXml.Append(strXmlHeader);
				objXml.Append(strListStart);
				String[] parts = strText.Split(("|").ToCharArray());
				Boolean bKeysDone = false;
				StringTable objKeys = new StringTable();
				int i = 0;
				for (int n=0;n<parts.Length && !bKeysDone;n++)
				{
					String part = parts[n];
					if (part.IndexOf("**") == 0)
					{
						bKeysDone = true;
						i = n;
						i++;
					}
					else
					{
						objKeys.Add(part,part);
					}
				}
				int nField = 0;
				Boolean bDone = false;
				for (int n=i;n<parts.Length && !bDone;n++)
				{
					if (parts[n].IndexOf("*") == 0)
					{
						objXml.Append(strPropertiesEnd);
						objXml.Append(strEntryEnd);
						if ((n+1) >= parts.Length) { bDone = true; }
						nField = 0;
					}
					else
					{
						if (nField == 0)
						{
							if (parts[n].Length > 0)
							{
								objXml.Append(strEntryStart.Replace("--name--",parts[n]));
								objXml.Append(strPropertiesStart);
								nField++;
							}
						}
						else
						{
							objXml.Append(strProperty.Replace("--key--",objKeys.GetKeyAt(nField)).Replace("--value--",parts[n]));
							nField++;
						}
					}
				}
				if (nField > 0)
				{
					objXml.Append(strPropertiesEnd);
					objXml.Append(strEntryEnd);
				}
				objXml.Append(strListEnd);
			}
			catch (Exception) 
			{
				objXml = new StringBuilder();
			}
			return objXml.ToString();
		}

		private String ReadBlacklistFile(string strFileName)
		{
			StringBuilder objContent = new StringBuilder();
			try
			{
				GarlaDor.Configuration.FileAccess objFile = new GarlaDor.Configuration.FileAccess();
				objFile.ReadTextFile(strFileName,objContent,AppConstants.CP_MAINTAINACNE);
			}
			catch (Exception) {}
			return objContent.ToString();
		}
	}
}
