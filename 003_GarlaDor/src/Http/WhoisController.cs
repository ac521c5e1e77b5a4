#region Using
using System;
using System.Text;
using System.IO;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Http;
using GarlaDor.Services;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;
#endregion
namespace GarlaDor.Http
{
    /// <summary>
    /// Controls the whois lookups and the whois map configuration.
    /// </summary>
    public class WhoisController : IXmlDataSetLoader, ILifecycle
    {
        #region Constructors and Destructors
        public WhoisController()
        {
            m_objWhoisNetworkInfo = new StringTable();
            m_objWhoisGeneralInfo = new StringTable();
            m_objWhoisCountryList = new StringTable();
            m_objWhoisUsStates = new StringTable();
            this.m_objProxyStub = new ProxyStub();
            m_objInitProtocol = new SuccessResult();
            m_objWhoisServerColl = new ObjectDictionary();
            m_objWhoisMap = new StringTable();
            m_strMergeKeysCountry = new string[0];
            m_strMergeKeysProvince = new string[0];
            m_objWhoisMapImages = new StringTable();
        }
        #endregion

        #region Methods
        #region public methods
        public static WhoisController GET_Instance()
        {
            if (WHOIS_CTRL == null)
            {
                WHOIS_CTRL = new WhoisController();
            }
            return WHOIS_CTRL;
        }//end GET_Instance

        ///<summary>
        /// This method sets a new instance of this whois ctrl
        ///</summary>
        public static void SET_Instance(WhoisController objNewWhoisCtrlInstance)
        {
            try
            {
                WHOIS_CTRL = objNewWhoisCtrlInstance;
            }
            catch (Exception ex)
            {
            }
        }//end SET_Instance
        
        ///<summary>
        /// Gets the version of the whois map layout
        ///</summary>
        public int GetInitVersion()
        {
            return m_iInitVersion;
        }

        /// <summary >
        /// This method gets returns the whois whoismap statue map image (only html mode)
        /// </summary>
        public byte[] GetMap()
        {
            byte[] bRetVal = new byte[0];
            try
            {
                if (m_objWhoisGeneralInfo.Contains("img_map"))
                {
                    string strMap = m_objWhoisGeneralInfo.Get("img_map");
                    bRetVal = System.Convert.FromBase64String(strMap);
                }
            }
            catch (Exception ex)
            {
            }
            return bRetVal;
        }//end GetMap
        

        /// <summary>
        /// This method gets returns the map style (only html mode)
        /// </summary>
        public string GetImgMapStyle()
        {
            return m_objWhoisGeneralInfo.Get("img_map_style");
        }
        
        /// <summary>
        /// This method gets returns the map table style (only html mode)
        /// </summary>
        public string GetImgMapTblStyle()
        {
            return m_objWhoisGeneralInfo.Get("img_map_tbl_style");
        }
        
        
        /// <summary>
        /// This method gets returns the map backgroundcolor (only html mode)
        /// </summary>
        public string GetMapBackgroundColor()
        {
            return m_objWhoisGeneralInfo.Get("map_background_color");
        }
        
        /// <summary>
        /// This method gets returns the map border style (only html mode)
        /// </summary>
        public string GetMapBorderStyle()
        {
            return m_objWhoisGeneralInfo.Get("map_border_style");
        }

        /// <summary>
        /// This method gets returns rows count (only html mode)
        /// </summary>
        public int GetImgMapMatrixRows()
        {
            int iRetVal = 0;
            try
            {
                iRetVal = Int32.Parse(m_objWhoisGeneralInfo.Get("img_map_matrix_rows"));
            }
            catch (Exception ex)
            {
            }
            return iRetVal;
        }//end GetImgMapMatrixRows
        
        /// <summary>
        /// This method gets returns column count (only html mode)
        /// </summary>
        public int GetImgMapMatrixCols()
        {
            int iRetVal = 0;
            try
            {
                iRetVal = Int32.Parse(m_objWhoisGeneralInfo.Get("img_map_matrix_cols"));
            }
            catch (Exception ex)
            {
            }
            return iRetVal;
        }//end GetImgMapMatrixCols
        
        
        /// <summary>
        /// This method gets returns return height in px (only html mode)
        /// </summary>
        public int GetImgMapHeight()
        {
            int iRetVal = 0;
            try
            {
                iRetVal = Int32.Parse(m_objWhoisGeneralInfo.Get("img_map_height"));
            }
            catch (Exception ex)
            {
            }
            return iRetVal;
        }//end GetImgMapHeight
        
