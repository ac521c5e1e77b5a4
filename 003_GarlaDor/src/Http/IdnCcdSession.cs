using System;
using System.Text;

using GarlaDor.Pages;
using GarlaDor.Common;

namespace GarlaDor.Http{
    public class IdnCcdSession
    {
        public static bool ENCODE_ORIGINAL_MESSAGE = true;


        private MessageList m_objIdnCCDList = null;

        private string m_objDomainName = "";

        private string m_objAceString = "";

        private string m_objRemoteIp = "";

        private string m_objResponse = null;

        private string m_objTmpCharListbegin = "";

        private StringBuilder m_objTempHtml = null;

        private string m_objReplacementDomain = "";

        private string m_objTmpIdnLink = "";

        private string m_objInternetResource = "";

        private string m_objOriginalUrl = "";

        private string m_objExceptionDetails = "";

        private string m_objDomainWithPort = "";

        private int m_iPort = 0;

        private bool m_bRedirectToCcd = false;

        private string m_objSessionId = "";

        private bool m_bIsSSL = false;

        private bool m_bIsToolkitPhishing = false;

        private long m_iTimeout = 0;

        private byte[] m_objOriginalRequest = null;

        private string m_objResolvedIp = "";

        private int m_iTargetPort = 0;

        private string m_objLocalIp = "";

        private int m_iLocalPort = 0;

        private bool m_bCcdUserConfirmation = false;

        private bool m_bSendConfirmPage = false;

        private string m_objTmpInfobegin = "";

        private string m_ObjHttpMethodType = "GET";

        private string m_objSourceUrl = "";

        private bool m_bTestDomain = false;

        private bool m_bIsLocalUiPage = false;

        private PageController m_objPageCtrl = null;

        private PageBase m_objContentPage = null;

        private TemplatePage m_objPageMain = null;

        private bool m_bLookupEnabled = true;

        public IdnCcdSession() : base()
        {
            m_objTempHtml = new StringBuilder();
        }

        public long GetTimeout(){
          return m_iTimeout;
        }

        public void SetTestDomain(bool IsTestDomain){
          m_bTestDomain = IsTestDomain;
        }

        public string GetSessionId(){
          return m_objSessionId;
        }

        public void SetSourceUrl(string sourceUrl){
          m_objSourceUrl = sourceUrl;
        }

        public string GetSourceUrl(){
          return m_objSourceUrl;
        }

        public void SetOriginalRequest(byte[] objHttpRequest, string resIp, int targetPort){
          m_objOriginalRequest = objHttpRequest;
          m_objResolvedIp = resIp;
          m_iTargetPort = targetPort;
        }

        public void SetHttpMethod(string HttpMethod){
          m_ObjHttpMethodType = HttpMethod;
        }

        /// <summary>
        /// Return the original request as byte array
        /// </summary>
        public byte[] GetOriginalRequestData(){
          return m_objOriginalRequest;
        }

        /// <summary>
        /// Obtains the original resolved ip
        /// </summary>
        public string GetResolvedIp(){
          string resolvedip = m_objResolvedIp;
          if (!m_bLookupEnabled){
            HostsController cache = HostsController.GET_Instance();
            string currentip = cache.GetAccessHostValue(m_objDomainName);
            if (currentip != null && currentip != ""){
              resolvedip = currentip;
            }
          }
          return resolvedip;
        }

        /// <summary>
        /// Obtains the target port of the original request
        /// </summary>
        public int GetTargetPort(){
          return m_iTargetPort;
        }

        /// <summary>
        /// Returns the ACE encoded domain name
        /// </summary>
        public string GetAceString(){
          return m_objAceString;
        }

        /// <summary>
        /// Returns the domain name with the port if it is not a standard one
        /// </summary>
        public string GetDomainWithPort(){
          return m_objDomainWithPort;
        }

        /// <summary>
        /// Returns the domain name that replaces the idn domain name
        /// </summary>
        public string GetReplacementDomain(){
          return m_objReplacementDomain;
        }

        /// <summary>
        /// Returns the domain name of the session
        /// </summary>
        public string GetDomainName(){
          return m_objDomainName;
        }

        /// <summary>
        /// Tells if the session belongs to an SSL connection
        /// </summary>
        public bool IsSsl(){
          return m_bIsSSL;
        }

        /// <summary>
        /// Returns the https location of the domain
        /// </summary>
        public string GetHttpsUrl(){
          return "https://" + m_objDomainWithPort;
        }

        /// <summary>
        /// Get the original internet resource location
        /// </summary>
        public string GetOriginalResource(){
          return m_objOriginalUrl;
        }

