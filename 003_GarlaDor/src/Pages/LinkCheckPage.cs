using System;
using System.Text;

using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.Services;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Pages
{
    public class LinkCheckPage : PageBase
    {
        private MessageList m_errorMessages = null;
        private String m_link = "";
        private StringTable m_objWhoisInfo = null;

        private String m_errorText = "";
        private String m_whoisError = "";
        private String m_whoisResultTemplate = "";
        private String m_whoisMapTemplate = "";
        private String m_mapMatrixRowTemplate = "";
        private String m_mapMatrixColTemplate = "";
        private String m_mapPosition = "";
        private String m_newWhitelistEntry = "";
        private String m_country = "";
        private String m_province = "";
        private String m_countryName = "";

        private int m_mapIndex = 0;

        private byte[] m_mapImage = null;

        private LinkCheckPage()
        {}

        public LinkCheckPage(String pageName, StringTable objPageConfig, PageController objPageCtrl) : base(pageName, objPageConfig, objPageCtrl)
        {
            m_objWhoisInfo = new StringTable();

            m_errorMessages = new MessageList();
        }

        public override ResultBase Init()
        {
            ResultBase retVal = new SuccessResult();
            ErrorList arrErrors = new ErrorList();

            try
            {
                ResultBase tmpRetVal = base.Init();
                if (!tmpRetVal.IsValid())
                {
                    arrErrors.Add(tmpRetVal.Error());
                }

                String strTemplate = base.Config.Get("whoisresult");
                StringBuilder objParam = new StringBuilder();
                if ((strTemplate != null) && (strTemplate != ""))
                {
                    m_whoisResultTemplate = strTemplate;
                    FileAccess objTemplateEngine = new FileAccess();
                    tmpRetVal = objTemplateEngine.ReadTextFile(strTemplate, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!tmpRetVal.IsValid())
                    {
                        arrErrors.Add(tmpRetVal.Error());
                    }
                }

                strTemplate = base.Config.Get("whoismap");
                objParam = new StringBuilder();
                if ((strTemplate != null) && (strTemplate != ""))
                {
                    m_whoisMapTemplate = strTemplate;
                    FileAccess objTemplateEngine = new FileAccess();
                    tmpRetVal = objTemplateEngine.ReadTextFile(strTemplate, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!tmpRetVal.IsValid())
                    {
                        arrErrors.Add(tmpRetVal.Error());
                    }
                }

                strTemplate = base.Config.Get("whoismapmatrixrow");
                objParam = new StringBuilder();
                if ((strTemplate != null) && (strTemplate != ""))
                {
                    m_mapMatrixRowTemplate = strTemplate;
                    FileAccess objTemplateEngine = new FileAccess();
                    tmpRetVal = objTemplateEngine.ReadTextFile(strTemplate, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!tmpRetVal.IsValid())
                    {
                        arrErrors.Add(tmpRetVal.Error());
                    }
                }

                strTemplate = base.Config.Get("whoismapmatrixcol");
                objParam = new StringBuilder();
                if ((strTemplate != null) && (strTemplate != ""))
                {
                    m_mapMatrixColTemplate = strTemplate;
                    FileAccess objTemplateEngine = new FileAccess();
                    tmpRetVal = objTemplateEngine.ReadTextFile(strTemplate, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!tmpRetVal.IsValid())
                    {
                        arrErrors.Add(tmpRetVal.Error());
                    }
                }

                // the whois servers and map of the link check (page key whoisconfig); the page shows what failed to load
                WhoisController objWhoisCtrl = new WhoisController();
                objWhoisCtrl.SetConfigFile(base.Config.Get("whoisconfig"));
                objWhoisCtrl.LoadConfiguration();
                WhoisController.SET_Instance(objWhoisCtrl);
            }
            catch (Exception exception)
            {
                arrErrors.Add(ErrorCatalog.GetError("CMtPageLinkCheck.Init", exception.Message + ";" + FormatContext("Pagename:--s1--", base.PageName, "")));
            }

            if (arrErrors.Count() > 0)
            {
                retVal = new ErrorList(arrErrors);
            }

            return retVal;
        }

        public override void ProcessCommand(StringTable objRequParam)
        {
            try
            {
                m_newWhitelistEntry = "";
                m_errorMessages = new MessageList();
                m_link = "";

                m_errorText = "";
                m_whoisError = "";

                String ipEndpoint = "";

                //Country/province selection
                m_mapPosition = "";
                m_country = "";
                m_province = "";
                m_countryName = "";

                m_objWhoisInfo = new StringTable();
                if (objRequParam.Contains("savemap") == true)
                {
                    WhoisController objWorldMap = WhoisController.GET_Instance();
                    objWorldMap.SaveWhoisMap("whoismap.xml");
                }
                else if (objRequParam.Contains("forward") == true)
                {
                    WhoisController objWorldMap = WhoisController.GET_Instance();
                    m_mapPosition = objWorldMap.GetMapValue(m_mapIndex);
                    if (m_mapPosition != "")
                    {
                        String tmpLoc = objWorldMap.GetMapKey(m_mapIndex);
                        String[] arrTmpLoc = tmpLoc.Split(';');

                        m_country = arrTmpLoc[0];

                        if (arrTmpLoc.Length > 1)
                        {
                            m_province = arrTmpLoc[1];
                        }

                        m_countryName = objWorldMap.GetCountryName(m_country);
                        m_mapIndex++;
                    }
                }
                else if (objRequParam.Contains("backward") == true)
                {
                    WhoisController objWorldMap = WhoisController.GET_Instance();
                    m_mapPosition = objWorldMap.GetMapValue(m_mapIndex);
                    String tmpLoc = objWorldMap.GetMapKey(m_mapIndex);
                    String[] arrTmpLoc = tmpLoc.Split(';');

                    m_country = arrTmpLoc[0];

                    if (arrTmpLoc.Length > 1)
                    {
                        m_province = arrTmpLoc[1];
                    }

                    m_countryName = objWorldMap.GetCountryName(m_country);

                    m_mapIndex--;
                    if (m_mapIndex < 0)
                    {
                        m_mapIndex = 0;
                    }
                }
                else if ((objRequParam.Contains("setlocation") == true) &&
                    (objRequParam.Contains("location") == true))
                {
                    WhoisController objWorldMap = WhoisController.GET_Instance();

                    String tmpLocation = objRequParam.Get("location");
                    String tmpCountry = objRequParam.Get("country");
                    if (tmpCountry.Length > 0)
                    {
                        String tmpProvince = objRequParam.Get("province");
                        objWorldMap.AddWhoisMapEntry(tmpCountry, tmpProvince, tmpLocation);
                        m_mapPosition = tmpLocation;
                    }

                }
                else if ((objRequParam.Contains("checklink") == true) &&
                         (objRequParam.Contains("link") == true))
                {

                    String hostname = objRequParam.Get("link");
                    bool isValidHost = false;

                    if ((hostname != null) && (hostname != ""))
                    {
                        hostname = hostname.ToLower().Trim();
                        hostname = hostname.Replace("%2f", "/");

                        hostname = hostname.Replace("%3a", ":");
                        hostname = hostname.Replace("%2b", "+");
                        hostname = hostname.Replace("http://", "");

                        m_link = hostname;
                        int idxSlash = hostname.IndexOf("/");
                        if (idxSlash > 0)
                        {
                            hostname = hostname.Substring(0, idxSlash);
                        }

                        int idxQuestion = hostname.IndexOf("?");
                        if (idxQuestion > 0)
                        {
                            hostname = hostname.Substring(0, idxQuestion);
                        }

                        m_newWhitelistEntry = hostname;

                        int idxColon = hostname.IndexOf(":");
                        bool ipWithPort = false;
                        if (idxColon > 0)
                        {
                            String[] arrTmpHostname = hostname.Split(':');
                            if (arrTmpHostname.Length == 2)
                            {
                                isValidHost = true;
                                hostname = arrTmpHostname[0];
                            }
                            else
                            {
                                ipWithPort = true;
                            }
                        }

                        if (!IsValidIpAddress(hostname))
                        {
                            isValidHost = true;
                        }
                        else
                        {
                            isValidHost = false;
                        }

                        #region Dns resolution
                        //Resolve domain and return the ip address.
                        UpdateConfig objDnsResolverParameter = UpdateConfig.GET_Instance();
                        HttpProxyWorkflow objWflContext = new HttpProxyWorkflow();
                        DnsResolver objDnsProxy = new DnsResolver(objWflContext, objDnsResolverParameter.GetServerIp());

                        bool resolvedIpSpecified = false;
                        if (objRequParam.Contains("resolvedip") == true)
                        {
                            String resolvedIp = objRequParam.Get("resolvedip");
                            if ((resolvedIp != "") && (resolvedIp != null))
                            {
                                resolvedIp = resolvedIp.ToLower().Trim();
                                resolvedIp = resolvedIp.Replace("%2e", ".");
                                resolvedIp = resolvedIp.Replace("%3a", ":");

                                //Explicit ip was entered by the user
                                ipEndpoint = resolvedIp;
                                resolvedIpSpecified = true;
                            }
                        }

                        //idn check
                        if ((ipWithPort == false) && (isValidHost != false) && (resolvedIpSpecified != true))
                        {
                            //Check for idn
                            String idnLink = CheckAceConvertToUnicode(hostname);
                            if (hostname != idnLink)
                            {
                                m_link = m_link.Replace(hostname, idnLink);
                                hostname = idnLink;
                                m_newWhitelistEntry = idnLink;
                            }

                            DnsRecord tmpDnsRes = objDnsProxy.Resolve(hostname);

                            if (tmpDnsRes != null)
                            {
                                System.Net.IPAddress tmpIpAddress = new System.Net.IPAddress(BitConverter.ToUInt32(tmpDnsRes.m_btsRdata, 0));
                                ipEndpoint = tmpIpAddress.ToString();
                            }
                        }
                        else if (ipEndpoint == "")
                        {
                            ipEndpoint = hostname;

                            //Convert uint to ip address string
                            if (ipEndpoint.IndexOf(".") < 0)
                            {
                                uint myIp;

                                myIp = uint.Parse(ipEndpoint);

                                byte[] x = BitConverter.GetBytes(myIp);


                                Array.Reverse(x, 0, x.Length);

                                System.Net.IPAddress tmpIpAddress = new System.Net.IPAddress(BitConverter.ToUInt32(x, 0));
                                ipEndpoint = tmpIpAddress.ToString();
                            }
                        }
                        #endregion

                        //Check host link.
                        WhoisController objWorldMap = WhoisController.GET_Instance();
                        this.m_objWhoisInfo = objWorldMap.LookupWhois(ipEndpoint, hostname, objDnsResolverParameter.GetServerIp(), objWflContext, objDnsProxy);

                    }
                }
            }
            catch (Exception exception)
            {
                AddErrors(ErrorCatalog.GetError("CMtPageLinkCheck::ProcessCommand", exception.Message));
            }
        }
        public override void MtObserverCallback(StringTable objMtObserverParam)
        {
        }

        public override byte[] GetContent(StringTable objRequParam)
        {
            Byte[] retVal = new byte[] { };

            try
            {
                if (objRequParam.Contains("loadmap") == true)
                {
                    if (m_mapImage == null)
                    {
                        WhoisController objWorldMap = WhoisController.GET_Instance();
                        m_mapImage = objWorldMap.GetMap();
                    }

                    retVal = m_mapImage;
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        private String AddWhoisErrors(ErrorList objError, String strInput)
        {
            StringBuilder strbError = new StringBuilder();

            String strFormat = "<div zx547='formerror'><%error%></div>";

            for (int i = 0; i < objError.Count(); i++)
            {
                strbError.Append(strFormat.Replace("<%error%>", objError.GetMessage(i)));
            }

            strInput = strInput.Replace("<%whoiserror%>", strbError.ToString());
            return strInput;
        }

        private String AddErrorMessages(String input)
        {
            StringBuilder strbErrors = new StringBuilder();

            String strFormat = "<div zx547='formerror'><%error%></div>";

            for (int i = 0; i < this.m_errorMessages.Count(); i++)
            {
                strbErrors.Append(strFormat.Replace("<%error%>", (String)this.m_errorMessages.Get(i)));
            }

            if (m_errorText != "")
            {
                strbErrors.Append(strFormat.Replace("<%error%>", m_errorText));
            }

            input = input.Replace("<%errormessages%>", strbErrors.ToString());

            return input;
        }

        private void AddErrors(ErrorList objError)
        {
            if (objError != null)
            {
                for (int i = 0; i < objError.Count(); i++)
                {
                    this.m_errorMessages.Add(objError.GetMessage(i));
                }
            }
        }

        public override String Render()
        {
            String retVal = base.Render();

            retVal = retVal.Replace("<%link%>", this.m_link);

            WhoisController objWorldMap = WhoisController.GET_Instance();
            ResultBase inpProtocol = objWorldMap.GetInitProtocol();
            if (!inpProtocol.IsValid())
            {
                retVal = AddWhoisErrors(inpProtocol.Error(), retVal);
            }

            retVal = retVal.Replace("<%whoiserror%>", this.m_whoisError);

            //Add whois result plus map if available.
            String whoisresult = "";
            if (this.m_objWhoisInfo.Count() > 0)
            {
                whoisresult = BuildWhoisResult(RenderTemplate(this.m_whoisResultTemplate));
            }
            retVal = retVal.Replace("<%whoisresult%>", whoisresult);


            retVal = retVal.Replace("<%newwhitelistentry%>", m_newWhitelistEntry);

            //Add Country/province selection
            retVal = retVal.Replace("<%country%>", m_country);
            retVal = retVal.Replace("<%province%>", m_province);
            retVal = retVal.Replace("<%countryname%>", m_countryName);

            retVal = AddErrorMessages(retVal);
            return retVal;
        }

        private String CheckAceConvertToUnicode(String hostname)
        {
            String retVal = hostname;
            StringBuilder strbHostUni = new StringBuilder();

            String[] idnLables = hostname.Split('.');
            IdnConverter objIdna = new IdnConverter();
            for (int i = 0; i < idnLables.Length; i++)
            {
                Byte[] binLable = convert_http_string_to_binary(idnLables[i]);

                binLable = objIdna.process_requested_lable(0x00, binLable, (uint)binLable.Length);

                Byte[] db = objIdna.process_idn(binLable);

                strbHostUni.Append(this.ConvertBinaryToString(db));
                strbHostUni.Append(".");
            }

            retVal = strbHostUni.ToString().TrimEnd('.');
            return retVal;
        }

        private Byte[] convert_http_string_to_binary(String httpString)
        {
            Byte[] retVal = null;

            if (httpString != null)
            {
                retVal = Encoding.UTF8.GetBytes(httpString);
            }

            return retVal;
        }

        private String ConvertBinaryToString(Byte[] htmlResponse)
        {
            String retVal = "";

            if (htmlResponse != null)
            {
                retVal = Encoding.UTF8.GetString(htmlResponse);
            }
            return retVal;
        }

        private String BuildWhoisResult(String checkResult)
        { 
            try
            {
                String errorMessage = "";
                StringBuilder strbErrorMessage = new StringBuilder();

                String errorWhoisMessage = "";
                String whoisInfo = "";
                String additionalInformation = "";
                
                //Add whoismap matrix, errorMessage or whois info.
                WhoisController objWorldMap = WhoisController.GET_Instance();

                int imgWidth = 0;
                int imgHeight = 0;
                imgWidth = objWorldMap.GetImgMapWidth();
                imgHeight = objWorldMap.GetImgMapHeight();
                String IpEndpoint = m_objWhoisInfo.Get("ipaddress");
                String strDomainname = m_objWhoisInfo.Get("domainname");

                StringBuilder strbWhoisText = new StringBuilder();

                String mapMode = objWorldMap.GetImgMapType();
                String staticMapUrl = objWorldMap.GetMapBackgroundUrl();
                String strWhoisMap = RenderTemplate(m_whoisMapTemplate);
                String strMapPosHref = objWorldMap.GetImgMapDimensions();
                String strBackground = objWorldMap.GetMapBackground();

                //Add image
                strMapPosHref = strMapPosHref.Replace("%width%", imgWidth.ToString());
                strMapPosHref = strMapPosHref.Replace("%height%", imgHeight.ToString());

                strWhoisMap = strWhoisMap.Replace("<%mapdimensions%>", strMapPosHref);
                strWhoisMap = strWhoisMap.Replace("<%width%>", imgWidth.ToString());
                strWhoisMap = strWhoisMap.Replace("<%height%>", imgHeight.ToString());
                if (m_objWhoisInfo.Contains("errordns") == true)
                {
                    errorMessage = m_objWhoisInfo.Get("errordns");
                }
                else if (m_objWhoisInfo.Contains("errorwhois") == true)
                {
                    errorWhoisMessage = m_objWhoisInfo.Get("errorwhois");
                }
                else
                {

                    if (m_objWhoisInfo.Contains("content") == true)
                    {

                        whoisInfo = m_objWhoisInfo.Get("content");

                        whoisInfo = whoisInfo.Replace("\n", "<br />");
                    }

                    if (m_objWhoisInfo.Contains("additionalinformation") == true)
                    {

                        additionalInformation = m_objWhoisInfo.Get("additionalinformation");
                    }

                    for (int i = 0; i < m_objWhoisInfo.Count(); i++)
                    {
                        String strLabel = m_objWhoisInfo.GetKeyAt(i);
                        String strResponse = m_objWhoisInfo.Get(i);
                        if ((strLabel != "content") && (strLabel != "ipaddress") &&
                            (strLabel != "mapposition") && (strLabel != "mapurl") &&
                            (strLabel != "connectionerror") && (strLabel.IndexOf("connectionerrorinformation") < 0) &&
                            (strLabel != "domainname") && (strLabel != "additionalinformation"))
                        {
                            strbWhoisText.Append("<strong>");
                            strbWhoisText.Append(strLabel);
                            strbWhoisText.Append("</strong>");
                            strbWhoisText.Append("&nbsp;:&nbsp;");
                            strbWhoisText.Append(strResponse);
                            strbWhoisText.Append("<br />");
                        }

                        if (strLabel == "mapposition")
                        {
                            this.m_mapPosition = strResponse;
                        }
                    }
                }

                for (int i = 0; i < m_objWhoisInfo.Count(); i++)
                {
                    String strLabel = m_objWhoisInfo.GetKeyAt(i);
                    if (errorMessage != null && errorMessage != "")
                    {
                        strbErrorMessage.Append(errorMessage);
                        strbErrorMessage.Append("<br />");
                    }

                    if (strLabel.IndexOf("connectionerrorinformation") >= 0)
                    {
                        strbErrorMessage.Append(m_objWhoisInfo.Get(i));
                        strbErrorMessage.Append("<br />");
                    }
                }

                if (mapMode == "serverstoredmaps")
                {
                    //Whois server maps
                    String strWhoisRow = "";
                    String tmpImgUrl = m_objWhoisInfo.Get("mapurl");
                    if (tmpImgUrl == "")
                    {
                        objWorldMap.GetDefaultMapImage();
                    }

                    strBackground = strBackground.Replace("%url%", m_objWhoisInfo.Get("mapurl"));

                    //Add background image for whois map
                    strWhoisMap = strWhoisMap.Replace("<%background%>", strBackground);

                    strWhoisMap = strWhoisMap.Replace("<%mapmatrix%>", strWhoisRow);
                }
                else
                {
                    String mapMatrix = this.BuildMapMatrix();
                    strBackground = strBackground.Replace("%url%", staticMapUrl);
                    strWhoisMap = strWhoisMap.Replace("<%background%>", strBackground);
                    strWhoisMap = strWhoisMap.Replace("<%mapmatrix%>", mapMatrix);
                }

                //Assign result strings to output template.
                checkResult = checkResult.Replace("<%totalwhoiscontent%>", whoisInfo);
                checkResult = checkResult.Replace("<%errordns%>", errorWhoisMessage);
                checkResult = checkResult.Replace("<%errorwhois%>", strbErrorMessage.ToString());
                checkResult = checkResult.Replace("<%whoiscontent%>", strbWhoisText.ToString());
                checkResult = checkResult.Replace("<%ipaddress%>", IpEndpoint);
                checkResult = checkResult.Replace("<%whoismap%>", strWhoisMap);
                checkResult = checkResult.Replace("<%domainname%>", strDomainname);
                checkResult = checkResult.Replace("<%additionalinformation%>", additionalInformation);
            }
            catch (Exception)
            {
            }
            return checkResult;
        }

        public String BuildMapMatrix()
        {
            StringBuilder retVal = new StringBuilder();

            try
            {
                WhoisController objWorldMap = WhoisController.GET_Instance();
                String imgSrc = objWorldMap.GetMapBackgroundColor();
                int imgSrcRowCount = objWorldMap.GetImgMapMatrixRows();
                int imgSrcColCount = objWorldMap.GetImgMapMatrixCols();
                int imgHeight = objWorldMap.GetImgMapHeight();
                int imgWidth = objWorldMap.GetImgMapWidth();

                int imgDstRowHeight = imgHeight / imgSrcRowCount;
                int imgDstColWidth = imgWidth / imgSrcColCount;

                //whois map matrix 
                String strMapMatrixRow = RenderTemplate(this.m_mapMatrixRowTemplate);
                String strMapMatrixCol = RenderTemplate(this.m_mapMatrixColTemplate);
                String mapMatrixColString = strMapMatrixCol.Replace("<%width%>", imgDstColWidth.ToString()).Replace("<%height%>", imgDstRowHeight.ToString());
                for (int i = 0; i < imgSrcRowCount; i++)
                {

                    StringBuilder strbMapMatrix = new StringBuilder();

                    for (int j = 0; j < imgSrcColCount; j++)
                    {
                        String tmpId = i.ToString() + "_" + j.ToString();
                        String bgcolor = "";
                        if (tmpId == this.m_mapPosition)
                        {
                            bgcolor = imgSrc;
                        }

                        strbMapMatrix.Append(mapMatrixColString.Replace("<%colname%>", tmpId).Replace("<%bgcolor%>", bgcolor));
                    }

                    retVal.Append(strMapMatrixRow.Replace("<%img_map_matrix_row%>", strbMapMatrix.ToString()));
                }

            }
            catch (Exception)
            {
            }

            return retVal.ToString();
        }

        private bool IsValidIpAddress(String hostOrIp)
        {
            bool retVal = false;

            if ((hostOrIp != null) && (hostOrIp.Length > 0))
            {
                Byte[] hostBin = ConvertHttpStringToBinary(hostOrIp);

                //Check amount of characters, if more than 4 characters times 3 and 3 characters for three dots then its no ip address.
                if (hostBin.Length <= 15)
                {
                    retVal = true;
                    for (int i = 0; (i < hostBin.Length) && (retVal != false); i++)
                    {
                        Byte curByte = hostBin[i];

                        //Check only whether digits or dots in the name.
                        if ((curByte < 48) || (curByte > 57))
                        {
                            if (curByte != 46)
                            {
                                retVal = false;
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        private Byte[] ConvertHttpStringToBinary(String httpString)
        {
            Byte[] retVal = null;

            if (httpString != null)
            {
                retVal = Encoding.UTF8.GetBytes(httpString);
            }

            return retVal;
        }
    }
}
