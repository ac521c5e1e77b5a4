/*
 * Holds one client's state for the proxy's maintenance interface and turns each raw request into
 * response bytes. Start runs once with the page controller, timeout and session key, and Process
 * handles later requests; both decode the request with the CP_MAINTAINACNE code page, parse it
 * through the controller, pick the current page, let it handle the parameters and encode what
 * BuildPage assembles. The current and main pages persist between calls, and the static
 * Constants.m_bLicenseMaintainance flag is shared with every session. Exceptions become an error
 * page in the stored message instead of being thrown.
 */
using System;

using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;

namespace GarlaDor.Pages
{

	public class ProxySession
	{

		private ObjectDictionary m_objSessionData = null;
		private string m_strRemoteIp = "";
		private string m_strRequestedLink = "";
		private string m_strLocalIp = "";
		/// <summary>
		/// Expiry as DateTime ticks, pushed forward on every Start and Process.
		/// </summary>
		private long m_lExpiryTicks = 0;
		private string m_strSessionKey = "";
		private int m_iTimeoutMinutes = 3 * 60 * 1000;
		private PageController m_objPageCtrl = null;

		/// <summary>
		/// Response for the latest request, read back through GetCurrentMessage.
		/// </summary>
		private byte[] m_btsCurrentMessage = null;
		/// <summary>
		/// Page whose Render fills &lt;%content%&gt;; it is kept so that a request without
		/// "changepage" goes to the page shown last.
		/// </summary>
		private PageBase m_objCurrentPage = null;
		private TemplatePage m_objMainPage = null;


		public ProxySession()
		{
			m_objSessionData = new ObjectDictionary();
		}


		public long GetExpiryTicks()
		{
			return m_lExpiryTicks;
		}



		public byte[] GetCurrentMessage()
		{
			return m_btsCurrentMessage;
		}

		/// <summary>
		/// Must run before Process, because Process relies on the controller and the timeout stored
		/// here.
		/// </summary>
		public ResultBase Start(byte[] btsRequest, string strRequestedLink, string strRemoteIp, string strLocalIp, string strSessionKey, int iTimeoutMinutes, PageController objMtPageCtrl, bool bLicenseValid)
		{
			ResultBase rval = new SuccessResult();

			m_objPageCtrl = objMtPageCtrl;

			m_strSessionKey = strSessionKey;
			m_strRemoteIp = strRemoteIp;
			m_strRequestedLink = strRequestedLink;

			ProxySession tmpThis = this;

			tmpThis.m_lExpiryTicks = DateTime.Now.AddMinutes(iTimeoutMinutes).Ticks;
			m_iTimeoutMinutes = iTimeoutMinutes;



			m_strLocalIp = strLocalIp;


			try
			{

				string sRequest = ExtractRequest(btsRequest);

				StringTable objRequParam = m_objPageCtrl.ParseRequestParams(sRequest);

				m_objMainPage = (TemplatePage)this.m_objPageCtrl.GetPage("mainpage");
				// "updateidnccd" is the first page of a new session unless a valid "changepage"
				// names another one.
				m_objCurrentPage = (PageBase)this.m_objPageCtrl.GetPage("updateidnccd");





				if (objRequParam.Contains("changepage"))
				{

					PageBase tmp = (PageBase)this.m_objPageCtrl.GetPage(objRequParam.Get("changepage"));
					// An unknown page name keeps the default page, and no command is run.
					if (tmp != null)
					{
						m_objCurrentPage = tmp;
						m_objCurrentPage.ProcessCommand(objRequParam);
					}
				}



				// With an invalid license, requests alternate: while the flag is clear the license
				// page is shown and the flag set, and the next such request shows
				// "updateidnwebshield" and clears it. While the flag is set, even a valid license
				// goes through that second branch once.
				if (!bLicenseValid || Constants.m_bLicenseMaintainance)
				{
					if (!Constants.m_bLicenseMaintainance)
					{
						m_objCurrentPage = (PageBase)this.m_objPageCtrl.GetPage("licensectrl");
						Constants.m_bLicenseMaintainance = true;
					}
					else
					{
						m_objCurrentPage = (PageBase)this.m_objPageCtrl.GetPage("updateidnwebshield");
						Constants.m_bLicenseMaintainance = false;
					}
				}



				// A page can name its own layout page, which then replaces "mainpage".
				if (m_objCurrentPage.GetMainPage() != null)
				{
					m_objMainPage = (TemplatePage)m_objCurrentPage.GetMainPage();
				}



				string sPage = BuildPage();
				m_btsCurrentMessage = ConvertHttpStringToBinary(sPage);




			}
			catch (Exception ex)
			{
				rval = ErrorCatalog.GetError("CMtSession.Init", ex.Message + ";" + FormatContext("requested link:--s1-- remoted ip:--s2--", strRequestedLink, strRemoteIp));
			}


			// On failure the stored message becomes the error page, so the caller still has bytes
			// to send.
			if (!rval.IsValid())
			{
				m_btsCurrentMessage = GetErrorPage(rval.Error());	
			}

			return rval;
		}