        /// <summary>
        /// Tells if the response page has been built
        /// </summary>
        public bool IsResponseBuilt(){
          return m_bSendConfirmPage;
        }

        /// <summary>
        /// Has the user confirmed the CCD technique operation
        /// </summary>
        public bool IsConfirmed(){
          return m_bCcdUserConfirmation;
        }

        /// <summary>
        /// Stores that the user has confirmed the 
        /// idn ccd processing request
        /// </summary>
        /// <param name="confirm"></param>
        public void SetConfirmed(bool confirm){
          m_bCcdUserConfirmation = confirm;
        }

        /// <summary>
        /// This method will set an exception ccd session that will
        /// provide no default warning, but the given details
        /// </summary>
        /// <param name="details"></param>
        public void SetException(string details){
          m_bRedirectToCcd = true;
          m_bCcdUserConfirmation = false;
          m_objExceptionDetails = details;
        }

        public bool IsActive(){
          return m_bIsLocalUiPage;
        }

        /// <summary>
        /// Builds the response from the given page source,
        /// filling in the original request and the internet resource
        /// </summary>
        public byte[] BuildResponse(string objHttpSource, byte[] objOriginalRequest){
          m_bSendConfirmPage = true;
          m_objResponse = objHttpSource;
          string strBase64OriginalRequest = "";
          if (ENCODE_ORIGINAL_MESSAGE){
            strBase64OriginalRequest = EncodeOriginalRequest(objOriginalRequest);
          }
          m_objResponse = m_objResponse.Replace("<%original_request%>", strBase64OriginalRequest);
          m_objResponse = m_objResponse.Replace("<%domainname%>", m_objDomainName);
          m_objResponse = m_objResponse.Replace("<%resolvedip%>", m_objResolvedIp);
          m_objResponse = m_objResponse.Replace("<%local%>", "localidnccdprocessing");
          m_objResponse = m_objResponse.Replace("<%internetresource%>", m_objInternetResource);
          byte[] tmpInternetResource = System.Text.Encoding.ASCII.GetBytes(m_objInternetResource);
          m_objResponse = m_objResponse.Replace("<%base64encinternetresource%>", System.Convert.ToBase64String(tmpInternetResource));
          string formAction = m_objInternetResource;
          if (!m_objInternetResource.StartsWith("http")){
            formAction = "http://" + m_objInternetResource;
          }
          m_objResponse = m_objResponse.Replace("<%formaction%>", formAction);
          return ConvertHttpStringToBinary(m_objResponse);
        }

        /// <summary>
        /// Tells if this session is a phishing toolkit session
        /// </summary>
        public bool IsToolkitPhishing(){
          return m_bIsToolkitPhishing;
        }

        /// <summary>
        /// Builds the response from the rendered page,
        /// filling in the original request
        /// </summary>
        public byte[] BuildResponseFromRequest(byte[] objOriginalRequest){
          m_bSendConfirmPage = true;
          string strBase64OriginalRequest = "";
          if (ENCODE_ORIGINAL_MESSAGE){
            strBase64OriginalRequest = EncodeOriginalRequest(objOriginalRequest);
          }
          m_objResponse = m_objResponse.Replace("<%original_request%>", strBase64OriginalRequest);
          m_objResponse = m_objResponse.Replace("<%resolvedip%>", m_objResolvedIp);
          return ConvertHttpStringToBinary(m_objResponse);
        }

        /// <summary>
        /// Sets the page controller and loads the main page
        /// </summary>
        /// <param name="objPageCtrl"></param>
        public void SetPageController(PageController objPageCtrl){
          m_objPageCtrl = objPageCtrl;
          m_objPageMain = (TemplatePage) m_objPageCtrl.GetPage("mainpage");
        }

        /// <summary>
        /// Removes the hosts entry of the domain and enables the lookup
        /// </summary>
        public void EnableLookup(){
          try{
            HostsController cache = HostsController.GET_Instance();
            cache.DeleteHostsEntry(m_objDomainName);
            // entry is authorized
            m_bLookupEnabled = true;
          }
          catch(Exception){}
        }

        /// <summary>
        /// Disables the lookup of the domain
        /// </summary>
        public void DisableLookup(){
          try{
            m_bLookupEnabled = false;
          }
          catch(Exception){}
        }