        /// <summary>
        /// This method gets returns required dimensions for map (only html mode)
        /// </summary>
        public string GetImgMapDimensions()
        {
            string strRetVal = "";
            try
            {
                strRetVal = m_objWhoisGeneralInfo.Get("img_map_dimensions");
                strRetVal = strRetVal.Replace("&amp;", "&");
            }
            catch (Exception ex)
            {
            }
            return strRetVal;
        }//end GetImgMapDimensions
        
        
        /// <summary>
        /// This method gets the status image for an country
        /// </summary>
        public string GetMapValue(int iIndex)
        {
            return m_objWhoisMap.Get(iIndex);
        }//end GetMapValue
        
        /// <summary>
        /// This method gets the country code at the given position
        /// </summary>
        public string GetMapKey(int iIndex)
        {
            return m_objWhoisMap.GetKeyAt(iIndex);
        }//end GetMapKey

        /// <summary>
        /// This method gets the country name
        /// </summary>
        public string GetCountryName (string strCountryCode)
        {
            return m_objWhoisCountryList.Get(strCountryCode);
        }//end GetCountryName
        
        
        /// <summary>
        /// This method returns the default whois maps image
        /// </summary>
        public string GetDefaultMapImage()
        {
            string strRetVal = "";
            try
            {
                strRetVal = m_objWhoisMapImages.Get("default");
                strRetVal = strRetVal.Replace("&amp;", "&");
            }
            catch (Exception ex)
            {
            }
            return strRetVal;
        }//end GetDefaultMapImage
        
        /// <summary>
        /// This method gets returns url for background map (only html mode)
        /// </summary>
        public string GetMapBackgroundUrl()
        {
            string strRetVal = "";
            try
            {
                strRetVal = m_objWhoisGeneralInfo.Get("img_map_background_url");
                strRetVal = strRetVal.Replace("&amp;", "&");
            }
            catch (Exception ex)
            {
            }
            return strRetVal;
        }//end GetMapBackgroundUrl
        
        /// <summary>
        /// This method gets returns map background (only html mode)
        /// </summary>
        public string GetMapBackground()
        {
            string strRetVal = "";
            try
            {
                strRetVal = m_objWhoisGeneralInfo.Get("img_map_background");
                strRetVal = strRetVal.Replace("&amp;", "&");
            }
            catch (Exception ex)
            {
            }
            return strRetVal;
        }//end GetMapBackground
        
        /// <summary>
        /// This method gets returns the map type (only html mode)
        /// </summary>
        public string GetImgMapType()
        {
            string strRetVal = "";
            try
            {
                strRetVal = m_objWhoisGeneralInfo.Get("img_map_type");
            }
            catch (Exception ex)
            {
            }
            return strRetVal;
        }//end GetImgMapType
        /// <summary>
        /// This method gets whois map width (only necessary for html mode)
        /// </summary>
        public int GetImgMapWidth()
        {
            int iRetVal = 0;
            try
            {
                iRetVal = Int32.Parse(m_objWhoisGeneralInfo.Get("img_map_width"));
            }
            catch (Exception ex)
            {
            }
            return iRetVal;
        }//end GetImgMapWidth
        
        /// <summary>
        /// This method saves the whois map informations to given path
        /// </summary>
        public ResultBase SaveWhoisMap(string strXmlPath)
        {
            ResultBase objRetVal = new SuccessResult();
            try
            {
                StringBuilder strXml = new StringBuilder();

                string strXmlStart = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
                string strTagWhoisMaps = "<whoismaps>\n";
                string strTagWhoisMapsClosed = "</whoismaps>";
                string strTagWhoisMap = "\t<whoismap name=\"<%name%>\">\n";
                string strTagProperties = "\t\t<properties>\n";
                string strTagProperty = "\t\t\t<property key=\"<%key%>\" value=\"<%value%>\" />\n";
                string strTagPropertiesClosed = "\t\t</properties>\n";
                string strTagWhoisMapClosed = "\t</whoismap>\n\n";

                strXml.Append(strXmlStart);
                strXml.Append(strTagWhoisMaps);

                strXml.Append(strTagWhoisMap.Replace("<%name%>","whoismap"));
                strXml.Append(strTagProperties);

                for (int iWhoisMapsIterator = 0 ; iWhoisMapsIterator < this.m_objWhoisMap.Count() ; iWhoisMapsIterator++)
                {
                    string whoisMapKey = m_objWhoisMap.GetKeyAt(iWhoisMapsIterator);
                    string whoisMapValue = m_objWhoisMap.Get(iWhoisMapsIterator);
                    strXml.Append(strTagProperty.Replace("<%key%>",whoisMapKey).Replace("<%value%>",whoisMapValue));
                }

                strXml.Append(strTagPropertiesClosed);
                strXml.Append(strTagWhoisMapClosed);

                strXml.Append(strTagWhoisMapsClosed);

                if (System.IO.File.Exists(strXmlPath))
                {
                    System.IO.File.Delete(strXmlPath);
                }
                FileStream fs = new FileStream(strXmlPath, FileMode.OpenOrCreate, System.IO.FileAccess.Write);

                StreamWriter sw = new StreamWriter(fs);

                sw.Write (strXml.ToString () );
                sw.Close();

                fs.Close();
            }
            catch (System.Exception ex)
            {
                objRetVal = ErrorCatalog.GetError("CWhoisCtrl.SaveWhoisMap" , ex.Message);
            }
            return objRetVal;
        }//end SaveWhoisMap
        