		/// <summary>
		/// Routing depends on the parameters: "changepage" without "loadbinary" switches page,
		/// "getimage" returns an image by name, "loadbinary" returns the resource the current page
		/// names, and anything else goes to the current page.
		/// </summary>
		public ResultBase Process(byte[] btsRequest, string strRequestedLink, string strRemoteIp, string strLocalIp, bool bLicenseValid)
		{
			ResultBase rval = new SuccessResult();


			try
			{
				string sRequest = ExtractRequest(btsRequest);

				ProxySession tmpThis = this;

				// Sliding expiry: each request extends it by the timeout given to Start.
				tmpThis.m_lExpiryTicks = DateTime.Now.AddMinutes(m_iTimeoutMinutes).Ticks;

				StringTable objRequParam = m_objPageCtrl.ParseRequestParams(sRequest);

				m_objMainPage = (TemplatePage)this.m_objPageCtrl.GetPage("mainpage");





				if (!bLicenseValid || Constants.m_bLicenseMaintainance)
				{
					if (!Constants.m_bLicenseMaintainance)
					{
						m_objCurrentPage = (PageBase)this.m_objPageCtrl.GetPage("licensectrl");
						Constants.m_bLicenseMaintainance = true;
					}
					else
					{
						m_objCurrentPage = (PageBase)this.m_objPageCtrl.GetPage("updateidnwebshield");
						Constants.m_bLicenseMaintainance = false;
					}

					if (m_objCurrentPage.GetMainPage() != null)
					{
						m_objMainPage = (TemplatePage)m_objCurrentPage.GetMainPage();
					}

					m_btsCurrentMessage = ConvertHttpStringToBinary(BuildPage());
				}
				else
				{
					// The client and local endpoints are added to the parameters so pages can read
					// them in ProcessCommand.
					objRequParam.SetValue("requestingipendpoint", strRemoteIp);
					objRequParam.SetValue("localipendpoint", strLocalIp);

					if (objRequParam.Contains("changepage") && !objRequParam.Contains("loadbinary"))
					{
						// An unknown page name keeps the current page.
						m_objCurrentPage = (PageBase)this.m_objPageCtrl.GetPage(objRequParam.Get("changepage")) ?? m_objCurrentPage;

						if (m_objCurrentPage.GetMainPage() != null)
						{
							m_objMainPage = (TemplatePage)m_objCurrentPage.GetMainPage();
						}

						if (objRequParam.Count() > 0)
						{
							m_objCurrentPage.ProcessCommand(objRequParam);
						}


						string sPage = BuildPage();
						m_btsCurrentMessage = ConvertHttpStringToBinary(sPage);
					}
					else if (objRequParam.Contains("getimage"))
					{
						// Image bytes are sent as GetImage returns them, without BuildPage's
						// header handling.
						m_btsCurrentMessage = this.m_objMainPage.GetImage(objRequParam.Get("getimage"));
					}
					else if (objRequParam.Contains("loadbinary"))
					{
						m_btsCurrentMessage = this.m_objMainPage.GetImage(m_objCurrentPage.GetContent(objRequParam));
					}
					else
					{
						if (objRequParam.Count() > 0)
						{
							m_objCurrentPage.ProcessCommand(objRequParam);
						}

						string sPage = BuildPage();
						m_btsCurrentMessage = ConvertHttpStringToBinary(sPage);
					}
				}



			}
			catch (Exception ex)
			{
				rval = ErrorCatalog.GetError("CMtSession.Process", ex.Message + ";" + FormatContext("requested link:--s1-- remoted ip:--s2--", strRequestedLink, strRemoteIp));
			}


			if (!rval.IsValid())
			{
				m_btsCurrentMessage = GetErrorPage(rval.Error());
			}

			return rval;
		}