        /// <summary>
        /// Initiates an anti pharming warning page
        /// </summary>
        /// <param name="objPageCtrl"></param>
        /// <param name="domainName"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <param name="objFormAction"></param>
        /// <param name="remoteIp"></param>
        /// <param name="timeout"></param>
        /// <param name="localIp"></param>
        /// <param name="localPort"></param>
        /// <param name="sessionId"></param>
        /// <param name="authenticIp"></param>
        /// <param name="bIsSSL"></param>
        public ResultBase InitAntiPharmingWarning(PageController objPageCtrl, string domainName, int port, string path, string objFormAction, string remoteIp, long timeout, string localIp, int localPort, string sessionId, string authenticIp, bool bIsSSL){
          ResultBase objErr = new SuccessResult();
          m_bIsSSL = bIsSSL;
          m_bIsLocalUiPage = true;
          m_objPageCtrl = objPageCtrl;
          m_objDomainName = domainName;
          m_objRemoteIp = remoteIp;
          m_objSessionId = sessionId;
          m_iPort = port;
          m_objPageMain = (TemplatePage) m_objPageCtrl.GetPage("mainpage");
          m_objContentPage = m_objPageCtrl.GetPage("antipharminghostsctrl");
          m_objResponse = m_objContentPage.Render();
          m_iTimeout = timeout;
          m_objLocalIp = localIp;
          m_iLocalPort = localPort;
          try{
            HostsController cache = HostsController.GET_Instance();
            string originalip = cache.GetAccessHostValue(m_objDomainName);
            m_objDomainWithPort = domainName;
            switch (port){
              case 80:
                break;
              case 443:
                break;
              default:
                m_objDomainWithPort = m_objDomainWithPort + ":" + port.ToString();
                break;
            }
            m_objInternetResource = path;
            m_objOriginalUrl = m_objInternetResource;
            m_objInternetResource = ConvertUrlToHtmlEntities(m_objInternetResource);
            m_objResponse = CreatePageMessage();

            m_objResponse = m_objResponse.Replace("<%ip_addr_authentic%>", authenticIp);
            m_objResponse = m_objResponse.Replace("<%ip_addr_no_authentic%>", originalip);

            m_objResponse = m_objResponse.Replace("<%domainname%>", m_objDomainWithPort);
            m_objResponse = m_objResponse.Replace("<%local%>", "localidnccdprocessing");
            string linkCheckHtml = "";
            if (remoteIp != ""){
              try{
                string message = originalip;
                string templatehtml = m_objContentPage.RenderConfigValue("linkcheck");

                if (templatehtml != ""){
                  linkCheckHtml = templatehtml.Replace("<%link%>", message);
                }
              }
              catch (Exception){}
            }
            m_objResponse = m_objResponse.Replace("<%linkcheck%>", linkCheckHtml);
            m_objResponse = m_objResponse.Replace("<%internetresource%>", m_objInternetResource);
            if (m_bIsSSL){
              m_objResponse = m_objResponse.Replace("<%formaction%>", "http://localidnccdprocessing.example");
            }
            else {
              m_objResponse = m_objResponse.Replace("<%formaction%>", objFormAction);
            }
            string head = "\r\n\r\n";
            int indexhead = m_objResponse.IndexOf(head);
            if (indexhead > 0){
              int contentlength = m_objResponse.Length - (indexhead + head.Length);
              m_objResponse = m_objResponse.Replace("<%contentlength%>", contentlength.ToString());
            }

          }
          catch (Exception e){
            objErr = IdnErrorProvider.GetError("CIdnCCDSession.Init", e.Message + ";" + FormatContext("idn domain name:--s1-- ace string:--s2-- remote ip", m_objDomainName, m_objAceString, m_objRemoteIp));
          }
          return objErr;
        }

