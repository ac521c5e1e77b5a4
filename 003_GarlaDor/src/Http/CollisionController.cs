using System;
using System.Text;
using GarlaDor.Configuration;
using GarlaDor.Common;
using GarlaDor.Pages;
using System.Net.Sockets;
using GarlaDor.Dns;
using GarlaDor.DynamicConfig;
using System.Drawing.Imaging;

namespace GarlaDor.Http
{
    public class CollisionController : IXmlDataSetLoader
    {
        public UpdateController UpdateService = null;
        public PageController PageCtrl = null;
        public StringTable ConfigValues = null;
        public static CollisionController OBJ_CTRL = null;
        public string ProtocolName = "";
        private bool collisionDetectionEnabled = false;
        private bool trustDetectionEnabled = false;
        private SessionController sessionController = null;
        private TrustController trustController = null;
        private int sessionTimeout = 120;
        private string testDomainPrefix = "";
        private string testDomainSuffix = "";

        public CollisionController()
        {
            PageCtrl = new PageController();
        }

        public static void SET_Instance(CollisionController objInstance)
        {
            OBJ_CTRL = objInstance;
        }

        public static CollisionController GET_Instance()
        {
            return OBJ_CTRL;
        }

        public XmlParser CreateXmlBuilder()
        {
            XmlParser objDomConfig = new XmlParser();
            objDomConfig.AddBaseNode("IdnCCDconfigs");
            objDomConfig.AddPrimaryKey("IdnCCDconfig", "name");
            objDomConfig.AddKeyValueNode("properties", "property");
            return objDomConfig;
        }

        public bool IsTrusted(string domain, string localIp, string remoteIp)
        {
            bool bRet = false;
            try
            {
                TrustController objTrustCtrl = this.trustController;

                if (remoteIp.Equals(localIp))
                {
                    remoteIp = "local";
                }
                if (objTrustCtrl.CheckTrust(remoteIp, domain) == true)
                {
                    bRet = true;
                }
            }
            catch (Exception)
            {
            }
            return (bRet);
        }

        public IdnCharCollisions GetCharCollisionStore() 
        {
            return (sessionController.GetCharCollisionStore() );
        }

        public ResultBase LoadConfig(string fileName)
        {
            ResultBase objRet = new SuccessResult();
            ErrorList objErrs = new ErrorList();
            ResultBase objRetTmp = null;


            objRetTmp = ParseXml(fileName, (CreateXmlBuilder()));

            if (objRetTmp.IsValid() == true)
            {
                objRetTmp = Initialize();
            }

            if (objRetTmp.IsValid() == false)
            {
                objErrs.Add(objRetTmp.Error());
            }

            if (objErrs.Count() > 0)
            {
                objRet = new ErrorList(objErrs);
            }

            return (objRet);
        }

