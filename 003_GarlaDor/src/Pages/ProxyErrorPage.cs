/*
 * Renders a complete HTTP error response: the main page's layout with this page as content, the
 * error message filled in, navigation if enabled, and the main page's header with its status
 * replaced.
 */
using System;
using GarlaDor.Common;

namespace GarlaDor.Pages
{
	public class ProxyErrorPage : PageBase
	{
		public static ProxyErrorPage PAGE_PROXY_ERROR;

		private ProxyErrorPage()
		{
		}

		public ProxyErrorPage(string strPageName, GarlaDor.Common.StringTable objPageConfig, PageController objPageCtrl)
			: base(strPageName, objPageConfig, objPageCtrl)
		{
		}


		public string RenderErrorPage(string strStatus, string strErrorMessage)
		{
			string strNewline = "\r\n";
			TemplatePage objRootPage = (TemplatePage)Controller.GetPage("mainpage");

			string strPage = objRootPage.Render() ;
			strPage = strPage.Replace("<%content%>", this.Render());
			strPage = strPage.Replace("<%errormsg%>", strErrorMessage);

			//if navigation needed, built static navigation
			if (IsMainNavigationOn())
			{
				NavigationPage objMain = (NavigationPage)Controller.GetPage("mainnavigation");
				string strTmp = objMain.BuildNavigation(this, true);
				strPage = strPage.Replace("<%mainnavigation%>", strTmp);

				strTmp = "";
				// Path navigation is built only when ShowPathNavigation allows it; otherwise its
				// token is cleared.
				if (ShowPathNavigation())
				{
					objMain = (NavigationPage)Controller.GetPage("pathnavigation");
					strTmp = objMain.BuildNavigation(this, false);
				}
				strPage = strPage.Replace("<%pathnavigation%>", strTmp);

			}
			else
			{
				strPage = strPage.Replace("<%pathnavigation%>", "");
				strPage = strPage.Replace("<%mainnavigation%>", "");
			}

			// When the main page has header text, its literal "200 OK" becomes strStatus and the
			// body is placed at <%httpcontent%> after a CRLF.
			string httpheader = objRootPage.GetHeaderText();
			if (httpheader.Length > 0)
			{
				//replace tokens in header.
				httpheader = httpheader.Replace("200 OK", strStatus);

				httpheader = httpheader.Replace("<%server%>", "IdnWebShield/1.0");
				httpheader = httpheader.Replace("<%date%>", DateTime.Now.ToString("r"));
				httpheader = httpheader.Replace("<%poweredby%>", "DORROLIX group for business intelligence");

				strPage = httpheader.Replace("<%httpcontent%>", strNewline + strPage);
			}

			strNewline = "\r\n\r\n";
			// Content length is the number of characters after the first blank line, i.e. the
			// body: "H\r\n\r\nabc" gives 3. Without a blank line, or with one at position 0, the
			// token stays unreplaced.
			int idx = strPage.IndexOf(strNewline);
			if (idx > 0)
			{
				int len = strPage.Length - (idx + strNewline.Length);
				strPage = strPage.Replace("<%contentlength%>", len.ToString());
			}

			return strPage;

		}
	}
}