        /// <summary>
        /// Initiates a similar character redirection page
        /// </summary>
        /// <param name="objPageCtrl"></param>
        /// <param name="replacementDomain"></param>
        /// <param name="port"></param>
        /// <param name="domainName"></param>
        /// <param name="aceString"></param>
        /// <param name="path"></param>
        /// <param name="remoteIp"></param>
        /// <param name="objIdnCCDList"></param>
        /// <param name="timeout"></param>
        /// <param name="localIp"></param>
        /// <param name="localPort"></param>
        /// <param name="sessionId"></param>
        /// <param name="bIsSSL"></param>
        public ResultBase InitIdnCharWarning(PageController objPageCtrl, string replacementDomain, int port, string domainName, string aceString, string path, string remoteIp, MessageList objIdnCCDList, long timeout, string localIp, int localPort, string sessionId, bool bIsSSL){
          ResultBase objErr = new SuccessResult();
          m_objSessionId = sessionId;
          m_bIsSSL = bIsSSL;
          m_bIsLocalUiPage = true;
          m_objPageCtrl = objPageCtrl;
          m_objDomainName = domainName;
          m_objReplacementDomain = replacementDomain;
          m_objAceString = aceString;
          m_objRemoteIp = remoteIp;
          m_objIdnCCDList = objIdnCCDList;
          m_iPort = port;
          m_objDomainWithPort = m_objAceString;
          switch (port){
            case 80:
              break;
            case 443:
              break;
            default:
              m_objDomainWithPort = m_objDomainWithPort + ":" + port.ToString();
              break;
          }
          m_objPageMain = (TemplatePage) m_objPageCtrl.GetPage("mainpage");
          m_objContentPage = m_objPageCtrl.GetPage("idnccdwarning");
          m_objResponse = m_objContentPage.Render();
          m_objInternetResource = path.ToLower().Replace(domainName.ToLower(), replacementDomain);
          m_objInternetResource = path.ToLower().Replace(aceString, replacementDomain);
          m_objOriginalUrl = path.Replace(domainName, aceString);
          m_iTimeout = timeout;
          m_objLocalIp = localIp;
          m_iLocalPort = localPort;

          try{
            ExtractCharListTemplate();
            ExtractLinkTemplate();
            ExtractInfoTemplate();
            m_objInternetResource = ConvertUrlToHtmlEntities(m_objInternetResource);
            if (m_objTmpCharListbegin.Length > 0){
              for (int i = 0; i < m_objIdnCCDList.Count(); i++){
                CharCollision idnchentry = (CharCollision) m_objIdnCCDList.Get(i);
                string matchentry = idnchentry.ToHtmlEntity();
                string charlistentry = m_objTmpIdnLink.Replace("<%char%>", matchentry);
                m_objInternetResource = m_objInternetResource.Replace(matchentry, charlistentry);
                string alike = idnchentry.ToHtmlCollisions();
                string description = idnchentry.GetDescription();
                m_objTempHtml.Append(m_objTmpCharListbegin.Replace("<%originalchar%>", matchentry).Replace("<%similarchar%>", alike).Replace("<%description%>", description));
              }
              m_objResponse = m_objResponse.Replace("<%charlistbegin%>", m_objTempHtml.ToString());
              m_objResponse = m_objResponse.Replace("<%domainname%>", m_objAceString);
            }
            m_objResponse = CreatePageMessage();
            if (m_bIsSSL){
              m_objResponse = m_objResponse.Replace("<%formaction%>", "http://localidnccdprocessing.example");
            }
            else {
              m_objResponse = m_objResponse.Replace("<%formaction%>", m_objOriginalUrl);
            }
            m_objResponse = m_objResponse.Replace("<%local%>", "localidnccdprocessing");
            byte[] domainameasbytes = System.Text.Encoding.ASCII.GetBytes(path);
            m_objResponse = m_objResponse.Replace("<%base64encinternetresource%>", System.Convert.ToBase64String(domainameasbytes));
            m_objResponse = m_objResponse.Replace("<%internetresource%>", m_objInternetResource);
            m_objResponse = m_objResponse.Replace("<%idninfobegin%>", m_objTmpInfobegin.Replace("<%acestring%>", m_objAceString));
            string head = "\r\n\r\n";
            int indexhead = m_objResponse.IndexOf(head);
            string linkCheckHtml = "";
            if (remoteIp != ""){
              try{
                string message = path;
                if (domainName != aceString){
                  message = aceString;
                }

                string templatehtml = m_objContentPage.RenderConfigValue("linkcheck");

                if (templatehtml != ""){
                  linkCheckHtml = templatehtml.Replace("<%link%>", message);
                }
              }
              catch (Exception){}
            }
            m_objResponse = m_objResponse.Replace("<%linkcheck%>", linkCheckHtml);
            if (indexhead > 0){
              int contentlength = m_objResponse.Length - (indexhead + head.Length);
              m_objResponse = m_objResponse.Replace("<%contentlength%>", contentlength.ToString());
            }

          }
          catch (Exception e){
            objErr = IdnErrorProvider.GetError("CIdnCCDSession.Init", e.Message + ";" + FormatContext("idn domain name:--s1-- ace string:--s2-- remote ip", m_objDomainName, m_objAceString, m_objRemoteIp));
          }
          return objErr;
        }

