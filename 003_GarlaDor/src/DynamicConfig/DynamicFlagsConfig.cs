/*
 * Keeps the client's run-time switches in static fields and in step with an XML flag file, and
 * records the update server target in a second class. LoadDynamicFlags has an XmlParser from
 * CreateXmlMapping parse the file; the parser returns the key/value table through LoadFile, and
 * each known key is then parsed into its static field or passed to NameServerList or
 * LicenseServer. The Update and Set methods change a field and write the same key into the table,
 * which SaveFlags writes back to the path remembered at load. LoadNotifySite uses UpdateConfig's
 * ip and port to fetch the blacklist notice that CloneBlacklistNotify later takes once.
 */
using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Http;
using GarlaDor.Configuration;

namespace GarlaDor.DynamicConfig
{
	/// <summary>
	/// Summary description for CDynamicFlags.
	/// </summary>
	public class DynamicFlagsConfig : IXmlDataSetLoader
	{
		/// <summary>
		/// USED
		/// </summary>
		public static bool IS_PHARMING_DEFCON_1 = true;
		/// <summary>
		/// USED
		/// </summary>
		public static bool CHECK_4_AUTH_DNS_RESPONSE_IP = false;
		/// <summary>
		/// USED
		/// </summary>
		public static int PHARMING_DEFCON = 1;
		/// <summary>
		/// USED
		/// </summary>
		public static int POLLING_TIMEOUT = 400;
		/// <summary>
		/// USED - check immer in for exclusion io
		/// </summary>
		public static bool ALLOW_POLLING = true;
		/// <summary>
		/// USED
		/// </summary>
		public static bool CHECK_HTTP_HEADER = false;
		/// <summary>
		/// USED
		/// </summary>
		public static string LANG = "en";
		/// <summary>
		/// USED
		/// </summary>
		public static string MASTER_CTRL_NOTIFY = "";
		/// <summary>
		/// Kept in step with PHARMING_DEFCON by UpdateDefconLevel and LoadDynamicFlags: true while
		/// the level is 1 and false for levels 2 to 4.
		/// </summary>
		public static bool IS_MASTER_CTRL = false;
		/// <summary>
		/// USED
		/// </summary>
		public static int HOSTS_CTRL_INTERVALL = 15000;	//ms
		public static bool DEACTIVATE_NEW_REQU_FLAG = false;
		public static int WHOIS_INIT_ID = 40;
		public static int WHOIS_INIT_ID_LENGTH = 32;

		public static string ReservedString = "";

		/// <summary>
		/// Session timeout in the units the caller uses, default 120; overwritten by the
		/// "mtsessiontimeout" key or UpdateMtSessionTimeout. CHECK_4_SESSION_TIMEOUT_UPDATE applies
		/// it only while it is above zero.
		/// </summary>
		public static int MT_SESSION_TIMEOUT = 120;

		/// <summary>
		/// USED
		/// </summary>
		public static string DYNAMIC_NOTIFY_SITE = "";
		/// <summary>
		/// USED
		/// </summary>
		public static bool HAS_BLACKLIST_NOTIFY = false;
		/// <summary>
		/// USED
		/// </summary>
		public static byte[] BLACKLIST_NOTIFY = new byte[0];
		/// <summary>
		/// USED IN CONTROLTHREAD
		/// </summary>
		public static DynamicFlagsConfig DYN_FLAGS = null;
		/// <summary>
		/// Key/value table handed in by LoadFile while the flag file is parsed. Every instance
		/// method that writes a key needs it set first, otherwise SetValue throws and the method
		/// returns an error or swallows it.
		/// </summary>
		private GarlaDor.Common.StringTable flagValues = null;
		private string flagName = "IXml2LwDatastore.DynamicFlagsConfig";
		private string filePath = "";

        /// <summary>
        /// Logo
        /// </summary>
        public static string LogoCtrlUrl = "http://logo.vendor.example/logo.xml";
        /// <summary>
        /// 75000 * 4 * 60 = 18,000,000 ms, which is 5 hours; the "logoctrlintervall" key replaces
        /// it without any range check.
        /// </summary>
        public static int LogoCtrlInterval = 75000 * 4 * 60; //all 5 hours
        public static int LogoCtrlIntervalError = 1000 * 60 * 4; //all 4 min
        public static int HttpTimeoutInit = 25 * 1000; //25 sec
        public static int HttpTimeoutIntervall =  60000;