        public IdnCcdSession ProcessConfirmation(byte[] request, string remoteIp)
        {
            IdnCcdSession objIdnCCDConfirmsRet = null;

            try
            {
                StringTable objCCDStrs = this.ExtractQueryStringsFromRequest(request);
                string strRequest = this.ConvertBinaryToString(request);							
                bool bIsRestart = false;
                bool bIsMagic = false;
                bool bIsTrusted = false;
                StringBuilder objProp = new StringBuilder();
                string strSess = "";

                if (objCCDStrs.Contains("httpskey") == true)
                {
                    objProp.Append(objCCDStrs.Get("httpskey"));
                    strSess = objProp.ToString();                    
                }
                else
                {
                    objProp.Append(objCCDStrs.Get("txt_idnccd_domainname"));
                    objProp.Append(remoteIp);
                    strSess = objProp.ToString();

                    strSess = strSess.Replace("%3a", ":");
                    strSess = strSess.Replace("%3A", ":");

                    byte[] buf = this.ConvertStringToBinary(strSess);
                    strSess = Convert.ToBase64String(buf);
                }

                objIdnCCDConfirmsRet = sessionController.GetSession(strSess);

                if (objIdnCCDConfirmsRet == null)
                {
                    objIdnCCDConfirmsRet = new IdnCcdSession();
                    objIdnCCDConfirmsRet.SetPageController(this.PageCtrl);
                    objIdnCCDConfirmsRet.SetException("A server timeout occured on processing the zx428.");
                }
                else
                {
                    if (objCCDStrs.Contains("txt_idnccd_command"))
                    {
                        objIdnCCDConfirmsRet.SetSourceUrl("?" + strRequest);

                        if (objCCDStrs.Get("txt_idnccd_command").Equals("confirm"))
                        {
                            bIsMagic = true;
                        }

                        string strVal = objCCDStrs.Get("chk_idnccd_trust");

                        if (strVal.Length > 0)
                        {
                            if (strVal.Equals("trust"))
                            {
                                bIsTrusted = true;

                            }
                            
                        }

						if(bIsTrusted && trustDetectionEnabled)
						{
							string strDomain = objIdnCCDConfirmsRet.GetAceString();
							if(strDomain == null || strDomain == "")
							{
								strDomain = objIdnCCDConfirmsRet.GetDomainWithPort();					
							}
							trustController.QueueTrust(remoteIp, strDomain);
						}

                        if (bIsMagic == false) 
                        {
                            sessionController.Clear(strSess);
                            objIdnCCDConfirmsRet.SetConfirmed(bIsMagic);
                        }
                        else
                        {
                            //we just want to restart it if its a magic
                            if (bIsRestart)
                            {
                                objIdnCCDConfirmsRet.SetTestDomain(bIsRestart);
                            }

                            objIdnCCDConfirmsRet.SetConfirmed(bIsMagic);
                        }

                        objIdnCCDConfirmsRet.Render();
                    }
                }
            }
            catch (Exception e)
            {
                IdnErrorProvider.GetError("CIdnCharCollisionDetectionProtocol.ProcessIdnCCDConfirmation", e.Message + ";" + this.FormatContext("remote ip:--s1--", remoteIp, ""));
                objIdnCCDConfirmsRet = new IdnCcdSession();
                objIdnCCDConfirmsRet.SetPageController(this.PageCtrl);
                objIdnCCDConfirmsRet.SetException(e.Message);
            }
            return (objIdnCCDConfirmsRet);
        }

        public StringTable ExtractQueryStringsFromRequest(byte[] request)
        {
            StringTable objRet = new StringTable();
            
            try
            {
                string strRequest = this.ConvertBinaryToString(request);
                int lstart, lend;
                string lget;
				int qsIndex, qsEnd;

                if (strRequest.ToLower().IndexOf("get") >= 0)
                {
                    qsIndex = strRequest.IndexOf("?");
                    qsEnd = strRequest.ToLower().IndexOf(" http", qsIndex);
                    strRequest = strRequest.Substring(qsIndex+1, qsEnd - qsIndex);
                    strRequest = strRequest.Trim();

                }
                else
                {
                    lget = "\r\n\r\n";

                    lstart = strRequest.IndexOf(lget);
                    lend = lstart + lget.Length;

                    strRequest = strRequest.Substring(lend, strRequest.Length - lend);

                    strRequest = strRequest.Trim();

                    strRequest = strRequest.Replace("\n", "");
                    strRequest = strRequest.Replace("\r", "");
                }

                string[] pairs = strRequest.Split('&');
                string[] kvs;

                //store the strings separately
                foreach (string s in pairs)
                {
                    kvs = s.Split(new char[] { '=' }, 2);	// base64 values (httpskey) end with '='
                    objRet.Add(kvs[0].ToLower(), kvs[1]);
                }
            }
            catch (Exception)
            {
            }
            return (objRet);
        }