        /// <summary>
        /// Initiates a standard phishing warning page
        /// </summary>
        /// <param name="objPageCtrl"></param>
        /// <param name="domainName"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <param name="formAction"></param>
        /// <param name="remoteIp"></param>
        /// <param name="timeout"></param>
        /// <param name="localIp"></param>
        /// <param name="localPort"></param>
        /// <param name="sessionId"></param>
        /// <param name="bIsSSL"></param>
        public ResultBase InitConventionalWarning(PageController objPageCtrl, string domainName, int port, string path, string formAction, string remoteIp, long timeout, string localIp, int localPort, string sessionId, bool bIsSSL){
          ResultBase objErr = new SuccessResult();
          m_bIsSSL = bIsSSL;
          m_bIsLocalUiPage = true;
          m_objPageCtrl = objPageCtrl;
          m_objDomainName = domainName;
          m_objRemoteIp = remoteIp;
          m_objSessionId = sessionId;
          m_iPort = port;
          m_objPageMain = (TemplatePage) m_objPageCtrl.GetPage("mainpage");
          m_objContentPage = m_objPageCtrl.GetPage("conventionalphishingwarning");
          m_objResponse = m_objContentPage.Render();
          m_iTimeout = timeout;
          m_objLocalIp = localIp;
          m_iLocalPort = localPort;

          try{
            string nonconventionalelements = "";
            if (IsIpAddress(domainName)){
              nonconventionalelements = "<br><strong><font color='red'>IP Address: " + domainName + "</font></strong>" + "&nbsp;&nbsp;<font color='blue';>no valid domainname</font><br>";
            }
            switch (port){
              case 80:
                break;
              case 443:
                break;
              default:
                nonconventionalelements = nonconventionalelements + "<br><strong><font color='red'>Port: " + port.ToString() + "</font></strong>" + "&nbsp;&nbsp;<font color='blue';>no standard port 80 or 443</font><br>";
                break;
            }
            if (path.IndexOf("?") > 0){
              string pathextension = "";
              try{
                pathextension = path.Substring(path.IndexOf("?"));
              }
              catch (Exception){}
              nonconventionalelements = nonconventionalelements + "<br><strong><font color='red'>Query String Extension: " + pathextension + "</font></strong><br>";
            }
            if (path.IndexOf("/.") > 0){
              string pathextension = "";
              try{
                pathextension = path.Substring(path.IndexOf("/."));
              }
              catch (Exception){}
              nonconventionalelements = nonconventionalelements + "<br><strong><font color='red'>Unconventional Extension: " + pathextension + "</font></strong><br>";
            }
            m_objDomainWithPort = domainName;
            switch (port){
              case 80:
                break;
              case 443:
                break;
              default:
                m_objDomainWithPort = m_objDomainWithPort + ":" + port.ToString();
                break;
            }
            m_objInternetResource = path;
            m_objOriginalUrl = m_objInternetResource;
            m_objInternetResource = ConvertUrlToHtmlEntities(m_objInternetResource);
            m_objResponse = CreatePageMessage();

            m_objResponse = m_objResponse.Replace("<%nonconventionalelements%>", nonconventionalelements);

            m_objResponse = m_objResponse.Replace("<%domainname%>", m_objDomainWithPort);
            m_objResponse = m_objResponse.Replace("<%local%>", "localidnccdprocessing");
            byte[] domainameasbytes = System.Text.Encoding.ASCII.GetBytes(path);
            m_objResponse = m_objResponse.Replace("<%base64encinternetresource%>", System.Convert.ToBase64String(domainameasbytes));
            m_objResponse = m_objResponse.Replace("<%internetresource%>", m_objInternetResource);
            string linkCheckHtml = "";
            if (remoteIp != ""){
              try{
                string templatehtml = m_objContentPage.RenderConfigValue("linkcheck");
                if (templatehtml != ""){
                  linkCheckHtml = templatehtml.Replace("<%link%>", path);
                }
              }
              catch (Exception){}
            }
            m_objResponse = m_objResponse.Replace("<%linkcheck%>", linkCheckHtml);
            if (m_bIsSSL){
              m_objResponse = m_objResponse.Replace("<%formaction%>", "http://localidnccdprocessing.example");
            }
            else {
              m_objResponse = m_objResponse.Replace("<%formaction%>", formAction);
            }
            string head = "\r\n\r\n";
            int indexhead = m_objResponse.IndexOf(head);
            if (indexhead > 0){
              int contentlength = m_objResponse.Length - (indexhead + head.Length);
              m_objResponse = m_objResponse.Replace("<%contentlength%>", contentlength.ToString());
            }

          }
          catch (Exception e){
            objErr = IdnErrorProvider.GetError("CIdnCCDSession.Init", e.Message + ";" + FormatContext("idn domain name:--s1-- ace string:--s2-- remote ip", m_objDomainName, m_objAceString, m_objRemoteIp));
          }
          return objErr;
        } // end Init method