		/// <summary>
		/// Templates for SaveFlagsToFile; the &lt;%name%&gt;, &lt;%key%&gt; and &lt;%value%&gt;
		/// markers are replaced by string Replace, so the output is one dynamicflag element holding
		/// one property line per table entry.
		/// </summary>
		private string xmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
		private string rootOpen = "<dynamicflags>\n";
		private string rootClose = "</dynamicflags>";
		private string flagOpen = "\t<dynamicflag name=\"<%name%>\">\n";
		private string propertiesOpen = "\t\t<properties>\n";
		private string propertyLine = "\t\t\t<property key=\"<%key%>\" value=\"<%value%>\" />\n";
		private string propertiesClose = "\t\t</properties>\n";
		private string flagClose = "\t</dynamicflag>\n\n";
		/// <summary>
		/// Constructor
		/// </summary>
		public DynamicFlagsConfig()
		{
		}
        /// <summary>
        /// CHECK_4_SESSION_TIMEOUT_UPDATE
        /// </summary>
        public static int CHECK_4_SESSION_TIMEOUT_UPDATE(int nsessiontimeoutvalue)
        {
            // Returns MT_SESSION_TIMEOUT in place of the caller's value only when it is positive
            // and differs. Example: MT_SESSION_TIMEOUT 120 and input 60 gives 120;
            // MT_SESSION_TIMEOUT 0 gives the input 60 back unchanged.
            try
            {
                if (MT_SESSION_TIMEOUT > 0 && MT_SESSION_TIMEOUT != nsessiontimeoutvalue)
                {
                    nsessiontimeoutvalue = MT_SESSION_TIMEOUT;
                }
            }
            catch (Exception)
            {
            }
            return nsessiontimeoutvalue;
        }
        /// <summary>
        /// GET_Instance
        /// </summary>
		public static DynamicFlagsConfig GET_Instance()
		{
			// Lazily creates the shared instance on first call; LoadNotifySite also writes through
			// it, so the instance that loaded the flag file should be the one stored here.
			if(DynamicFlagsConfig.DYN_FLAGS == null)
				DynamicFlagsConfig.DYN_FLAGS = new DynamicFlagsConfig();
			return DynamicFlagsConfig.DYN_FLAGS;
		}
		
		/// <summary>
		/// Tells the parser the file layout: root "dynamicflags", entries "dynamicflag" keyed by
		/// their name attribute, and key/value pairs read from property elements under properties.
		/// </summary>
		public XmlParser CreateXmlMapping()
		{
			XmlParser xResult = new XmlParser();
			xResult.AddBaseNode("dynamicflags");
			xResult.AddPrimaryKey("dynamicflag", "name");
			xResult.AddKeyValueNode("properties", "property");
			return xResult;
		}