        private string BuildPage()
        {
            //get raw html.
            string strPage = "";

            if (m_objMainPage != null)
            {
                strPage = m_objMainPage.Render();
            }

            //these generic tokens can be used by all mtpages;
            strPage = strPage.Replace("<%content%>", m_objCurrentPage.Render());

            //set navigation
            string main = "mainnavigation";
            // A page can choose which navigation page builds the main menu through its
            // "mainnavigation" key; path navigation always comes from "pathnavigation".
            string strNav = m_objCurrentPage.ResolveKeyPrefix(main);
            if (strNav != null && strNav != "")
            {
                main = strNav;
            }

            if (m_objCurrentPage.IsMainNavigationOn())
            {
                //build main navigation
                NavigationPage objMain = (NavigationPage)m_objPageCtrl.GetPage(main);
                string s = objMain.BuildNavigation(m_objCurrentPage, true);
                strPage = strPage.Replace("<%mainnavigation%>", s);


                //build path navigation
                objMain = (NavigationPage)m_objPageCtrl.GetPage("pathnavigation");
                s = objMain.BuildNavigation(m_objCurrentPage, false);
                strPage = strPage.Replace("<%pathnavigation%>", s);
            }
            else
            {
                strPage = strPage.Replace("<%pathnavigation%>", "");
                strPage = strPage.Replace("<%mainnavigation%>", "");
            }

            //finished with mypage, set content to httpheader and return
            
            //mt pages itself are without enclosing html tags
            string httpheader = m_objMainPage.GetHeaderText();
            if (httpheader.Length > 0)
            {
                //replace tokens in header.
                string CRLF = "\r\n";
                httpheader = httpheader.Replace("<%server%>", "IdnWebShield/1.0");
                httpheader = httpheader.Replace("<%date%>", DateTime.Now.ToString("r"));
                httpheader = httpheader.Replace("<%poweredby%>", "DORROLIX group for business intelligence");

                // The length is taken before the CRLF is prefixed and counts characters of the
                // string, not encoded bytes.
                httpheader = httpheader.Replace("<%contentlength%>", strPage.Length.ToString());

                strPage = httpheader.Replace("<%httpcontent%>", CRLF + strPage);
            }

            return strPage;
        }




        private string ExtractRequest(byte[] btsRequest)
        {
            string strExtractedRequest = "";

            if (btsRequest != null)
            {
                // A null request decodes to an empty string, which is still passed on to
                // ParseRequestParams.
                strExtractedRequest = System.Text.Encoding.GetEncoding(AppConstants.CP_MAINTAINACNE).GetString(btsRequest);
            }

            return strExtractedRequest;
        }


        private byte[] GetErrorPage(ErrorList objError)
        {
            // "ERROR" is what gets sent if building the error page throws.
            byte[] rVal = ConvertHttpStringToBinary("ERROR");

            try
            {
                // This also makes "mterror" the session's current page, so it stays selected for
                // later requests that do not change page.
                m_objCurrentPage = (PageBase)m_objPageCtrl.GetPage("mterror");
                string strErrPage = m_objCurrentPage.Render();

                strErrPage = strErrPage.Replace("<%errormsg%>", EncodeHtmlEntities(objError.FormatAll()));

                //load mainpage, while mypage is null
                if (this.m_objMainPage != null)
                {
                    // Without a main page only the error page's own HTML is sent, with no layout
                    // or header.
                    string sPage = this.m_objMainPage != null ? this.m_objMainPage.Render() : "";
                    strErrPage = sPage.Replace("<%content%>", strErrPage);
                }

                rVal = ConvertHttpStringToBinary(strErrPage);
            }
            catch (Exception)
            {
            }

            return rVal;
        }

        

        /// <summary>
        /// Yields "CONTEXT: " plus the template with --s1--, --s2-- and --s3-- substituted, plus a
        /// trailing space; if substitution throws, only the prefix and the space remain.
        /// </summary>
        private string  FormatContext(string strContext, string s1, string s2, string s3)
        {
            string rVal = "CONTEXT: ";

            try
            {
                strContext = strContext.Replace("--s1--", s1);
                strContext = strContext.Replace("--s2--", s2);
                strContext = strContext.Replace("--s3--", s3);

                rVal += strContext;
            }
            catch (Exception)
            {
            }


            rVal += " ";

            return rVal;
        }

        private string  FormatContext(string strContext, string s1, string s2)
        {
            string rVal = "CONTEXT: ";

            try
            {
                strContext = strContext.Replace("--s1--", s1);
                strContext = strContext.Replace("--s2--", s2);

                rVal += strContext;
            }
            catch (Exception)
            {
            }
            rVal += " ";

            return rVal;
        }


        


        /// <summary>
        /// Every character becomes a decimal numeric entity, not just markup characters, so "&lt;b"
        /// becomes "&amp;#60;&amp;#98;".
        /// </summary>
        private string  EncodeHtmlEntities(string strText)
        {
            System.Text.StringBuilder rtval = new System.Text.StringBuilder();

            foreach (char c in strText.ToCharArray())
            {
                int i = Convert.ToInt32(c);

                rtval.Append("&#");
                rtval.Append(i.ToString());
                rtval.Append(";");
            }

            return rtval.ToString();
        }


        /// <summary>
        /// Methode converts the request content given back into a binary
        /// message block with the configured encoding.
        /// </summary>
        /// <param name="strHttp"></param>
        /// <returns></returns>
        private byte[] ConvertHttpStringToBinary(string strHttp)
        {
            // A null string gives null bytes.
            byte[] rVal = null;

            if (strHttp != null)
            {
                rVal = System.Text.Encoding.GetEncoding(AppConstants.CP_MAINTAINACNE).GetBytes(strHttp);
            }

            return rVal;
        }


    }
}