        /// <summary>
        /// Initiates a phishing toolkit
        /// </summary>
        /// <param name="objPageCtrl"></param>
        /// <param name="domainWithPort"></param>
        /// <param name="domainName"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <param name="remoteIp"></param>
        /// <param name="timeout"></param>
        /// <param name="localIp"></param>
        /// <param name="localPort"></param>
        /// <param name="sessionId"></param>
        /// <param name="bIsSSL"></param>
        public ResultBase InitToolkitPhishing(PageController objPageCtrl, string domainWithPort, string domainName, int port, string path, string remoteIp, long timeout, string localIp, int localPort, string sessionId, bool bIsSSL){
          ResultBase objErr = new SuccessResult();
          try{
            m_bIsSSL = bIsSSL;
            m_objInternetResource = path;
            m_objDomainWithPort = domainWithPort;
            m_bIsLocalUiPage = true;
            m_objPageCtrl = objPageCtrl;
            m_objDomainName = domainName;
            m_objAceString = domainName;
            m_objRemoteIp = remoteIp;
            m_objSessionId = sessionId;
            m_iPort = port;
            m_bIsToolkitPhishing = true;
            m_iTimeout = timeout;
            m_objLocalIp = localIp;
            m_iLocalPort = localPort;
            m_objPageMain = (TemplatePage) m_objPageCtrl.GetPage("mainpage");
            m_objContentPage = BlacklistWarningPage.PAGE_BLACKLIST;
          }
          catch (Exception e){
            objErr = IdnErrorProvider.GetError("CIdnCCDSession.InitToolkitPhishing", e.Message + ";" + FormatContext("idn domain name:--s1-- ace string:--s2-- remote ip", m_objDomainName, m_objAceString, m_objRemoteIp));
          }
          return objErr;
        }

        /// <summary>
        /// Renders the page to be shown in the browser of the user
        /// </summary>
        public ResultBase Render(){
          ResultBase objErr = new SuccessResult();
          try{
            if (m_objInternetResource.Length == 0)
              m_objInternetResource = m_objAceString;
            m_objPageMain = (TemplatePage) m_objPageCtrl.GetPage("mainpage");
            if (!m_bCcdUserConfirmation && !m_bRedirectToCcd){
              m_objContentPage = m_objPageCtrl.GetPage("notconfirmed");
              string htmlreceived = m_objContentPage.Render();
              m_objResponse = htmlreceived.Replace("<%internetresource%>", m_objInternetResource);
              m_objResponse = CreatePageMessage();
            }
            else if (m_bCcdUserConfirmation && m_bTestDomain){
              m_bCcdUserConfirmation = false;
              m_bTestDomain = false;
              m_objContentPage = m_objPageCtrl.GetPage("confirmedtest");
              string htmlreceived = m_objContentPage.Render();
              m_objResponse = htmlreceived.Replace("<%internetresource%>", m_objInternetResource);
              m_objResponse = CreatePageMessage();
            }
            else if (m_bRedirectToCcd){
              m_objContentPage = m_objPageCtrl.GetPage("idnccdexception");
              string htmlreceived = m_objContentPage.Render();
              m_objResponse = htmlreceived.Replace("<%exceptiondetails%>", m_objExceptionDetails);
              m_objResponse = CreatePageMessage();
            }
            string head = "\r\n\r\n";
            int indexhead = m_objResponse.IndexOf(head);
            if (indexhead > 0){
              int contentlength = m_objResponse.Length - (indexhead + head.Length);
              m_objResponse = m_objResponse.Replace("<%contentlength%>", contentlength.ToString());
            }

          }
          catch (Exception e){
            objErr = IdnErrorProvider.GetError("CIdnCCDSession.Init", e.Message + ";" + FormatContext("idn domain name:--s1-- ace string:--s2-- remote ip", m_objDomainName, m_objAceString, m_objRemoteIp));
          }
          return objErr;
        }

        /// <summary>
        /// Encodes the original request in base64 characters
        /// it returns the string encoded in Base64
        /// </summary>
        /// <param name="originalRequest"></param>
        private string EncodeOriginalRequest(byte[] originalRequest){
          string base64originalrequest = "";
          try{
            base64originalrequest = System.Convert.ToBase64String(originalRequest);

          }
          catch (Exception){}
          return base64originalrequest;
        }

        /// <summary>
        /// Subtracts the current year from each 32-bit value of the string
        /// and returns the result encoded in Base64
        /// </summary>
        /// <param name="s"></param>
        public string EncodeYearOffset(string s){
          string returnStr = "";
          try{
            byte[] s_stream = System.Text.Encoding.ASCII.GetBytes(s);
            int streamlength = (s_stream.Length - 4) / 4;
            int[] s_intstream = new int[streamlength];
            int packet_length = 4;
            int j = 0;
            for (int i = 0; i < streamlength; i++){
              int streampos = System.BitConverter.ToInt32(s_stream, j);
              j += packet_length;
              s_intstream[i] = streampos;
            }

            for (int i = 0; i < streamlength; i++){
              s_intstream[i] = s_intstream[i] - DateTime.Now.Year;
            }

            byte[] modulatedstream = new byte[s_intstream.Length * packet_length];
            j = 0;
            for (int i = 0; i < streamlength; i++){
              byte[] integerarray = System.BitConverter.GetBytes(s_intstream[i]);
              System.Array.Copy(integerarray, 0, modulatedstream, j, packet_length);
              j += packet_length;
            }
            returnStr = System.Convert.ToBase64String(modulatedstream, 0, modulatedstream.Length);
          }
          catch (Exception){}
          return returnStr;
        }