        public IdnCcdSession ProcessConfirmationWithSession(byte[] request, string remoteIp)
        {
            IdnCcdSession oIdnCCDConfirmsRet = null;

            try
            {
                StringTable oCCDStrs = this.ExtractQueryStringsFromRequest(request);
                string strRequest = this.ConvertBinaryToString(request);

                bool bIsRestart = false;

                if (strRequest.IndexOf(this.testDomainPrefix) >= 0 && strRequest.IndexOf(this.testDomainSuffix) >= 0)
                {
                    bIsRestart = true;
                }

                bool bIsMagic = false;
                bool bIsTrusted = false;
                StringBuilder pro = new StringBuilder();

                if (oCCDStrs.Contains("txt_session_prefix"))
                {
                    pro.Append(oCCDStrs.Get("txt_session_prefix"));
                }

                pro.Append(oCCDStrs.Get("txt_idnccd_domainname"));
                pro.Append(remoteIp);
                string strSess = pro.ToString();

                strSess = strSess.Replace("%3a", ":");
                strSess = strSess.Replace("%3A", ":");

                byte[] buf = this.ConvertStringToBinary(strSess);
                strSess = Convert.ToBase64String(buf);

                oIdnCCDConfirmsRet = sessionController.GetSession(strSess);

                if (oIdnCCDConfirmsRet == null)
                {
                    oIdnCCDConfirmsRet = new IdnCcdSession();
                    oIdnCCDConfirmsRet.SetPageController(this.PageCtrl);
                    oIdnCCDConfirmsRet.SetException("A server timeout occured on processing the zx428.");
                }
                else
                {

                    oIdnCCDConfirmsRet.SetSourceUrl("?" + strRequest);

                    if (oCCDStrs.Get("txt_idnccd_command").Equals("confirm"))
                    {
                        bIsMagic = true;
                    }
                    else if (oCCDStrs.Get("txt_idnccd_command").Equals("deletehostsentry"))
                    {
                        bIsMagic = true;
                        oIdnCCDConfirmsRet.EnableLookup();
                    }
                    else if (oCCDStrs.Get("txt_idnccd_command").Equals("continuewithhostsentry"))
                    {
                        bIsMagic = true;
                        oIdnCCDConfirmsRet.DisableLookup();
                    }

                    bool bDisablePT = false;
                    if (oCCDStrs.Contains("chk_disable_pt") && oCCDStrs.Get("chk_disable_pt") == "0")
                    {
                        bDisablePT = true;
                    }

                    string strVal = oCCDStrs.Get("chk_idnccd_trust");

                    if (strVal.Length > 0)
                    {
                        if (strVal.Equals("trust"))
                        {
                            bIsTrusted = true;

                        }

                    }

                    if (bDisablePT) 
                    {
                        BlacklistManager objPhi = BlacklistManager.GET_Instance();
                        objPhi.Disable();
                    }

                    if(bIsTrusted && trustDetectionEnabled)
                    {
                        string strDomain = oIdnCCDConfirmsRet.GetAceString();
                        if(strDomain == null || strDomain == "")
                        {
                            strDomain = oIdnCCDConfirmsRet.GetDomainWithPort();					
                        }
                        trustController.QueueTrust(remoteIp, strDomain);
                    }


                    if (bIsMagic == false) 
                    {
                        sessionController.Clear(strSess);
                        oIdnCCDConfirmsRet.SetConfirmed(bIsMagic);
                    }
                    else
                    {
                        //we just want to restart it if its a magic
                        if (bIsRestart)
                        {
                            oIdnCCDConfirmsRet.SetTestDomain(bIsRestart);
                        }

                        oIdnCCDConfirmsRet.SetConfirmed(bIsMagic);
                    }
                }
            }
            catch (Exception e)
            {
                IdnErrorProvider.GetError("CIdnCharCollisionDetectionProtocol.ProcessIdnCCDConfirmation", e.Message + ";" + this.FormatContext("remote ip:--s1--", remoteIp, ""));
                oIdnCCDConfirmsRet = new IdnCcdSession();
                oIdnCCDConfirmsRet.SetPageController(this.PageCtrl);
                oIdnCCDConfirmsRet.SetException(e.Message);
            }

            oIdnCCDConfirmsRet.Render();
            return (oIdnCCDConfirmsRet);
        }

