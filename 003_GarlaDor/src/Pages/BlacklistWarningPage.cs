using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;


namespace GarlaDor.Pages
{
	public class BlacklistWarningPage : PageBase
	{
		
		public static BlacklistWarningPage PAGE_BLACKLIST;

		private BlacklistWarningPage()
		{

		}
		public BlacklistWarningPage(string pageName,StringTable objPageConfig,PageController objPageCtrl):base(pageName,objPageConfig,objPageCtrl)
		{
		}
		

		public string BuildBlacklistPage(string resource, string domain, string resolvedIp, string date, StringTable objResourceDesc)
		{
			string newline = "\r\n";

			TemplatePage mainPage = (TemplatePage)Controller.GetPage("mainpage");
			string page = mainPage.Render();
			page = page.Replace("<%content%>",BuildPageTemplate());
			
			string lang = "en";
			string details = objResourceDesc.Get(lang);
			if(objResourceDesc.Contains(mainPage.GetLanguage()))
			{
				details = objResourceDesc.Get(mainPage.GetLanguage());
			}

			string linkCheck = "";
			if(resolvedIp != "")
			{
				try
				{
					string linkTemplate = RenderConfigValue("linkcheck");
					if(linkTemplate != "")
					{
						linkCheck = linkTemplate.Replace("<%link%>",resource);
						linkCheck = linkCheck.Replace("<%resolvedip%>",resolvedIp);
					}
				}catch(Exception){}
			}
			if(resolvedIp == "")
			{
				resolvedIp = "&nbsp;";
			}
			page = page.Replace("<%internetresource%>",resource).
				Replace("<%linkcheck%>",linkCheck).
				Replace("<%internetdomain%>",domain).
				Replace("<%resolvedwebserver%>",resolvedIp).
				Replace("<%internetresource_details%>",details).
				Replace("<%internetresource_date%>",date.Replace("T"," / "));
			
			if(IsMainNavigationOn())
			{
				NavigationPage objNi = (NavigationPage)Controller.GetPage("mainnavigation");
				string navigation = objNi.BuildNavigation(this,true);
				page = page.Replace("<%mainnavigation%>",navigation);
				
				navigation = "";
				if(ShowPathNavigation())
				{
					objNi = (NavigationPage)Controller.GetPage("pathnavigation");
					navigation = objNi.BuildNavigation(this,false);
				}
				page = page.Replace("<%pathnavigation%>",navigation);
			}
			else
			{
				page = page.Replace("<%pathnavigation%>","");
				page = page.Replace("<%mainnavigation%>","");
			}

			string httpHeader = mainPage.GetHeaderText();
			if(httpHeader.Length > 0)
			{					
				httpHeader = httpHeader.Replace("<%server%>","IdnWebShield/1.0");
				httpHeader = httpHeader.Replace("<%date%>",DateTime.Now.ToString("r"));
				httpHeader = httpHeader.Replace("<%poweredby%>","Sample Software Works");
				page = httpHeader.Replace("<%httpcontent%>",newline+page);
				
			}

			newline = "\r\n\r\n";
			int headerEnd = page.IndexOf(newline);
			if(headerEnd > 0)
			{
				int ctLength = page.Length - (headerEnd + newline.Length); 
				page = page.Replace("<%contentlength%>",ctLength.ToString());
			}

			return page;
		}		
		
		
		public byte[] GenerateBlacklistWarning(string resource, string domain, string resolvedIp, string date, StringTable objResourceDesc)
		{
			string newline = "\r\n";

			TemplatePage mainPage = (TemplatePage)Controller.GetPage("mainpage");
			string page = mainPage.Render();
			page = page.Replace("<%content%>",Render());
			string lang = "en";
			string details = objResourceDesc.Get(lang);
			if(objResourceDesc.Contains(mainPage.GetLanguage()))
			{
				details = objResourceDesc.Get(mainPage.GetLanguage());
			}
			string linkCheck = "";
			if(resolvedIp != "")
			{
				try
				{
					string linkTemplate = RenderConfigValue("linkcheck");
					if(linkTemplate != "")
					{
						linkCheck = linkTemplate.Replace("<%link%>",resource);
						linkCheck = linkCheck.Replace("<%resolvedip%>",resolvedIp);
					}
				}catch(Exception){}
			}
			if(resolvedIp == "")
			{
				resolvedIp = "&nbsp;";
			}
			page = page.Replace("<%internetresource%>",resource).
				Replace("<%linkcheck%>",linkCheck).
				Replace("<%internetdomain%>",domain).
				Replace("<%resolvedwebserver%>",resolvedIp).
				Replace("<%internetresource_details%>",details).
				Replace("<%internetresource_date%>",date.Replace("T"," / "));
			
			if(IsMainNavigationOn())
			{
				NavigationPage objNi = (NavigationPage)Controller.GetPage("mainnavigation");
				string navigation = objNi.BuildNavigation(this,true);
				page = page.Replace("<%mainnavigation%>",navigation);
				
				navigation = "";
				if(ShowPathNavigation())
				{
					objNi = (NavigationPage)Controller.GetPage("pathnavigation");
					navigation = objNi.BuildNavigation(this,false);
				}
				page = page.Replace("<%pathnavigation%>",navigation);
			}
			else
			{
				page = page.Replace("<%pathnavigation%>","");
				page = page.Replace("<%mainnavigation%>","");
			}

			string httpHeader = mainPage.GetHeaderText();
			if(httpHeader.Length > 0)
			{					
				httpHeader = httpHeader.Replace("<%server%>","IdnWebShield/1.0");
				httpHeader = httpHeader.Replace("<%date%>",DateTime.Now.ToString("r"));
				httpHeader = httpHeader.Replace("<%poweredby%>","Sample Software Works");
				page = httpHeader.Replace("<%httpcontent%>",newline+page);
			}

			newline = "\r\n\r\n";
			int headerEnd = page.IndexOf(newline);
			if(headerEnd > 0)
			{
				int ctLength = page.Length - (headerEnd + newline.Length); 
				page = page.Replace("<%contentlength%>",ctLength.ToString());
			}

			return ConvertHttpStringToBinary(page);
		}
		public virtual string BuildPageTemplate()
		{
			string template = "";
			try
			{
				string filePageTemplatept = Config.Get("pagetemplatept");
				template = RenderTemplate(filePageTemplatept);
				template = template.Replace("<%pageid%>",PageName);
			}
			catch(Exception exp)
			{
				template = "<div style'color:#FF0000;font-weight:bold;'>An exception has occured on processing wy22: "+FormatContext("page name: --s1-- error details: --s2--",PageName,exp.Message)+"</div>";
			}
			return template;
		}
		
		private byte[] ConvertHttpStringToBinary(string text)
		{
			byte[] result = null;
			if(text != null)
			{
				result = System.Text.Encoding.GetEncoding(AppConstants.CP_MAINTAINACNE).GetBytes(text);			
			}
			return result;

		}
	}
}