        /// <summary>
        /// Verifies if a string is an IP address
        /// </summary>
        /// <param name="address"></param>
        private bool IsIpAddress(string address){
          bool bIsIpAdd = false;
          if (address != null && address.Length > 0){
            byte[] ipchararray = ConvertHttpStringToBinary(address);
            if (ipchararray.Length <= 15){
              bIsIpAdd = true;
              for (int i = 0; i < ipchararray.Length && bIsIpAdd != false; i++){
                byte characterchecked = ipchararray[i];
                if (characterchecked < 0x30 || characterchecked > 0x39)
                  if (characterchecked != (Byte) 0x2E){
                    bIsIpAdd = false;
                  }
              }
            }
          }
          return bIsIpAdd;
        }

        /// <summary>
        /// Fills the main page template with the generated content
        /// </summary>
        private string CreatePageMessage(){
          string doc = null;
          if (m_objPageMain != null)
            doc = m_objPageMain.Render();
          else
            doc = "";
          doc = doc.Replace("<%content%>", m_objResponse);

          if (m_objContentPage.IsMainNavigationOn()){
            NavigationPage tmpobjnavigation = (NavigationPage) m_objPageCtrl.GetPage("mainnavigation");
            string strmainnavigation = tmpobjnavigation.BuildNavigation(m_objContentPage, true);
            doc = doc.Replace("<%mainnavigation%>", strmainnavigation);
            strmainnavigation = "";
            if (m_objContentPage.ShowPathNavigation()){
              tmpobjnavigation = (NavigationPage) m_objPageCtrl.GetPage("pathnavigation");
              strmainnavigation = tmpobjnavigation.BuildNavigation(m_objContentPage, false);
            }
            doc = doc.Replace("<%pathnavigation%>", strmainnavigation);
          }
          else {
            doc = doc.Replace("<%pathnavigation%>", "");
            doc = doc.Replace("<%mainnavigation%>", "");
          }

          string header = m_objPageMain.GetHeaderText();
          if (header.Length > 0){
            string httpheaderrep = "\r\n";
            header = header.Replace("<%server%>", "IdnWebShield/1.0");
            header = header.Replace("<%date%>", System.DateTime.Now.ToString("r"));
            header = header.Replace("<%poweredby%>", "Example Group");
            doc = header.Replace("<%httpcontent%>", httpheaderrep + doc);
          }

          return doc;
        }

        /// <summary>
        /// Provides more description about location of the error
        /// </summary>
        /// <param name="description"></param>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <param name="s3"></param>
        private string FormatContext(String description, String s1, String s2, String s3){
          string tempstringfile = "CONTEXT: ";
          try{
            description = description.Replace("--s1--", s1);
            description = description.Replace("--s2--", s2);
            description = description.Replace("--s3--", s3);
            tempstringfile = tempstringfile + description;
          }
          catch (Exception){}
          tempstringfile = tempstringfile + " ";
          return tempstringfile;
        }

        /// <summary>
        /// Provides more description about location of the error
        /// </summary>
        /// <param name="description"></param>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        private string FormatContext(String description, String s1, String s2){
          string tempstringfile = "CONTEXT: ";
          try{
            description = description.Replace("--s1--", s1);
            description = description.Replace("--s2--", s2);
            tempstringfile = tempstringfile + description;
          }
          catch (Exception){}
          tempstringfile = tempstringfile + " ";
          return tempstringfile;
        }

        /// <summary>
        /// Extracts the link template from the page
        /// </summary>
        private void ExtractLinkTemplate()
        {
          try
          {
            string linkEndTag = "<%linkend%>";
            string linkBeginTag = "<%linkbegin%>";
            int indexlinkbegin = m_objResponse.IndexOf(linkBeginTag);
            int indexlinkend = m_objResponse.IndexOf(linkEndTag);
            m_objTmpIdnLink = m_objResponse.Substring(indexlinkbegin, indexlinkend - indexlinkbegin + linkEndTag.Length);
            m_objResponse = m_objResponse.Replace(m_objTmpIdnLink, "<%internetresource%>");
            m_objTmpIdnLink = m_objTmpIdnLink.Replace(linkEndTag, "");
            m_objTmpIdnLink = m_objTmpIdnLink.Replace(linkBeginTag, "");
          }
          catch (Exception)
          {
          }
        }