        public IdnCcdSession DetectIdnCollision(string domainName, string aceString, string collisionChars, string request, int port, string remoteIp, string localIp, int localPort, bool bIsSSL)
        {
            IdnCcdSession objSession = null;
            ResultBase objRet = new SuccessResult();

            if (remoteIp.Equals(localIp))
            {
                remoteIp = "local";
            }

            //see if we have already received this site
            if(domainName != null && remoteIp != null && aceString != null) 
            {
				bool bIsTrust = false;
				if(trustDetectionEnabled && trustController.CheckTrust(remoteIp, aceString) == true)
				{
					bIsTrust = true;
				}

                if (domainName.Length > 0 && remoteIp.Length > 0 && aceString.Length > 0 && !bIsTrust) 
                {
                    try
                    {
                        StringBuilder query = new StringBuilder();
                        query.Append(aceString);
                        query.Append(remoteIp);
                        string session = query.ToString();
                        byte[] binary = this.ConvertStringToBinary(session);
                        session = Convert.ToBase64String(binary);

                        objSession = sessionController.GetSession(session);

                        if (objSession == null || objSession.IsConfirmed() == false)
                        {
                            //Generate a magic character for the suspicious domain name
                            string strMagic = collisionChars;

                            MessageList arr = new MessageList();

                            if(collisionChars.Length <= 0)
                            {
                                IdnConverter s = new IdnConverter();
                                byte[] arrLabel = this.ConvertStringToBinary(domainName);
                                arrLabel = s.process_requested_lable(0, arrLabel, (uint)arrLabel.Length);
                                strMagic = s.GetLabelString(arrLabel);
                            }

                            foreach (char c in strMagic.ToCharArray())
                            {
                                Int32 charCode = Convert.ToInt32(c);
                                Int32 nIndex = -1;
                                if( (nIndex = sessionController.FindIndex(charCode)) >= 0 )
                                {
                                    arr.Add(sessionController.GetCollision(nIndex));
                                }
                            }

                            if (arr.Count() > 0)
                            {
                                objSession = new IdnCcdSession();
                                this.sessionTimeout = DynamicFlagsConfig.CHECK_4_SESSION_TIMEOUT_UPDATE(this.sessionTimeout);
                                long timeout;

                                System.DateTime tm = DateTime.Now;
                                tm = tm.AddMinutes(this.sessionTimeout);

                                timeout = tm.Ticks;
                                objRet = objSession.InitIdnCharWarning(this.PageCtrl, strMagic, port, domainName, aceString, request, remoteIp, arr, timeout, localIp, localPort, session, bIsSSL);

                                if (objRet.IsValid() == true)
                                {
                                    sessionController.Add(session, objSession);

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objRet = IdnErrorProvider.GetError("CIdnCharCollisionDetectionProtocol.IdnCharCollisionDetected", ex.Message + ";" + this.FormatContext("received domain name:--s1-- ace string:--s2-- remote ip:--s3--", domainName, aceString, remoteIp));
                    }
                }
            }

            if (objRet.IsValid() == false)
            {
                objSession = null;
            }

            return (objSession);
        }

        public IdnCcdSession DetectPortCollision(string host, int port, string collisionChars, string request, string hostInfo, string remoteIp, string localIp, int localPort, string expectedAddress, bool bIsSSL)
        {
            IdnCcdSession objSession = null;
            ResultBase objRet = new SuccessResult();

            if (remoteIp.Equals(localIp))
            {
                remoteIp = "local";
            }

            //see if we have already received this site
            if (host != null && remoteIp != null) 
            {
                bool bIsTrust = false;

                if (!bIsTrust) 
                {
                    try
                    {
                        StringBuilder query = new StringBuilder();
                        if (port == 80 || port == 443)
                        {
                            query.Append(host);
                        }
                        else
                        {
                            query.Append(host + ":"+port.ToString());
                        }
                        query.Append(remoteIp);
                        string session = query.ToString();
                        byte[] binary = this.ConvertStringToBinary(session);
                        session = Convert.ToBase64String(binary);

                        objSession = sessionController.GetSession(session);

                        if (objSession == null || objSession.IsConfirmed() == false)
                        {
                            objSession = new IdnCcdSession();
                            this.sessionTimeout = DynamicFlagsConfig.CHECK_4_SESSION_TIMEOUT_UPDATE(this.sessionTimeout);
                            long timeout;

                            System.DateTime tm = DateTime.Now;
                            tm = tm.AddMinutes(this.sessionTimeout);

                            timeout = tm.Ticks;

                            objRet = objSession.InitAntiPharmingWarning(this.PageCtrl, host, port, request, hostInfo, remoteIp, timeout, localIp, localPort, session, expectedAddress, bIsSSL);

                            if (objRet.IsValid() == true)
                            {
                                sessionController.Add(session, objSession);												
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objRet = IdnErrorProvider.GetError("CIdnCharCollisionDetectionProtocol.IdnCharCollisionDetected", ex.Message + ";" + this.FormatContext("received domain name:--s1-- http rec:--s2-- remote port:--s3--", host, port.ToString(), remoteIp));
                    }
                }
            }

            if (objRet.IsValid() == false)
            {
                objSession = null;
            }

            return (objSession);
        }

        public IdnCcdSession DetectPhishingToolkit(string host, int port, string request, string remoteIp, string localIp, int localPort, bool bIsSSL)
        {
            IdnCcdSession objSession = null;
            ResultBase objRet = new SuccessResult();

            if (remoteIp.Equals(localIp))
            {
                remoteIp = "local";
            }

            //see if we have already received this site
            if (host != null && remoteIp != null) 
            {
                try
                {
                    string strDomain = host;

                    if(this.IsIpAddress(strDomain) == false) 
                    {
                        string[] strHostParts = host.Split('.');
                        if (strHostParts.Length >= 2) 
                        {
                            strDomain = strHostParts[strHostParts.Length - 2] + "." + strHostParts[strHostParts.Length - 1];
                        }
                    }

                    StringBuilder query = new StringBuilder();					
                    query.Append("PhishingToolkit");	

                    query.Append(strDomain);
                    
                    query.Append(remoteIp);
                    string session = query.ToString();
                    byte[] binary = this.ConvertStringToBinary(session);
                    session = Convert.ToBase64String(binary);

                    objSession = sessionController.GetSession(session);

                    if (objSession == null || objSession.IsConfirmed() == false)
                    {
                        objSession = new IdnCcdSession();
                        this.sessionTimeout = DynamicFlagsConfig.CHECK_4_SESSION_TIMEOUT_UPDATE(this.sessionTimeout);
                        long timeout;

                        System.DateTime tm = DateTime.Now;
                        tm = tm.AddMinutes(this.sessionTimeout);

                        timeout = tm.Ticks;

                        objRet = objSession.InitToolkitPhishing(this.PageCtrl, host, strDomain, port, request, remoteIp, timeout, localIp, localPort, session, bIsSSL);

                        if (objRet.IsValid() == true)
                        {
                            sessionController.Add(session, objSession);												
                        }
                    }
                }
                catch (Exception ex)
                {
                    objRet = IdnErrorProvider.GetError("CIdnCharCollisionDetectionProtocol.ProcessPhishingToolkit", ex.Message + ";" + this.FormatContext("received domain name:--s1-- http rec:--s2-- remote port:--s3--", host, port.ToString(), remoteIp));
                }
                
            }

            if (objRet.IsValid() == false)
            {
                objSession = null;
            }

            return (objSession);
        }

        private byte[] ConvertHttpStringToBinary(string text)
        {
            byte[] ret = null;
            if (text != null)
            {
              ret = System.Text.Encoding.UTF8.GetBytes(text);
            }
            return (ret);
        }

        private bool IsIpAddress(string host)
        {
            bool bIsIpAdd = false;
            if(host != null && host.Length > 0) 
            {
                byte[] ipchararray = this.ConvertHttpStringToBinary(host);
                if(ipchararray.Length <= 15) 
                {
                    bIsIpAdd = true;
                    for(int i=0; i<ipchararray.Length && bIsIpAdd != false; i++) 
                    {
                        byte characterchecked = ipchararray[i];
                        if(!((characterchecked >= 48 && characterchecked <=57) || (characterchecked == 46))) 
                        {
                            bIsIpAdd = false;
                        }
                    }
                }
            }
            return(bIsIpAdd);
        }

        public IdnCcdSession DetectCollisionByHost(string host, int port, string collisionChars, string request, string hostInfo, string remoteIp, string localIp, int localPort, bool bIsSSL)
        {
            IdnCcdSession objSession = null;
            ResultBase objRet = new SuccessResult();

            if (remoteIp.Equals(localIp))
            {
                remoteIp = "local";
            }

            //see if we have already received this site
            if (host != null && remoteIp != null) 
            {
                bool bIsTrust = false;
                if(this.trustDetectionEnabled)
                {
                    string strVal = host;					

                    switch(port) 
                    {
                        case 80:
                            break;
                        case 443:
                            break;
                        default:
                            strVal = host + ":" + port.ToString();
                            break;
                    }

                    if(this.trustController.CheckTrust(remoteIp, strVal) == true)
                    {
                        bIsTrust = true;
                    }
                }

                if (!bIsTrust) 
                {				
                    try
                    {
                        StringBuilder query = new StringBuilder();
                        if (port == 80)
                        {
                            query.Append(host);
                        }
                        else
                        {
                            query.Append(host + ":" + port.ToString());
                        }
                        query.Append(remoteIp);

                        string session = query.ToString();
                        byte[] binary = this.ConvertStringToBinary(session);
                        session = Convert.ToBase64String(binary);

                        objSession = sessionController.GetSession(session);

                        if (objSession == null || objSession.IsConfirmed() == false)
                        {
                            objSession = new IdnCcdSession();
                            this.sessionTimeout = DynamicFlagsConfig.CHECK_4_SESSION_TIMEOUT_UPDATE(this.sessionTimeout);
                            long timeout;

                            System.DateTime tm = DateTime.Now;
                            tm = tm.AddMinutes(this.sessionTimeout);

                            timeout = tm.Ticks;

                            objRet = objSession.InitConventionalWarning(this.PageCtrl, host, port, request, hostInfo, remoteIp, timeout, localIp, localPort, session, bIsSSL);

                            if (objRet.IsValid() == true)
                            {
                                sessionController.Add(session, objSession);												
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objRet = IdnErrorProvider.GetError("CIdnCharCollisionDetectionProtocol.IdnCharCollisionDetected", ex.Message + ";" + this.FormatContext("received domain name:--s1-- http rec:--s2-- remote port:--s3--", host, port.ToString(), remoteIp));
                    }
                }
            }

            if (objRet.IsValid() == false)
            {
                objSession = null;
            }

            return (objSession);
        }

        public ResultBase UpdateCharCollisions(int unicode, string description, StringTable objIdnCCdChars)
        {
            return(sessionController.UpdateCharCollisions(unicode, description, objIdnCCdChars));
        }

        public ResultBase DeleteCharCollisions(StringTable objIdnCCdChars)
        {
            return (sessionController.DeleteCharCollisions(objIdnCCdChars));
        }

        public ResultBase ReloadProtocol()
        {
            return (sessionController.ReloadProtocol());
        }

        public ResultBase DeleteIdnCCDTrusts(StringTable objIdnCCdTrusts) 
        {
            return (trustController.DeleteIdnCCDTrusts(objIdnCCdTrusts));
        }

		public ResultBase AddIdnCCDTrust(string remoteIp, string domain)
		{
			return (trustController.AddIdnCCDTrust(remoteIp, domain));
		}

        public IdnTrusts GetTrustConfig()
        {
            IdnTrusts objColl = new IdnTrusts();

            if (this.trustController != null)
            {
                objColl = this.trustController.GetTrustStore();
            }

            return (objColl);
        }

        public ResultBase ParseXmlString(string xml, IXmlDataSetLoader objXml2Ds)
        {
			return null;
        }

        public ResultBase ParseXml(string fileName, IXmlDataSetLoader objXml2Ds)
        {
           return objXml2Ds.ParseXml(fileName, this);
        }

        public void LoadFile(string protocolName, StringTable oStrColl)
        {
            ConfigValues = oStrColl;
            ProtocolName = protocolName;
        }

        public void Start()
        {
            if (this.collisionDetectionEnabled && this.sessionController != null) 
            {
                this.sessionController.Start();

                if (this.trustDetectionEnabled && this.trustController != null)
                {
                    this.trustController.Start();
                }
            }
        }

        public void Stop()
        {
            if (this.collisionDetectionEnabled && this.sessionController != null) 
            {
                this.sessionController.Stop();

                if (this.trustDetectionEnabled && this.trustController != null)
                {
                    this.trustController.Stop();
                }
            }
        }

        public ResultBase ValidateCollisions(ObjectDictionary objCollisions)
        {
            ResultBase objRet = new SuccessResult();
            ErrorList objErrs = new ErrorList();

            if (objErrs.Count() > 0)
            {
                objRet = new ErrorList(objErrs);
            }

            return (objRet);
        }

        public StringTable ParseRequest(string request)
        {
            StringTable oRet = new StringTable();

            try
            {
                string strRequest = request;
                int lstart, lend;
                string lget;
                int qsIndex, qsEnd;
                if (strRequest.ToLower().IndexOf("get") >= 0)
                {
                    qsIndex = strRequest.ToLower().IndexOf(" http/");
                    if (qsIndex > 0)
                    {
                        string strQs = strRequest.Substring(4, qsIndex - 4);
                        string[] segments = strQs.Split('/');

                        if (segments.Length > 0)
                        {
                            string strLastQs = segments[segments.Length - 1];

                            if (strLastQs.IndexOf(".gif") >= 0 ||
                                strLastQs.IndexOf(".jpg") >= 0 ||
                                strLastQs.IndexOf(".jpeg") >= 0 ||
                                strLastQs.IndexOf(".tif") >= 0 ||
                                strLastQs.IndexOf(".tiff") >= 0)
                            {
                                oRet.Add("getimage", strLastQs);
                            }
                        }

                    }

                    qsIndex = strRequest.IndexOf("?");
                    if (qsIndex > 0)
                    {

                        qsEnd = strRequest.ToLower().IndexOf(" http", qsIndex);
                        strRequest = strRequest.Substring(qsIndex + 1, qsEnd - qsIndex);

                        strRequest = strRequest.Trim();
                    }
                    else
                    {
                        strRequest = "";
                    }
                }
                else
                {
                    lget = "\r\n\r\n";

                    lstart = strRequest.IndexOf(lget);
                    lend = lstart + lget.Length;

                    strRequest = strRequest.Substring(lend, strRequest.Length - lend);

                    strRequest = strRequest.Trim();

                    strRequest = strRequest.Replace("\n", "");
                    strRequest = strRequest.Replace("\r", "");
                }

                string[] pairs = strRequest.Split('&');
                
                for (int qsCount = 0; qsCount < pairs.Length; qsCount++)
                {
                    if (pairs[qsCount].Length > 0)
                    {
                        string[] kvs = pairs[qsCount].Split('=');

                        if (kvs[0].Length > 0)
                        {
                            oRet.Add(kvs[0].ToLower(), kvs[1].Replace("+", " "));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return (oRet);
        }

        private int FindHeaderEnd(byte[] buffer, int start)
        {
            int i = -1;
            if(buffer != null) 
            {
                bool found = false;
                for(int pos = start; pos < buffer.Length && !found; pos++) 
                {
                    if(buffer[pos] == 13 && ((pos + 3) < buffer.Length) && buffer[pos + 1] == 10 && buffer[pos + 2] == 13 && buffer[pos + 3] == 10) 
                    {
                        i = pos;
                        found = true;
                    }
                }
            }
            return(i);
        }

        private byte[] ConvertStringToBinary(string text)
        {
            byte[] ret = null;
            if (text != null)
            {
                ret = System.Text.Encoding.UTF8.GetBytes(text);
            }
            return (ret);
        }

        private string ConvertBinaryToString(byte[] data)
        {
            string ret = "";
            if (data != null)
            {
                ret = Encoding.GetEncoding("iso-8859-1").GetString(data);
            }
            return (ret);
        }

        private string ConvertUtf8BinaryToString(byte[] data)
        {
            string ret = "";
            if (data != null)
            {
                ret = Encoding.UTF8.GetString(data);
            }
            return (ret);
        }

        public string GetIdnCcdConfig()
        {
            return ConfigValues.Get("idnccdconfig");
        }

        public ResultBase Initialize() 
        {
            ResultBase oRet = new SuccessResult();
            ErrorList oObErrs = new ErrorList();

            try 
            {
                string strVal = ConfigValues.Get("collisiondetection");

                if (strVal.ToUpper().Equals("ON"))
                {
                    collisionDetectionEnabled = true;
                }

				strVal = ConfigValues.Get("testdom_base");

				if(strVal != null && strVal != "")
				{
					string[] strDoms = strVal.Split('.');
					testDomainPrefix = strDoms[0];
					testDomainSuffix = strDoms[1];
				}
                
                strVal = ConfigValues.Get("trustdetection");

                if (strVal.ToUpper().Equals("ON"))
                {
                    trustDetectionEnabled = true;
                }
                
                if(collisionDetectionEnabled) 
                {
                    string txt_idnccdConfigs;
                    ResultBase oRetTmp = null;
                    UnicodeCollisionList oAccessList;

                    IdnCharCollisions objConfig = new IdnCharCollisions();

                    txt_idnccdConfigs = ConfigValues.Get("idnccdconfig");
                    oRetTmp = objConfig.LoadFile(txt_idnccdConfigs);

                    if (oRetTmp.IsValid() == false)
                    {
                        oObErrs.Add(oRetTmp.Error());
                    }
                    else
                    {
                        oAccessList = new UnicodeCollisionList();
                        objConfig.FillAccessList(oAccessList);
                        sessionController = new SessionController(this.ProtocolName, txt_idnccdConfigs, objConfig, oAccessList);

                        SessionController.SET_Instance(sessionController);
                    }
                }

                if(trustDetectionEnabled) 
                {
                    string txt_trustConfigs;
                    ResultBase oRetTmp = null;
                                        
                    IdnTrusts objTrusts = new IdnTrusts();
                    txt_trustConfigs = ConfigValues.Get("idntrustconfig");
                    oRetTmp = objTrusts.LoadTrusts(txt_trustConfigs);
                    trustController = new TrustController(objTrusts, txt_trustConfigs);
                    TrustController.SET_TrustCtrl(trustController);

                    if (oRetTmp.IsValid() == false)
                    {
                        oObErrs.Add(oRetTmp.Error());
                    }
                }

                UpdateService = UpdateController.GET_Instance();

                strVal = ConfigValues.Get("idnccdupdate");

                if (strVal != "" && strVal != null)
                {
                    ResultBase objRetTmp = UpdateService.Initialize(strVal);

                    if(objRetTmp.IsValid() == false) 
                    {
                        oObErrs.Add(objRetTmp.Error());
                    }
                }

                strVal = ConfigValues.Get("sessiontimeout");

                if (strVal != "" && strVal != null) 
                {
                    sessionTimeout = System.Int32.Parse(strVal);
                }

                strVal = ConfigValues.Get("idnccdpages");


                ResultBase oRetTmpIdnCC = PageCtrl.InitPages(strVal, this);

                if (!oRetTmpIdnCC.IsValid())
                {
                    oObErrs.Add(oRetTmpIdnCC.Error());
                }
                
            } 
            catch (Exception e) 
            {
                oObErrs.Add(ErrorCatalog.GetError("CIdnCharCollisionDetectionProtocol.Init", e.Message + ";" + this.FormatContext("IdnCCD Protocol:--s1--", this.ProtocolName, "")));
            }

            if (oObErrs.Count() > 0)
            {
                oRet = new ErrorList(oObErrs);
            }
            return (oRet);
        }

        private string FormatContext(string format, string s1, string s2)
        {
            string strRet = "CONTEXT: ";
            try
            {
                format = format.Replace("--s1--", s1);
                format = format.Replace("--s2--", s2);
                strRet += format;
            }
            catch (Exception) 
            {
            }
            strRet += " ";
            return (strRet);
        }

        private string FormatContext(string format, string s1, string s2, string s3)
        {
            string strRet = "CONTEXT: ";
            try
            {
                format = format.Replace("--s1--", s1);
                format = format.Replace("--s2--", s2);
                format = format.Replace("--s3--", s3);
                strRet += format;
            }
            catch (Exception) 
            {
            }
            strRet += " ";
            return (strRet);
        }
    }
}