        /// <summary>
        /// This method stores the image name for a country (and state) in the whois map
        /// </summary>
        public bool AddWhoisMapEntry (string strCountryCode , string strStateCode , string strImageName)
        {
            bool bRetVal = true;
            try
            {
                string whoisMapKey = strCountryCode;
                if (strStateCode.Length > 0)
                {
                    whoisMapKey = strCountryCode + ";" + strStateCode;
                }
                
                this.m_objWhoisMap.SetValue (whoisMapKey , strImageName);
            }
            catch (Exception ex)
            {
                bRetVal = false;
            }
            return bRetVal;
        }
        
        
        /// <summary>
        ///  This method queries the specified context with the given input string.
        ///  Return values must be all in local unicode.
        /// </summary >
        public string LookupWhoisText(string strIpAddress, string strDomainName, string strQueryParam, INetServerPool objWflContext, DnsResolver objRecursiveDns)
        {

            StringTable objWhoisData = new StringTable();
            StringBuilder objWhoisDataForStream = new StringBuilder();

            m_strLanguage = m_strLanguage = DynamicFlagsConfig.LANG;

            if (strIpAddress == null || strIpAddress == "")
            {
                string errorDns = "txt_no_dns_" + m_strLanguage.ToLower();
                string NO_DNS = m_objWhoisGeneralInfo.Get("txt_no_dns_en"); ;

                if (m_objWhoisGeneralInfo.Contains(errorDns))
                {
                    NO_DNS = m_objWhoisGeneralInfo.Get(errorDns);
                }

                objWhoisData.Add("errordns", NO_DNS.Replace("%domainname%", strDomainName));
            }
            else
            {

                //check whether lookups are enabled or not
                if (m_bWhoisEnabled)
                {
                    bool bServerFinisched = false;
                    try
                    {
                        for (int iWhoisServer = 0; iWhoisServer < this.m_objWhoisServerColl.Count() && bServerFinisched == false; iWhoisServer++)
                        {
                            WhoisServer objWhoisServer = (WhoisServer)this.m_objWhoisServerColl.Get(iWhoisServer);

                            objWhoisData = new StringTable();

                            //query without to follow servergiven whois server
                            objWhoisData = objWhoisServer.Query(strIpAddress, strQueryParam, objWflContext, objRecursiveDns, objWhoisData, true, this);

                            if (objWhoisData.Count() > 0)
                            {
                                if (objWhoisData.Contains("additionalinformation"))
                                {
                                    string additionalInformationKey = "txt_specialuse_" + m_strLanguage.ToLower();
                                    string additionalInformation = m_objWhoisGeneralInfo.Get("txt_specialuse_en");
                                    if (m_objWhoisGeneralInfo.Contains(additionalInformationKey))
                                    {
                                        additionalInformation = m_objWhoisGeneralInfo.Get(additionalInformationKey);
                                    }
                                    objWhoisData.SetValue("additionalinformation", additionalInformation);
                                }

                                for (int iInfos = 0; iInfos < objWhoisData.Count(); iInfos++)
                                {
                                    objWhoisDataForStream.Append(objWhoisData.GetKeyAt(iInfos));
                                    objWhoisDataForStream.Append(" = ");
                                    objWhoisDataForStream.Append(objWhoisData.Get(iInfos));
                                    objWhoisDataForStream.Append("\n\n");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objWhoisData.Add("errorwhois", ex.Message);
                    }
                }
            }
            return objWhoisDataForStream.ToString();
        }//end LookupWhoisText
        
        
        public void ApplyMapData(StringTable objWhoisData)
        {
            try
            {
                bool bRetVal = false;

                string mapKey = "";
                string mapCountry = "";
                string mapState = "";
                string mapStateValue = "";

                string mode = GetImgMapType();

                string mapImgStr = "";

                //Country
                for (int iCountryParams = 0; iCountryParams < this.m_strMergeKeysCountry.Length && bRetVal == false; iCountryParams++)
                {
                    string checkKeyCountry = this.m_strMergeKeysCountry[iCountryParams].ToLower();

                    for (int iWhoisData = 0; iWhoisData < objWhoisData.Count() && bRetVal == false; iWhoisData++)
                    {
                        string tmpWhoisKey = objWhoisData.GetKeyAt(iWhoisData);

                        if (checkKeyCountry == tmpWhoisKey.ToLower())
                        {
                            mapCountry = tmpWhoisKey;
                            mapKey = objWhoisData.Get(iWhoisData);
                            
                            bRetVal = true;
                        }
                    }
                }

                bRetVal = false;
                //STATE
                for (int iStateParams = 0; iStateParams < this.m_strMergeKeysProvince.Length && bRetVal == false; iStateParams++)
                {
                    string checkKeyState = this.m_strMergeKeysProvince[iStateParams].ToLower();

                    for (int iWhoisData = 0; iWhoisData < objWhoisData.Count() && bRetVal == false; iWhoisData++)
                    {
                        string tmpWhoisKey = objWhoisData.GetKeyAt(iWhoisData);

                        if (checkKeyState == tmpWhoisKey.ToLower())
                        {
                            mapState = objWhoisData.Get(iWhoisData);
                            mapStateValue = tmpWhoisKey;
                            
                            bRetVal = true;
                        }
                    }
                }

                string mapPos = "";

                if (mapKey != "")
                {
                    mapKey = mapKey.ToUpper().Trim();
                    if (mapState != "")
                    {
                        mapState = mapState.ToUpper().Trim();
                        if (this.m_objWhoisMap.Contains(mapKey + ";" + mapState))
                        {
                            mapPos = this.m_objWhoisMap.Get(mapKey + ";" + mapState);

                            if (this.m_objWhoisUsStates.Contains(mapState))
                            {
                                string statename = this.m_objWhoisUsStates.Get(mapState);
                                
                                objWhoisData.SetValue(mapStateValue, mapState + " " + statename);
                            }

                        }
                        else
                        {
                            mapPos = this.m_objWhoisMap.Get(mapKey);
                        }
                    }
                    else
                    {
                        mapPos = this.m_objWhoisMap.Get(mapKey);
                    }
                }
                objWhoisData.Add("mapposition", mapPos);
                
                
                if (mode == "serverstoredmaps")
                {
                    if (mapKey != "")
                    {
                        mapKey = mapKey.ToUpper().Trim();
                        if (mapState != "")
                        {
                            mapState = mapState.ToUpper().Trim();
                            if (m_objWhoisMapImages.Contains(mapKey + ";" + mapState))
                            {
                                mapImgStr = this.m_objWhoisMapImages.Get(mapKey + ";" + mapState);
                            }
                            else
                            {
                                mapImgStr = this.m_objWhoisMapImages.Get(mapKey);
                            }
                        }
                        else
                        {
                            mapImgStr = this.m_objWhoisMapImages.Get(mapKey);
                        }
                    }
                    if (mapImgStr == "")
                    {
                        mapImgStr = m_objWhoisMapImages.Get("default");
                    }

                    mapImgStr = mapImgStr.Replace("&amp;", "&");
                    objWhoisData.Add("mapurl", mapImgStr);
                }


                if (mapKey != "")
                {
                    if (m_objWhoisCountryList.Contains(mapKey))
                    {
                        string countryname = this.m_objWhoisCountryList.Get(mapKey);

                        objWhoisData.SetValue (mapCountry, mapKey + " " + countryname);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            
        }


        /// <summary>
        ///  This method queries the specified context with the given input string.
        ///  Return values must be all in local unicode.
        /// </summary >
        public StringTable LookupWhois(string strIpAddress, string strDomainName, string strQueryParam, INetServerPool objWflContext, DnsResolver objRecursiveDns)
        {

            StringTable objWhoisDataRetVal = new StringTable();

            StringTable objFailedServers = new StringTable();

            StringTable objErrorValue = new StringTable();

            m_strLanguage = m_strLanguage = DynamicFlagsConfig.LANG;

            if (strIpAddress == null || strIpAddress == "")
            {
                string errorDns = "txt_no_dns_" + m_strLanguage.ToLower();
                string NO_DNS = m_objWhoisGeneralInfo.Get("txt_no_dns_en");

                if (m_objWhoisGeneralInfo.Contains(errorDns))
                {
                    NO_DNS = m_objWhoisGeneralInfo.Get(errorDns);
                }

                objWhoisDataRetVal.Add("errordns", NO_DNS.Replace("%domainname%", strDomainName));
            }
            else
            {

                //check whether lookups are enabled or not
                if (m_bWhoisEnabled)
                {
                    bool bServerFinisched = false;
                    try
                    {
                        for (int iWhoisServer = 0; iWhoisServer < this.m_objWhoisServerColl.Count() && bServerFinisched == false; iWhoisServer++)
                        {
                            WhoisServer objWhoisServer = (WhoisServer)this.m_objWhoisServerColl.Get(iWhoisServer);


                            StringTable objWhoisData = new StringTable();
                            
                            
                            //query without to follow servergiven whois server
                            objWhoisDataRetVal = objWhoisServer.QueryWithErrors(strIpAddress, strQueryParam, objWflContext, objRecursiveDns, objWhoisData,true , this);

                            if (objWhoisDataRetVal.Count() > 0)
                            {
                                if (objWhoisDataRetVal.Contains("connectionerror"))
                                {
                                    string additionalInformationKey = "txt_connectionoerror_" + m_strLanguage.ToLower();
                                    string connectionError = m_objWhoisGeneralInfo.Get("txt_connectionoerror_en");
                                    objFailedServers.Add(objWhoisServer.GetName(), connectionError);

                                    if (m_objWhoisGeneralInfo.Contains(additionalInformationKey))
                                    {
                                        connectionError = m_objWhoisGeneralInfo.Get(additionalInformationKey);
                                    }
                                    connectionError = connectionError.Replace("%source%", objWhoisServer.GetName());

                                    objErrorValue.SetValue("connectionerrorinformation" + iWhoisServer, connectionError);
                                }
                                else
                                {
                                    if (objWhoisDataRetVal.Contains("additionalinformation"))
                                    {
                                        string additionalInformationKey = "txt_specialuse_" + m_strLanguage.ToLower();
                                        string additionalInformation = m_objWhoisGeneralInfo.Get("txt_specialuse_en");
                                        if (m_objWhoisGeneralInfo.Contains(additionalInformationKey))
                                        {
                                            additionalInformation = m_objWhoisGeneralInfo.Get(additionalInformationKey);
                                        }
                                        objWhoisDataRetVal.SetValue("additionalinformation", additionalInformation);
                                    }
                                    bServerFinisched = true;
                                }
                            }
                            else if (objWhoisData.Count() > 0)
                            {
                                string strNextServerKey = objWhoisData.GetKeyAt(0);

                                if (this.m_objWhoisServerColl.Contains(strNextServerKey) && objFailedServers.Contains(strNextServerKey) == false)
                                {
                                    objWhoisServer = (WhoisServer)this.m_objWhoisServerColl.Get(strNextServerKey);

                                    objWhoisDataRetVal = objWhoisServer.QueryWithErrors(strIpAddress, strQueryParam, objWflContext, objRecursiveDns, objWhoisData, false, this);
                                    if (objWhoisDataRetVal.Count() > 0)
                                    {
                                        if (objWhoisDataRetVal.Contains("connectionerror"))
                                        {
                                            string additionalInformationKey = "txt_connectionoerror_" + m_strLanguage.ToLower();
                                            string connectionError = m_objWhoisGeneralInfo.Get("txt_connectionoerror_en");

                                            if (m_objWhoisGeneralInfo.Contains(additionalInformationKey))
                                            {
                                                connectionError = m_objWhoisGeneralInfo.Get(additionalInformationKey);
                                            }
                                            connectionError = connectionError.Replace("%source%", objWhoisServer.GetName());

                                            objErrorValue.SetValue("connectionerrorinformation" + iWhoisServer, connectionError);
                                        }
                                        else if (objWhoisDataRetVal.Contains("additionalinformation"))
                                        {
                                            string additionalInformationKey = "txt_specialuse_" + m_strLanguage.ToLower();
                                            string additionalInformation = m_objWhoisGeneralInfo.Get("txt_specialuse_en");
                                            if (m_objWhoisGeneralInfo.Contains(additionalInformationKey))
                                            {
                                                additionalInformation = m_objWhoisGeneralInfo.Get(additionalInformationKey);
                                            }
                                            objWhoisDataRetVal.SetValue("additionalinformation", additionalInformation);
                                        }
                                    }
                                    bServerFinisched = true;
                                }
                                else if (objFailedServers.Contains(strNextServerKey))
                                {
                                    bServerFinisched = true;
                                }
                            }
                        }
                        bool bNoInfoAvailable = false;
                        if (objWhoisDataRetVal.Count() == 0)
                        {
                            bNoInfoAvailable = true;
                            string additionalInformationKey = "txt_no_whois_" + m_strLanguage.ToLower();
                            string noInformationAvailable = m_objWhoisGeneralInfo.Get("txt_no_whois_en");
                            if (m_objWhoisGeneralInfo.Contains(additionalInformationKey))
                            {
                                noInformationAvailable = m_objWhoisGeneralInfo.Get(additionalInformationKey);
                            }

                            objWhoisDataRetVal.Add("errorwhois",noInformationAvailable.Replace("%ipaddress%" , strIpAddress));
                        }
                        objWhoisDataRetVal.Add("domainname" , strDomainName);
                        objWhoisDataRetVal.Add("ipaddress" , strIpAddress);
                        
                        for (int iErrorInfos = 0; iErrorInfos < objErrorValue.Count() && bNoInfoAvailable != false; iErrorInfos++)
                        {
                            string strErrorInfoKey = objErrorValue.GetKeyAt(iErrorInfos);
                            string strErrorInfoValue = objErrorValue.Get(iErrorInfos);
                            objWhoisDataRetVal.Add(strErrorInfoKey, strErrorInfoValue);
                            
                        }

                    }
                    catch (Exception ex)
                    {
                        objWhoisDataRetVal.Add("errorwhois" , ex.Message);
                    }
                }
            }
            return objWhoisDataRetVal;
        }//end LookupWhois

        /// <summary >
        /// Enables lookup
        /// </summary >
        public void EnableWhois()
        {
           this.m_bWhoisEnabled = true;
        }//end EnableWhois
        /// <summary >
        /// Disables lookup
        /// </summary >
        public void DisableWhois()
        {
            this.m_bWhoisEnabled = false;
        }//end DisableWhois

        /// <summary >
        /// Gets the path of the configuration file
        /// </summary >
        public string GetConfigFilePath()
        {
            return this.m_strConfigFile;
        }//end GetConfigFilePath

        /// <summary >
        /// Gets the version of the whois configuration
        /// </summary >
        public int GetConfigVersion()
        {
            return this.m_iVersion;
        }//end GetConfigVersion

        /// <summary >
        /// Sets the path of the configuration file
        /// </summary >
        public ResultBase SetConfigFile(string strConfigFile)
        {
            this.m_strConfigFile = strConfigFile;

            return new SuccessResult();
        }//end SetConfigFile

        /// <summary>
        /// Gets the result of the last initialization
        /// </summary>
        public ResultBase GetInitProtocol()
        {
            return m_objInitProtocol;
        }//end GetInitProtocol
        
        /// <summary >
        /// Initializes the whois servers and settings of an already loaded configuration
        /// </summary >
        public ResultBase InitLoadedWhoisCtrl()
        {
            ResultBase objRetVal = new SuccessResult();
            ErrorList objReadConfigErrors = new ErrorList();

            if (!this.m_bServiceStarted && objRetVal.IsValid())
            {
                for (int iCtrls = 0; iCtrls < this.m_objWhoisServerColl.Count(); ++iCtrls)
                {
                    WhoisServer tmpWhoisServer = ((WhoisServer)this.m_objWhoisServerColl.Get(iCtrls));
                    ResultBase tmpWhoisServerState = tmpWhoisServer.Initialize();
                    if (!tmpWhoisServerState.IsValid())
                    {
                        objReadConfigErrors.Add(tmpWhoisServerState.Error());
                    }
                }

                if (this.m_objWhoisGeneralInfo.Contains("version"))
                {
                    try
                    {
                        m_iVersion = Int32.Parse(this.m_objWhoisGeneralInfo.Get("version"));
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (this.m_objWhoisGeneralInfo.Contains("init_version"))
                {
                    try
                    {
                        m_iInitVersion = Int32.Parse(this.m_objWhoisGeneralInfo.Get("init_version"));
                    }
                    catch (Exception ex)
                    {
                    }
                }
                
                
                if (this.m_objWhoisGeneralInfo.Contains("map_merge_keys_country"))
                {
                    string strMap = this.m_objWhoisGeneralInfo.Get("map_merge_keys_country");
                    
                    this.m_strMergeKeysCountry = strMap.Split(';');
                }

                if (this.m_objWhoisGeneralInfo.Contains("map_merge_keys_province"))
                {
                    string strMap = this.m_objWhoisGeneralInfo.Get("map_merge_keys_province");
                    
                    this.m_strMergeKeysProvince = strMap.Split(';');
                }
            }
            if (objReadConfigErrors.Count() > 0)
            {
                objRetVal = new ErrorList(objReadConfigErrors);
            }
            if (!objRetVal.IsValid())
            {
                this.m_objInitProtocol = new ErrorList(objRetVal.Error());
            }
            return objRetVal;
        }//end InitLoadedWhoisCtrl

        /// <summary >
        /// Loads the configuration file and initializes the whois servers and settings
        /// </summary >
        public ResultBase LoadConfiguration()
        {
            ResultBase objRetVal = new SuccessResult();
            ErrorList objReadConfigErrors = new ErrorList();

            if (!this.m_bServiceStarted)
            {
                objRetVal = this.LoadFromTextFile(this.m_strConfigFile);
                if (objRetVal.IsValid())
                {
                    for (int iCtrls = 0; iCtrls < this.m_objWhoisServerColl.Count(); ++iCtrls)
                    {
                        WhoisServer tmpWhoisServer = ((WhoisServer)this.m_objWhoisServerColl.Get(iCtrls));
                        ResultBase tmpWhoisServerState = tmpWhoisServer.Initialize();
                        if (!tmpWhoisServerState.IsValid())
                        {
                            objReadConfigErrors.Add(tmpWhoisServerState.Error());
                        }
                    }

                    if (this.m_objWhoisGeneralInfo.Contains("version"))
                    {
                        try
                        {
                            m_iVersion = Int32.Parse(this.m_objWhoisGeneralInfo.Get("version"));
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    if (this.m_objWhoisGeneralInfo.Contains("init_version"))
                    {
                        try
                        {
                            m_iInitVersion = Int32.Parse(this.m_objWhoisGeneralInfo.Get("init_version"));
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    if (this.m_objWhoisGeneralInfo.Contains("map_merge_keys_country"))
                    {
                        string strMap = this.m_objWhoisGeneralInfo.Get("map_merge_keys_country");
                        
                        this.m_strMergeKeysCountry = strMap.Split(';');
                    }

                    if (this.m_objWhoisGeneralInfo.Contains("map_merge_keys_province"))
                    {
                        string strMap = this.m_objWhoisGeneralInfo.Get("map_merge_keys_province");
                        
                        this.m_strMergeKeysProvince = strMap.Split(';');
                    }

                    
                }
            }
            if (objReadConfigErrors.Count() > 0)
            {
                objRetVal = new ErrorList(objReadConfigErrors);
            }
            if (!objRetVal.IsValid())
            {
                this.m_objInitProtocol = new ErrorList(objRetVal.Error());
            }
            return objRetVal;
        }//end LoadConfiguration
        #endregion
        #endregion

        #region IBosCtrl implementieren
        #region IServiceobject members

        ///<summary > This method re-registers the process of the whois ctrl
        ///</summary >
        public void Shutdown()
        {
            UninstallProcess();

            IsProcessInstalled();

            this.m_bServiceStarted = false;

            if (m_oCtrlProc.IsHealthy())
            {
                m_oCtrlProc.Reset();
            }
            InstallProcess();
        }


        ///<summary > This method marks the whois ctrl as started and re-registers its process
        ///</summary >
        public void Open()
        {
            try
            {
                m_bServiceStarted = true;

                if (this.m_bServiceStarted)
                {
                    this.UninstallProcess();

                    this.IsProcessInstalled();
                    InstallProcess();
                }
            }
            catch (System.Exception ex)
            {
            }
        }//end Open


        ///<summary > This method retrives the name of the Service
        ///</summary >
        public string GetName()
        {
            return m_strServiceName;
        }//end GetName
        #endregion
        #region IBosCtrl Member
        /// <summary>
        /// This method starts the whois ctrl
        /// </summary>
        public void Start()
        {
            m_oCtrlProc = new WorkerProcess(this);
            m_oCtrlProc.Unregister(m_strServiceName);
            m_oCtrlProc.Start();
        }//end Start

        /// <summary>
        /// This method stops the whois ctrl
        /// </summary>
        public void Stop()
        {
            if (m_oCtrlProc != null && m_oCtrlProc.IsPaused() == false)
            {
                m_oCtrlProc.Stop();
            }
        }//end Stop

        /// <summary>
        /// This method gives a statusreport on current state of whois ctrl
        /// </summary>
        public string GetProcessState()
        {
            string strRetVal = "no state info available";
            if (m_oCtrlProc != null)
            {
                strRetVal = m_oCtrlProc.GetName();
            }
            return strRetVal;
        }//end GetProcessState

        /// <summary>
        /// This method is called after the ctrl was initialized
        /// and before the process is going to run
        /// </summary>
        public bool IsProcessInstalled()
        {
            return m_oCtrlProc.IsRegistered(m_strServiceName);
        }//end IsProcessInstalled

        /// <summary>
        /// This method is called after the ctrl was initialized
        /// after the action was stopped
        /// </summary>
        public void StopIfRunning()
        {
            if (m_oCtrlProc != null && m_oCtrlProc.IsHealthy())
            {
                m_oCtrlProc.Reset();
            }
        }//end StopIfRunning

        /// <summary>
        /// This method is called after the start() method and
        /// before the processing was started.
        /// </summary>
        public bool UninstallProcess()
        {
            return m_oCtrlProc.IsAllowed(m_strServiceName);
        }//end UninstallProcess

        /// <summary>
        /// This method is called after the processing of the ctrl
        /// was finished and before the whole process is closing down.
        /// </summary>
        public bool InstallProcess()
        {
            return m_oCtrlProc.IsBlocked(m_strServiceName);
        }//end InstallProcess
        #endregion
        #endregion

        #region XML2DataStructure
        #region public methods

        /// <summary>
        /// This method creates an new Xml2DataStructure which specifies
        /// the xml structure of the whois configuration xml.
        /// </summary>
        public XmlParser BuildConfigSchema()
        {
            XmlParser objRetVal = new XmlParser();

            objRetVal.AddBaseNode ("whoisconfigs");
            objRetVal.AddPrimaryKey ("whoisconfig", "name");
            objRetVal.AddKeyValueNode ("properties", "property");

            return objRetVal;
        }//end BuildConfigSchema

        /// <summary>
        /// This method loads the whois configuration
        /// from the given XML file.
        /// </summary>
        public ResultBase LoadFromTextFile(string strFilename)
        {
            StringBuilder objContent = new StringBuilder();
            StringBuilder objDecoded = new StringBuilder();

            GarlaDor.Configuration.FileAccess objLoadXml = new GarlaDor.Configuration.FileAccess();

            ResultBase objRetVal = objLoadXml.ReadTextFile(strFilename, objContent, AppConstants.CP_MAINTAINACNE);

            if (objRetVal.IsValid())
            {
                BlacklistManager objBlacklistCtrl = BlacklistManager.GET_Instance();
                objRetVal = objBlacklistCtrl.DecodeValue(objContent.ToString(), objDecoded);
            }
            if (objRetVal.IsValid())
            {
                objRetVal = ParseXmlString(objDecoded.ToString(), BuildConfigSchema());
            }
            
            return objRetVal;
        }//end LoadFromTextFile

        /// <summary>
        /// This method converts the given XMl to the whois configuration structure
        /// </summary>
        public ResultBase ParseXmlString(string strXml, IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXmlString(strXml, this);
        }//end ParseXmlString
        
        /// <summary>
        /// This method converts the given XMl to the whois configuration structure
        /// </summary>
        public ResultBase ParseXml(string strXml, IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(strXml, this);
        }//end ParseXml
        #endregion
        #endregion

        #region XML2DataStructure implementieren
        #region IXmlConnector members

        ///<summary > This method is invoked as a callback-method when
        ///a configuration section has been decoded. It stores the
        ///section by its name.
        ///</summary >
        public void LoadFile(string strId, StringTable oStrColl)
        {
            m_strServiceName = strId;

            if (strId.IndexOf(".") > 0)
            {
                m_objWhoisServerColl.Add(strId, new WhoisServer(strId, oStrColl));
            }
            else
            {
                if (strId.ToLower().Trim() == "general")
                {
                    m_objWhoisGeneralInfo = oStrColl;
                }
                else if (strId.ToLower().Trim() == "whoismap")
                {
                    m_objWhoisMap = oStrColl;
                }
                else if (strId.ToLower().Trim() == "whoiscountrylist")
                {
                    m_objWhoisCountryList = oStrColl;
                }
                else if (strId.ToLower().Trim() == "whoisusstates")
                {
                    m_objWhoisUsStates = oStrColl;
                }
                else if (strId.ToLower().Trim() == "serverstoredmaps")
                {
                    m_objWhoisMapImages = oStrColl;
                }
            }
        }//end LoadFile

        #endregion
        #endregion

        #region private members
        #region private variables
        private IServiceRunner m_oCtrlProc = null;
        private bool m_bServiceStarted = false;
        private string m_strServiceName = "IBosLwWorkflow.CWhoisCtrl";
        private string m_strConfigFile = "";
        private string m_strLanguage = "en";
        private bool m_bWhoisEnabled = true;
        private int m_iVersion = 1;
        private int m_iInitVersion = 1;

        private ResultBase m_objInitProtocol = null;
        

        private string[] m_strMergeKeysCountry = null;
        private string[] m_strMergeKeysProvince = null;

        private StringTable m_objWhoisMap = null;
        private StringTable m_objWhoisNetworkInfo = null;
        private StringTable m_objWhoisGeneralInfo = null;
        private StringTable m_objWhoisCountryList = null;
        private StringTable m_objWhoisUsStates = null;

        private ObjectDictionary m_objWhoisServerColl = null;
        //Ressources
        private StringTable m_objWhoisMapImages = null;
        
        private ProxyStub m_objProxyStub = null;
        public static WhoisController WHOIS_CTRL = null;
        #endregion
        #endregion
    }//end WhoisController
}//end GarlaDor.Http