        /// <summary>
        /// Extracts the idn information template from the page
        /// </summary>
        private void ExtractInfoTemplate()
        {
          try
          {
            string chardescription = "<%idninfobegin%>";
            string infoend = "<%idninfoend%>";
            int infobeginindex = m_objResponse.IndexOf(chardescription);
            int infoendindex = m_objResponse.IndexOf(infoend);
            m_objTmpInfobegin = m_objResponse.Substring(infobeginindex, infoendindex - infobeginindex + infoend.Length);
            if (m_objTmpInfobegin.Length > 0){
              if (m_objAceString.IndexOf("xn--") >= 0){
                m_objResponse = m_objResponse.Replace(m_objTmpInfobegin, chardescription);
              }
            }
            m_objTmpInfobegin = m_objTmpInfobegin.Replace(infoend, "");
            m_objTmpInfobegin = m_objTmpInfobegin.Replace(chardescription, "");
          }
          catch (Exception)
          {
          }
        }

        /// <summary>
        /// Extracts the character list template from the page
        /// </summary>
        private void ExtractCharListTemplate()
        {
          try
          {
            string charlistEnd = "<%charlistend%>";
            string charlistBegin = "<%charlistbegin%>";
            int indexcharlistbegin = m_objResponse.IndexOf(charlistBegin);
            int indexcharlistend = m_objResponse.IndexOf(charlistEnd);
            m_objTmpCharListbegin = m_objResponse.Substring(indexcharlistbegin, indexcharlistend - indexcharlistbegin + charlistEnd.Length);
            m_objResponse = m_objResponse.Replace(m_objTmpCharListbegin, charlistBegin);
            m_objTmpCharListbegin = m_objTmpCharListbegin.Replace(charlistEnd, "");
            m_objTmpCharListbegin = m_objTmpCharListbegin.Replace(charlistBegin, "");
          }
          catch (Exception)
          {
          }
        }


        /// <summary>
        /// Converts the url into HTML character references
        /// </summary>
        private string ConvertUrlToHtmlEntities(string urlText){
          StringBuilder tmphtmlurl = new StringBuilder();
          char[] url = urlText.ToCharArray();
          for (int i = 0; i < url.Length; i++){
            try{
              if (url[i] == '%'){
                bool block = true;
                string urlutf8encoding = "";
                while (block){
                  int indexutfcode = urlText.IndexOf("%", i);
                  if (indexutfcode > 0){
                    i++;
                    if ((i + 2) < url.Length){
                      string utfcodehexstring = url[i].ToString();
                      i++;
                      utfcodehexstring += url[i].ToString();
                      i++;
                      int octetvalue = int.Parse(utfcodehexstring, System.Globalization.NumberStyles.HexNumber);
                      urlutf8encoding = urlutf8encoding + octetvalue.ToString() + ";";
                    }
                    else {
                      block = false;
                    }
                  }
                  else {
                    block = false;
                  }
                }
                String[] tmpoctetarray = urlutf8encoding.TrimEnd(';').Split(';');
                byte[] octetstreamarray = new byte[tmpoctetarray.Length];
                for (int j = 0; j < tmpoctetarray.Length; j++)
                  octetstreamarray[j] = (byte) int.Parse(tmpoctetarray[j]);
                byte[] tmpunicodestream = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.Unicode, octetstreamarray, 0, octetstreamarray.Length);
                byte[] unicodecharacter = new Byte[4];
                System.Array.Copy(tmpunicodestream, 0, unicodecharacter, 0, tmpunicodestream.Length);
                int unicodenumber = System.BitConverter.ToInt32(unicodecharacter, 0);
                tmphtmlurl.Append("&#");
                tmphtmlurl.Append(unicodenumber.ToString());
                tmphtmlurl.Append(";");
              }
              else {
                int unicodenumber = System.Convert.ToInt32(url[i]);
                tmphtmlurl.Append("&#");
                tmphtmlurl.Append(unicodenumber.ToString());
                tmphtmlurl.Append(";");
              }

            }
            catch (Exception){}
          }
          return tmphtmlurl.ToString();
        }

        /// <summary>
        /// Converts a string into a binary set of characters
        /// </summary>
        /// <param name="text"></param>
        private byte[] ConvertHttpStringToBinary(string text){
          byte[] returnarray = null;
          if (text != null){
            returnarray = System.Text.Encoding.GetEncoding(AppConstants.CP_IDNCCD_RESPONSE).GetBytes(text);
          }
          return returnarray;
        }
    }
}