		/// <summary>
		/// BlackListNotify
		/// </summary>
		public void ResetBlacklistNotify()
		{
			try
			{
				DynamicFlagsConfig.HAS_BLACKLIST_NOTIFY = false;
				DynamicFlagsConfig.BLACKLIST_NOTIFY = new byte[0];
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// USED
		/// </summary>
		public static void SET_Lang(string strLang)
		{
			LANG = strLang;
		}

		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdateNotifySite(string site)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				// The compare ignores case and surrounding blanks, so an unchanged site neither
				// reloads nor changes the slash. A null site or one shorter than 8 characters
				// throws here or in IndexOf and is swallowed, leaving success and no change.
				if(DynamicFlagsConfig.DYNAMIC_NOTIFY_SITE.ToLower().Trim() != site.ToLower().Trim())
				{
					//load it
					int nIndexOfSlash = site.IndexOf("/", 8);
					if(nIndexOfSlash<0)
					{
						site += "/";
					}
					DynamicFlagsConfig.DYNAMIC_NOTIFY_SITE = site;
					// Only the static field and the download change; the table keeps the old site
					// until SaveNotifySiteFlag copies it in.
					objResult = this.LoadNotifySite(DynamicFlagsConfig.DYNAMIC_NOTIFY_SITE);
				}
			}
			catch(Exception)
			{
			}
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase LoadNotifySite(string siteUrl)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			GarlaDor.Common.ErrorList erg = new GarlaDor.Common.ErrorList();
			try
			{
				//download
				UpdateConfig.GET_Instance();
				// The request goes to siteUrl through the server at UpdateConfig's ip and port, so
				// UpdateConfig must be loaded or targeted first; otherwise the ip is empty and the
				// port 0.
				int port =UpdateConfig.GET_Instance().GetServerPort();

				UpdateConfig.GET_Instance();
				string ip = UpdateConfig.GET_Instance().GetServerIp();
				HttpProxyClient client = new HttpProxyClient();

				client.SendGet(siteUrl, ip, port);

				HttpProxyClientState state = client.GetState();
				// Only a received, error-free response replaces the notice; a failed request
				// leaves BLACKLIST_NOTIFY and HAS_BLACKLIST_NOTIFY untouched and still returns
				// success unless an exception was thrown.
				if(state.IsResponseReceived == true && state.HasError == false)
				{
					//daten übernehmen
					DynamicFlagsConfig obj_dynflags = GET_Instance();
					// The response buffer may have trailing zero bytes; an all-zero or empty
					// buffer yields null, so no notice is set.
					byte[] notify = obj_dynflags.CopyBlacklistNotify(state.m_objBuffer);
					if(notify != null)
						obj_dynflags.SetBlacklistNotify(notify);
				}
			}
			catch(Exception ex)
			{
				erg.Add(GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.LOAD_DynamicNotifySite", ex.Message));
			}
			if(erg.Count() > 0)
				objResult = new GarlaDor.Common.ErrorList(erg);
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public void SyncActiveNsOnFlag(string flag)
		{
			try
			{

				// Only the exact string "1" triggers the resync; "0", " 1" or null do nothing.
				if(flag == "1")
				{
					GarlaDor.Network.NameServerList.SYNC_FAILED_ACTIVENS();
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// USED
		/// </summary>
		public byte[] CopyBlacklistNotify(byte[] buffer)
		{
			byte[] objResult = null;
			try
			{
				//cut buffer frame
				int nLength = buffer.Length - 1;
				bool bLastIndexFound = false;
				// Scans backward for the last non-zero byte and cuts the buffer there. Example:
				// {65, 66, 0, 0} stops at index 1 and returns the two bytes {65, 66}.
				for(int i=nLength; i>=0 && bLastIndexFound == false ; i--)
				{
					if(buffer[i] != 0)
					{
						nLength = i;
						bLastIndexFound = true;
					}
				}

				// No non-zero byte means null; a null buffer throws on Length and also ends as
				// null.
				if(bLastIndexFound == true)
				{
					objResult = new byte[nLength+1];
					System.Array.Copy(buffer, 0, objResult, 0, nLength+1);
				}
			}
			catch(Exception)
			{
				objResult = null;
			}
			return objResult;
		}

		/// <summary>
		/// USED
		/// </summary>
		public byte[] CloneBlacklistNotify()
		{
			byte[] objResult = null;
			try
			{
				// Hands out a copy of the pending notice and then clears it, so each notice is
				// returned once; a later call returns an empty array. If BLACKLIST_NOTIFY is null,
				// Length throws, the result is null and the reset is skipped.
				objResult = new byte[DynamicFlagsConfig.BLACKLIST_NOTIFY.Length];
				System.Array.Copy(DynamicFlagsConfig.BLACKLIST_NOTIFY, 0, objResult, 0, objResult.Length);
				//BlackListNotify reset
				this.ResetBlacklistNotify();
			}
			catch(Exception)
			{
				objResult = null;
			}
			return objResult;
		}

		/// <summary>
		/// USED
		/// </summary>
		public void SetBlacklistNotifyFromString(string text)
		{
			try
			{
				// Text is encoded with the code page AppConstants.CP_MAINTAINACNE; null text
				// stores null and still sets HAS_BLACKLIST_NOTIFY.
				DynamicFlagsConfig.BLACKLIST_NOTIFY = this.ConvertHttpStringToBinary(text);
				DynamicFlagsConfig.HAS_BLACKLIST_NOTIFY = true;
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase SetHttpTimeouts(string initTimeout, string intervalTimeout)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				// Each value must exceed 1000 ms to apply and be saved; smaller values are ignored
				// silently. A bad first value throws before the second is read, so neither
				// changes. Example: ("500", "30000") keeps HttpTimeoutInit and sets
				// HttpTimeoutIntervall to 30000.
				int nTimeoutHttpVal = int.Parse(initTimeout.Trim());
				if(nTimeoutHttpVal>1000)
				{
					HttpTimeoutInit = nTimeoutHttpVal;
					this.flagValues.SetValue("http_timeout_init", initTimeout.Trim());
				}
				
				nTimeoutHttpVal = int.Parse(intervalTimeout.Trim());
				if(nTimeoutHttpVal > 1000)
				{
					HttpTimeoutIntervall = nTimeoutHttpVal;
					this.flagValues.SetValue("http_timeout_intervall", intervalTimeout.Trim());
				}
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.SetHttpTimeouts", ex.Message);
			}
			return objResult;

		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase SetDynamicFlag(string value, string key)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				// Note the argument order, value first then key. Only the table changes; the
				// matching static field picks it up on the next LoadDynamicFlags.
				this.flagValues.SetValue(key, value);
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.SetDynamicFlag", ex.Message);
			}
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public void SetBlacklistNotify(byte[] data)
		{
			try
			{
				// The array is stored by reference; CopyBlacklistNotify gives LoadNotifySite a
				// fresh array for it.
				DynamicFlagsConfig.BLACKLIST_NOTIFY = data;
				DynamicFlagsConfig.HAS_BLACKLIST_NOTIFY = true;
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// USED 
		/// </summary>
		public void SaveNotifySiteFlag()
		{
			try
			{
				this.flagValues.SetValue("dynamic_notify_site", DynamicFlagsConfig.DYNAMIC_NOTIFY_SITE);
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// USED
		/// </summary>
		public void SaveCheck4AuthDnsFlag(string flag)
		{
			try
			{
				this.flagValues.SetValue("check_4_auth_dns_response_ip", flag);
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdateDefconLevel(int defcon, bool bdefconmaster)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				//update settings
                bool bok = false;
                // A master request may set any level from 1 to 4; other requests apply only while
                // the level is still 1, so once raised only a master can move it. Example: level
                // 3, non-master asks for 1, nothing changes; master asks for 1, level 1 and the
                // flag true.
                if (bdefconmaster == true)
                {
                    bok = true;
                }
                else if (DynamicFlagsConfig.IS_PHARMING_DEFCON_1 == true)
                {
                    bok = true;
                }

                // Levels outside 1 to 4 or refused requests are dropped silently and still return
                // success.
                if(bok == true && defcon >= 1 && defcon <= 4 )
				{
					DynamicFlagsConfig.PHARMING_DEFCON = defcon;
					//Dynamic Update FLAGS
                    if (defcon > 1)
                    {
                        DynamicFlagsConfig.IS_PHARMING_DEFCON_1 = false;
                    }
                    else
                    {
                        DynamicFlagsConfig.IS_PHARMING_DEFCON_1 = true;
                    }

					this.flagValues.SetValue("defcon", defcon.ToString());
				}
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.UpdateDynamicFlags", ex.Message);
			}
			return objResult;
		}

		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdateRootServer(string rootServers)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				// The raw string is stored before it is validated, so a rejected list still sits
				// in the table and is written by the next save, while the active root list stays
				// as it was.
				this.flagValues.SetValue("rootserver", rootServers);
				objResult = this.SetRootServerIps(rootServers);
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.UpdateDynamicFlags", ex.Message);
			}
			return objResult;
		}

		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdateRandomRootServer(string randomFlag, string upperBorder)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				// The border is parsed first; a non-numeric border throws before anything is
				// applied or saved.
				int nUpperBorder = int.Parse(upperBorder);

				// Only "1" and "0" change NameServerList, but any other flag text is still written
				// into the table.
				if(randomFlag=="1")
				{
					GarlaDor.Network.NameServerList.SET_DNS_RANDOM(true, nUpperBorder);
				}
				else if(randomFlag=="0")
				{
					GarlaDor.Network.NameServerList.SET_DNS_RANDOM(false, nUpperBorder);
				}
				this.flagValues.SetValue("random_rootserver", randomFlag);
				this.flagValues.SetValue("random_rootserver_uborder", upperBorder);
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.UpdateDynamicFlagsRandomRootServer", ex.Message);
			}
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public void EnableCheck4AuthDnsResponseIp()
		{
			DynamicFlagsConfig.CHECK_4_AUTH_DNS_RESPONSE_IP = true;
		}
		/// <summary>
		/// USED
		/// </summary>
		public void DisableCheck4AuthDnsResponseIp()
		{
			DynamicFlagsConfig.CHECK_4_AUTH_DNS_RESPONSE_IP = false;
		}
		/// <summary>
		/// LoadDynamicFlags
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase LoadDynamicFlags(string fileName)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			GarlaDor.Common.ErrorList erg = new GarlaDor.Common.ErrorList();
			try
			{

				//save filename local
				filePath = fileName;
				// ParseXml hands the mapping this loader, and the flagValues reads below need the
				// table that arrives through LoadFile during that parse.
				GarlaDor.Common.ResultBase result = this.ParseXml(fileName, this.CreateXmlMapping());
				if(result.IsValid())
				{
					string strValue = null;
					strValue = flagValues.Get("deactivate_new_requ_flag");
					int nValue;
					// The value must be exactly 1 to set DEACTIVATE_NEW_REQU_FLAG; any other
					// number clears it, and a non-number leaves it unchanged.
					if (strValue != "" && strValue != null)
					{
						try
						{
							//hier auch setzen
							strValue = strValue.Trim();
							nValue = int.Parse(strValue);
							if(nValue==1)
								GarlaDor.DynamicConfig.DynamicFlagsConfig.DEACTIVATE_NEW_REQU_FLAG = true;
							else
								GarlaDor.DynamicConfig.DynamicFlagsConfig.DEACTIVATE_NEW_REQU_FLAG = false;
						}
						catch(Exception)
						{
						}
					}

					//hier setzen
					strValue = flagValues.Get("hosts_ctrl_intervall");
					int nIntervall;
					if (strValue != "" && strValue != null)
					{
						try
						{
							//hier auch setzen
							strValue = strValue.Trim();
							nIntervall = int.Parse(strValue);
							GarlaDor.DynamicConfig.DynamicFlagsConfig.HOSTS_CTRL_INTERVALL = nIntervall;
						}
						catch(Exception)
						{
						}
					}
					strValue = flagValues.Get("http_timeout_init");
					if (strValue != null && strValue != "")
					{
						int nValueLoc;
						try
						{
							nValueLoc = int.Parse(strValue);
							// Same rule as SetHttpTimeouts: only values above 1000 ms replace the
							// defaults.
							if(nValueLoc > 1000)
							{
								HttpTimeoutInit = nValueLoc;
							}
						}
						catch(Exception)
						{
						}
					}
					strValue = flagValues.Get("http_timeout_intervall");
					if (strValue != null && strValue != "")
					{
						int nValueLoc;
						try
						{
							nValueLoc = int.Parse(strValue);
							if(nValueLoc > 1000)
							{
								HttpTimeoutIntervall = nValueLoc;
							}
						}
						catch(Exception)
						{
						}
					}

                    //logo - LOGOCTRLINTERVALLERROR
                    if (this.flagValues.Contains("logoctrlintervallerror") == true)
                    {
                        strValue = flagValues.Get("logoctrlintervallerror");
                        if (strValue != "" && strValue != null)
                        {
                            try
                            {
                                int nLogoCtrlIntervallError = int.Parse(strValue.Trim());
                                LogoCtrlIntervalError = nLogoCtrlIntervallError;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    //logo - LOGOCTRLINTERVALL
                    if (this.flagValues.Contains("logoctrlintervall") == true)
                    {
                        strValue = flagValues.Get("logoctrlintervall");
                        if (strValue != "" && strValue != null)
                        {
                            try
                            {
                                int nLogoCtrlIntervall = int.Parse(strValue.Trim());
                                LogoCtrlInterval = nLogoCtrlIntervall;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    //logo - LOGOCTRLURL
                    if (this.flagValues.Contains("logoctrlurl") == true)
                    {
                        strValue = flagValues.Get("logoctrlurl");
                        if (strValue != "" && strValue != null)
                        {
                            try
                            {
                                DynamicFlagsConfig.LogoCtrlUrl = strValue;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

					//hier setzen
					strValue = flagValues.Get("defcon");
					int nDefCon;
					if (strValue != null && strValue != "")
					{
						try
						{
							nDefCon = int.Parse(strValue);
                            if (nDefCon >= 1 && nDefCon <= 4)
                            {
                                //hier auch setzen
                                if (nDefCon > 1)
                                {
                                    DynamicFlagsConfig.IS_PHARMING_DEFCON_1 = false;
                                    //ROOTSERVER-CALLS - 2-WAY-CALLS
                                    //ROOTSERVER DYN WHOIS
                                    DynamicFlagsConfig.PHARMING_DEFCON = nDefCon;
                                }
                            }
						}
						catch(Exception)
						{
						}
					}
					strValue = flagValues.Get("rootserver");
					// A null or empty list returns success without touching NameServerList, so
					// defaults are installed only when the stored list fails to parse.
					result = this.SetRootServerIps(strValue);
					if (result.IsValid() == false)
					{
						SetDefaultRootServers();
					}
					strValue = flagValues.Get("dynamic_notify_site");
					if (strValue != null && strValue != "")
					{
						DynamicFlagsConfig.DYNAMIC_NOTIFY_SITE = strValue;
					}

					strValue = flagValues.Get("check_4_auth_dns_response_ip");
					// This key can only switch the check on; "0" or a missing key leaves the
					// current value.
					if (strValue != null && strValue != "" && strValue == "1")
					{
						DynamicFlagsConfig.CHECK_4_AUTH_DNS_RESPONSE_IP = true;
					}
					strValue = flagValues.Get("random_rootserver");
					if (strValue != null && strValue != "" && strValue == "1")
					{
						strValue = flagValues.Get("random_rootserver_uborder");
						if (strValue != null && strValue != "")
						{
							// This parse is outside an inner try, so a non-numeric border throws
							// to the outer catch and the keys after it are not applied.
							int nUpperBorder = int.Parse(strValue);
							GarlaDor.Network.NameServerList.SET_DNS_RANDOM(true, nUpperBorder);
						}
					}
					strValue = flagValues.Get("mtsessiontimeout");
					if (strValue != null && strValue != "")
					{
						try
						{
							int nSessionTimeout = int.Parse(strValue.Trim());
							DynamicFlagsConfig.MT_SESSION_TIMEOUT = nSessionTimeout;
						}
						catch(Exception)
						{
						}
					}
					strValue = flagValues.Get("checkhttpheader");
					if (strValue != null && strValue != "")
					{
						if (strValue.Trim() == "1")
							DynamicFlagsConfig.CHECK_HTTP_HEADER = true;
						else if (strValue.Trim() == "0")
							DynamicFlagsConfig.CHECK_HTTP_HEADER = false;
					}
					strValue = flagValues.Get("pollingtimeout");
					if (strValue != null && strValue != "")
					{
						bool bIELive = false;
						// Also outside an inner try. ALLOW_POLLING is set only when
						// "pollingtimeout" is present, and it is true only when "pollingallowed"
						// trims to "1".
						int nTimeoutValue = int.Parse(strValue.Trim());
						strValue = flagValues.Get("pollingallowed");
						if (strValue != null && strValue != "" && strValue.Trim() == "1")
						{
							bIELive = true;
						}
						DynamicFlagsConfig.POLLING_TIMEOUT = nTimeoutValue;
						DynamicFlagsConfig.ALLOW_POLLING = bIELive;
					}
					LicenseServer objLicenseKeyClient = LicenseServer.GET_Instance();
					strValue = flagValues.Get("licensekey");
					if (strValue != null && strValue != "")
					{
						objLicenseKeyClient.SetKey(strValue.Trim());
					}
					
					strValue = flagValues.Get("licensekeylength");
					if (strValue != null && strValue != "")
					{
						// A non-numeric length throws to the outer catch, which turns the whole
						// load into an error although earlier keys were already applied.
						objLicenseKeyClient.SetKeyLength(int.Parse(strValue.Trim()));
					}
				}
				if(result.IsValid() == false)
				{
					erg.Add(result.Error());
				}
			}
			catch(Exception ex)
			{
				erg.Add(GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.LoadDynamicFlags", ex.Message));
			}
			if(erg.Count() > 0)
				objResult = new GarlaDor.Common.ErrorList(erg);
			return objResult;
		}


		/// <summary>
		/// not used
		/// </summary>
		public GarlaDor.Common.ResultBase ParseXmlString(string xml, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds)
		{
			return null;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase ParseXml(string fileName, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXml(fileName, this);
		}
		/// <summary>
		/// USED
		/// </summary>
		public void LoadFile(string name, GarlaDor.Common.StringTable oStrColl)
		{
			this.flagValues = oStrColl;
			this.flagName = name;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase SaveFlags()
		{
			// Writes to the path remembered by LoadDynamicFlags; before any load it is empty, the
			// FileStream constructor throws and an error result comes back.
			return this.SaveFlagsToFile(this.filePath);
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase SaveFlagsToFile(string fileName)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				System.Text.StringBuilder strBuf = new System.Text.StringBuilder();
				strBuf.Append(this.xmlHeader);
				strBuf.Append(this.rootOpen);
				strBuf.Append(this.flagOpen.Replace("<%name%>", this.flagName));
				strBuf.Append(this.propertiesOpen);
				for(int i=0; i<this.flagValues.Count(); i++)
				{
					string strKey = this.flagValues.GetKeyAt(i);
                    // Each value goes through RelativePathResolver before escaping.
                    // SecurityElement.Escape handles &, <, >, quotes and apostrophes in values,
                    // but keys are inserted as they are.
                    string strValue = this.flagValues.Get(i);
                    //convert relactive path to absolute path
                    strValue = GarlaDor.Configuration.RelativePathResolver.RESET_Relative2AbsolutePath(strValue);

					strBuf.Append(this.propertyLine.Replace("<%key%>", strKey).Replace("<%value%>", System.Security.SecurityElement.Escape(strValue)));
				}
				strBuf.Append(this.propertiesClose);
				strBuf.Append(this.flagClose);
				strBuf.Append(this.rootClose);

				//write to file
				if(System.IO.File.Exists(fileName))
				{
					// The old file is deleted first and then rewritten, so a failure during the
					// write can leave no flag file at all.
					System.IO.File.Delete(fileName);
				}
				using System.IO.FileStream fstr = new System.IO.FileStream(fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fstr);
				sw.Write(strBuf.ToString());
				sw.Close();
				fstr.Close();
			}
			catch(Exception ex)
			{
				// The message gets a context from FormatContext, e.g. file "flags.xml" gives
				// "CONTEXT: DynamicFlagsConfig SaveFlagsToFile File:flags.xml ".
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.Backup", ex.Message
					+ ";"
					+ FormatContext("DynamicFlagsConfig SaveFlagsToFile File:--s1--", fileName, "") );
			}
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public void ResetRootServers()
		{
			SetDefaultRootServers();
		}
		/// <summary>
		/// USED
		/// </summary>
		public void SetDefaultRootServers()
		{
			//Get object for update
			try
			{
				GarlaDor.Network.NameServerList.GET_Instance();
				GarlaDor.Network.NameServerList objRndDat = new GarlaDor.Network.NameServerList();
				// Builds a fixed list of 13 addresses, marks only the third with true, and
				// installs it as the shared NameServerList.
				objRndDat.Resize(13);	//VS_ROOTSERVERS_USED
				objRndDat.Add("193.0.14.129", false);
				objRndDat.Add("192.36.148.17", false);
				objRndDat.Add("192.5.5.241", true);
				objRndDat.Add("192.112.36.4", false);
				objRndDat.Add("198.41.0.4", false);
				objRndDat.Add("192.228.79.201", false);
				objRndDat.Add("192.33.4.12", false);
				objRndDat.Add("128.8.10.90", false);
				objRndDat.Add("192.203.230.10", false);
				objRndDat.Add("128.63.2.53", false);
				objRndDat.Add("192.58.128.30", false);
				objRndDat.Add("198.32.64.12", false);
				objRndDat.Add("202.12.27.33", false);
				GarlaDor.Network.NameServerList.SET_Instance(objRndDat);
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase GenerateLicenseKey(string command, int keyLength)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				LicenseServer oLicenseKeyClient = LicenseServer.GET_Instance();
				string strLicenseKey = "";
				// A length of zero or less keeps the length LicenseServer already has.
				if(keyLength > 0)
				{
					oLicenseKeyClient.SetKeyLength(keyLength);
				}
				// Commands are matched ignoring case; any other command leaves strLicenseKey at
				// its initial value, and that value is still stored.
				if(command.ToLower() == "generatenewlicensekey")
				{
					strLicenseKey = oLicenseKeyClient.GenerateKey();
				}
				else if(command.ToLower() == "generatedefaultlicensekey")
				{
					strLicenseKey = oLicenseKeyClient.GenerateDefaultKey();
				}
				this.flagValues.SetValue("licensekey", strLicenseKey);
				this.flagValues.SetValue("licensekeylength", oLicenseKeyClient.GetKeyLength().ToString());
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.GenerateLicenseKey", ex.Message);
			}
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdateLicenseKey(string licenseKey, int keyLength)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				LicenseServer oLicenseKeyClient = LicenseServer.GET_Instance();
				// Only the table changes here; LicenseServer receives the key when
				// LoadDynamicFlags next reads "licensekey". The stored length is whatever
				// LicenseServer currently reports.
				this.flagValues.SetValue("licensekey", licenseKey);
				this.flagValues.SetValue("licensekeylength", oLicenseKeyClient.GetKeyLength().ToString());
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.UpdateLicenseKey", ex.Message);
			}
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdateCheckHttpHeader(string flag)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				// Only "1" or "0" after trimming change anything; other text leaves the flag and
				// returns success, while null throws and returns an error.
				if(flag.Trim() =="1")
				{
					DynamicFlagsConfig.CHECK_HTTP_HEADER = true;
					this.flagValues.SetValue("checkhttpheader", flag.Trim());
				}
				else if(flag.Trim()=="0")
				{
					DynamicFlagsConfig.CHECK_HTTP_HEADER = false;
					this.flagValues.SetValue("checkhttpheader", flag.Trim());
				}
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.UpdateCheckHttpHeaderSettings", ex.Message);
			}
			return objResult;

		}
		/// <summary>
		/// USED
		/// </summary>
		public bool UpdateMtSessionTimeout(string timeout)
		{
			bool blResult = true;
			try
			{
				// Returns true only when the value changes; an equal value or a parse failure
				// returns false. Example: current 120, " 90 " sets 90 and stores "90"; "120"
				// returns false. Zero or negative values are accepted but
				// CHECK_4_SESSION_TIMEOUT_UPDATE ignores them.
				int nValue = int.Parse(timeout.Trim());
				if(DynamicFlagsConfig.MT_SESSION_TIMEOUT == nValue)
				{
					blResult = false;
				}
				else
				{
					DynamicFlagsConfig.MT_SESSION_TIMEOUT = nValue;
					this.flagValues.SetValue("mtsessiontimeout", timeout.Trim());
				}
			}
			catch(Exception)
			{
				blResult = false;
			}
			return blResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase UpdatePollingSettings(string timeout, string allowed)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			try
			{
				int nTimeoutVal = int.Parse(timeout.Trim());
				bool bState = false;
				if(allowed.Trim() == "1")
				{
					bState = true;
				}
				DynamicFlagsConfig.POLLING_TIMEOUT = nTimeoutVal;
				DynamicFlagsConfig.ALLOW_POLLING = bState;
				//SAVE DYNAMIC
				this.flagValues.SetValue("pollingtimeout", timeout.Trim());
				// allowed is stored untrimmed; LoadDynamicFlags trims it before comparing with
				// "1", so surrounding blanks still read as on.
				this.flagValues.SetValue("pollingallowed", allowed);
			}
			catch(Exception ex)
			{
				objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.UpdatePollingSettings", ex.Message);
			}
			return objResult;

		}

		/// <summary>
		/// USED
		/// </summary>
		private GarlaDor.Common.ResultBase SetRootServerIps(string rootServers)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();

			if(rootServers != null && rootServers != "")
			{
				try
				{
					//convert cryptrootserver into ipaddresslist
					System.String strZipped = rootServers;
					System.String[] retStrings = strZipped.Split(new Char[] {';'});
					GarlaDor.Network.NameServerList objRndDat = new GarlaDor.Network.NameServerList();
					objRndDat.Resize(retStrings.Length);
					for(int i=0; i<retStrings.Length; i++)
					{
						long nIpAsLong = System.Int64.Parse(retStrings[i]);
						System.Net.IPAddress objAddress = new System.Net.IPAddress(nIpAsLong);
						string strIp = objAddress.ToString();
						// Only the first address is added with true, the rest with false.
						if(i == 0)
						{
							objRndDat.Add(strIp, true);
						}
						else
						{
							objRndDat.Add(strIp, false);
						}
					}
					//set rootserver list
					GarlaDor.Network.NameServerList.SET_Instance(objRndDat);
				}
				catch(Exception ex)
				{
					objResult = GarlaDor.Common.ErrorCatalog.GetError("DynamicFlagsConfig.SetNewRootServerIps", ex.Message);
				}
			}
			return objResult;
		}


		/// <summary>
		/// USED
		/// </summary>
		private string FormatContext(string context, string s1, string s2)
		{
			string strResult = "CONTEXT: ";
			try
			{
				// Fills the --s1-- and --s2-- markers, prefixes "CONTEXT: " and adds one trailing
				// blank even when the replace throws.
				context = context.Replace("--s1--", s1);
				context = context.Replace("--s2--", s2);
				strResult += context;
			}
			catch(Exception)
			{
			}
			strResult += " ";
			return strResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		private byte[] ConvertHttpStringToBinary(string text)
		{
			byte[] objResult = null;
			if(text != null)
			{
				// Null text gives null instead of an encoding call, so callers may store null.
				objResult = System.Text.Encoding.GetEncoding(GarlaDor.Http.AppConstants.CP_MAINTAINACNE).GetBytes(text);
			}
			return objResult;
		}
	}



	/// <summary>
	/// Summary description for CDynamicClientUpdateConfig.
	/// </summary>
	public class UpdateConfig : IXmlDataSetLoader
	{
		private string configName = "";

		private string serverIp = "";
		private string version = "";
		private string configFolder = "";
		private string appFolder = "";
		private string os = "";
		private string appType = "";
		private int serverPort = 0;

 		/// <summary>
 		/// Shared instance created on the first GET_Instance call; LoadNotifySite reads ip and port
 		/// through it.
 		/// </summary>
 		public static UpdateConfig DYN_UPD_CONFIG = null;
		private GarlaDor.Common.StringTable updateValues = null;
		private string filePath = "";
		public static UpdateConfig GET_Instance()
		{
			if(UpdateConfig.DYN_UPD_CONFIG == null)
				UpdateConfig.DYN_UPD_CONFIG = new UpdateConfig();
			return UpdateConfig.DYN_UPD_CONFIG;
		}
		/// <summary>
		/// USED IN dynamicflags.LoadNotifySite
		/// </summary>
		public string GetServerIp()
		{
			return this.serverIp;
		}
        /// <summary>
        /// USED IN dynamicflags.LoadNotifySite
        /// </summary>
		public int GetServerPort()
		{
			return this.serverPort;
		}
		public string GetVersion()
		{
			return this.version;
		}
		public string GetConfigFolder()
		{
			return this.configFolder;
		}
		public string GetAppFolder()
		{
			return this.appFolder;
		}
		public string GetAppType()
		{
			return this.appType;
		}
		public string GetOs()
		{
			return this.os;
		}
		/// <summary>
		/// USED
		/// </summary>
		public  GarlaDor.Common.ResultBase SetUpdateTarget(string fileName, string ip, int port)
		{
			//ip address schon überprüft vorher!
			this.filePath = fileName;
			// The ip is stored without checks here, and BuildUpdateRequest writes the file at
			// once, so the target survives a restart.
			this.serverIp = ip;
			this.serverPort = port;
			return this.BuildUpdateRequest();
		}

		public XmlParser CreateXmlMapping() 
		{
			XmlParser xResult = new XmlParser();
			xResult.AddBaseNode("update");
			xResult.AddPrimaryKey("updateinfo", "name");
			xResult.AddKeyValueNode("properties", "property");
			return xResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase LoadUpdateInfo(string fileName)
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			GarlaDor.Common.ErrorList erg = new GarlaDor.Common.ErrorList();
			try
			{
				//save filename local
				this.filePath = fileName;
				GarlaDor.Common.ResultBase result = this.ParseXml(fileName, this.CreateXmlMapping());
				if(result.IsValid())
				{
					this.serverIp = this.updateValues.Get("ip");
					// Fields are assigned in order, so a non-numeric port throws after serverIp is
					// already replaced and leaves the rest as before while the result reports an
					// error.
					this.serverPort = int.Parse(this.updateValues.Get("port"));
					this.version = this.updateValues.Get("version");
					this.configFolder = this.updateValues.Get("configfolder");
					this.appFolder = this.updateValues.Get("appfolder");
					this.appType = this.updateValues.Get("apptype");
					this.os = this.updateValues.Get("os");
				}
				if(result.IsValid() == false)
				{
					erg.Add(result.Error());
				}
			}
			catch(Exception ex)
			{
				erg.Add(GarlaDor.Common.ErrorCatalog.GetError("CDynamicUpdateConfig.LoadUpdateInfo", ex.Message));
			}
			if(erg.Count() > 0)
				objResult = new GarlaDor.Common.ErrorList(erg);
			return objResult;
		}


		/// <summary>
		/// not used
		/// </summary>
		public GarlaDor.Common.ResultBase ParseXmlString(string xml, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds)
		{
			return null;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase ParseXml(string fileName, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXml(fileName, this);
		}

		/// <summary>
		/// USED IN SETTINGSMANAGER
		/// </summary>
		public void LoadFile(string name, GarlaDor.Common.StringTable oStrColl) 
		{
			this.updateValues = oStrColl;
			this.configName = name;
		}
		/// <summary>
		/// USED
		/// </summary>
		public GarlaDor.Common.ResultBase BuildUpdateRequest()
		{
			GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
			GarlaDor.Common.ErrorList erg = new GarlaDor.Common.ErrorList();

			System.Text.StringBuilder strBuf = new System.Text.StringBuilder();
			// Keys written here match the keys LoadUpdateInfo reads. Only ip and port come from
			// fields; version, folders, app type and os come from constants, so a round trip
			// restores those from the running build. Values are inserted without escaping.
			strBuf.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
			strBuf.Append("<update>\r\n");
				strBuf.Append("\t<updateinfo name=\"\">\r\n");
				strBuf.Append("\t\t<properties>\r\n");
					strBuf.Append("\t\t\t<property key=\"ip\" value=\"" + this.serverIp + "\" />\r\n");
					strBuf.Append("\t\t\t<property key=\"port\" value=\"" + this.serverPort.ToString() + "\" />\r\n");
					strBuf.Append("\t\t\t<property key=\"version\" value=\"" + this.GetCurrentVersion() + "\" />\r\n");
					strBuf.Append("\t\t\t<property key=\"configfolder\" value=\"" + GarlaDor.Http.AppConstants.FOLDERBASE_CONFIG + "\" />\r\n");
					strBuf.Append("\t\t\t<property key=\"appfolder\" value=\"" + GarlaDor.Http.AppConstants.FOLDERBASE_APPLICATION + "\" />\r\n");
					strBuf.Append("\t\t\t<property key=\"apptype\" value=\"" + AppGlobals.APPLICATION_TYPE + "\" />\r\n");
					strBuf.Append("\t\t\t<property key=\"os\" value=\"" + AppGlobals.OS + "\" />\r\n");
				strBuf.Append("\t\t</properties>\r\n");
				strBuf.Append("\t</updateinfo>\r\n");
			strBuf.Append("</update>\r\n");

			GarlaDor.Configuration.FileAccess progxml = new GarlaDor.Configuration.FileAccess();
			// The file is deleted before writing; a failed write leaves no update file.
			progxml.DeleteFile(this.filePath);
			GarlaDor.Common.ResultBase result = progxml.WriteText(this.filePath, strBuf);
			if(result.IsValid() == false)
			{
				erg.Add(result.Error());
			}
			if(erg.Count() > 0)
				objResult = new GarlaDor.Common.ErrorList(result.Error());
			return objResult;
		}
		/// <summary>
		/// USED
		/// </summary>
		private string GetCurrentVersion()
		{
			return GarlaDor.Http.AppConstants.VERSION;
		}
	}
}
