using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using GarlaDor.Common;
using GarlaDor.Http;

using GarlaDor.Configuration;

namespace GarlaDor.Pages
{
	public class PageController: IXmlDataSetLoader
	{
		private ObjectDictionary pages = null;
		private CollisionController idnController = null;

		public PageController()
		{
			pages = new ObjectDictionary();
		}

		public  PageBase GetPage(string pageName)
		{
		  PageBase objRetVal = null;

		  if(pages.Contains(pageName))
		  {
		    objRetVal = (PageBase)pages.Get(pageName);
		  }

		  return objRetVal;
		}

		public XmlParser BuildMaintenanceConfig()
		{
			XmlParser oXml2DsCfg = new XmlParser();
			oXml2DsCfg.AddBaseNode("MaintainancePages");
			oXml2DsCfg.AddPrimaryKey("MaintainancePage", "name");
			oXml2DsCfg.AddKeyValueNode("properties", "property");
			return oXml2DsCfg;
		}

		public  ResultBase InitPages(string configFile, CollisionController objIdnCCD)
		{
		  ResultBase objRetVal = new SuccessResult();
			idnController = objIdnCCD;
		  ErrorList objErrors = new ErrorList();

		  ResultBase objResult = ParseXml(configFile, BuildMaintenanceConfig());
			if(objResult.IsValid())
		  {
				int loopCount;
		    for(loopCount=0;loopCount<pages.Count();loopCount++)
				{
					PageBase obj = (PageBase)pages.Get(loopCount);
					objResult = obj.Init();
					if(!objResult.IsValid())
					{
						objErrors.Add(objResult.Error());
					}
				}
				//Initialize the page navigation menu
				NavigationPage pathNavPage = (NavigationPage)pages.Get("pathnavigation");
				for(int loopCounter=0; loopCounter<pages.Count();loopCounter++)
				{
					PageBase cmtPage = (PageBase)pages.Get(loopCounter);
					NavigationPage mainNavPage = cmtPage.BuildSubPage("mainnavigation");
					if(mainNavPage != null)
					{
						objResult = mainNavPage.Init();
						if(objResult.IsValid())
						{
							NavigationPage pageNavPage = (NavigationPage)pages.Get(cmtPage.ResolveKeyPrefix("mainnavigation"));
							if(pageNavPage != null)
							{
								pageNavPage.RegisterPage(mainNavPage);
								pathNavPage.RegisterPage(mainNavPage);
							}
						}
						else
						{
							objErrors.Add(objResult.Error());
						}
					}
				}
		  }

		  if(!objResult.IsValid())
		  {
		    objErrors.Add(objResult.Error());
		  }

		  if(objErrors.Count() > 0)
		  {
		    objRetVal = new ErrorList(objErrors);
		  }

		  return objRetVal;
		}

		public ResultBase ParseXmlString(string xmlString, IXmlDataSetLoader objXml2Ds)
		{
			return null;
		}

		public ResultBase ParseXml(string configFile, IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXml(configFile, this);
		}


		public void LoadFile(string pageKey, StringTable oStrColl)
		{
			if(pageKey.ToLower()=="mainpage")
			{
				pages.Add(pageKey, new TemplatePage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="idnccdconfig")
			{
				pages.Add(pageKey, new CharsetPage(pageKey, oStrColl, idnController, this));
			}
			else if(pageKey.ToLower()=="firewall")
			{
				pages.Add(pageKey, new FirewallPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="urlmonitor")
			{
				pages.Add(pageKey, new UrlMonitorPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="linkcheck")
			{
				pages.Add(pageKey, new LinkCheckPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="antipharmingdefcon")
			{
				pages.Add(pageKey, new AntiPharmingDefconPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="idnccdtrustconfig")
			{
				pages.Add(pageKey, new IdnCcdTrustPage(pageKey, oStrColl, idnController, this));
			}
			else if(pageKey.ToLower()=="idnwebshieldconfig")
			{
				pages.Add(pageKey, new ProxySettingsPage(pageKey, oStrColl, idnController, this));
			}
            else if (pageKey.ToLower().IndexOf("mainnavigation") >= 0)
			{
				pages.Add(pageKey, new NavigationPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="pathnavigation")
			{
				pages.Add(pageKey, new NavigationPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="updateidnwebshield")
			{
				pages.Add(pageKey, new CMtUpdateIdnWebShield(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="blacklistwarning")
			{
				BlacklistWarningPage.PAGE_BLACKLIST = new BlacklistWarningPage(pageKey, oStrColl, this);
				pages.Add(pageKey, BlacklistWarningPage.PAGE_BLACKLIST);
			}
			else if(pageKey.ToLower()=="licensectrl")
			{
                LicensePage licenseCtrl = (LicensePage)new LicensePage(pageKey, oStrColl, this);
				LicensePage.LICENSE_CTRL = licenseCtrl;
				pages.Add(pageKey, (object)licenseCtrl);
			}
			else if(pageKey.ToLower()=="antiphishingblacklist")
			{
				pages.Add(pageKey, new BlacklistPage(pageKey, oStrColl, this));
			}
			else if(pageKey.ToLower()=="antipharminghostsctrl")
			{
				ProxyPage.PAGE_AP = new ProxyPage(pageKey, oStrColl, this);
          	pages.Add(pageKey, ProxyPage.PAGE_AP);
			}
			else if(pageKey.ToLower()=="proxyerror")
			{
				ProxyErrorPage.PAGE_PROXY_ERROR = new ProxyErrorPage(pageKey, oStrColl, this);
          	pages.Add(pageKey, ProxyErrorPage.PAGE_PROXY_ERROR);
			}
            else if (pageKey.ToLower() == "updateidnccd")
            {
                pages.Add(pageKey, new IdnCcdUpdatePage(pageKey, oStrColl, idnController, this));
            }

			else
			{
              	pages.Add(pageKey, new PageBase(pageKey, oStrColl, this));
			}
		}

	  public StringTable ParseRequestParams(string request)
	  {
		StringTable objRetVal=new StringTable();
		try
		{
			string get=request;
			if(get.ToLower().Trim().IndexOf("get")==0)
			{
				int index=get.ToLower().IndexOf(" http/");
				if(index>0)
				{
					string url=get.Substring(4,index-4);
					string[] urlParts=url.Split('/');
					string requestedPage;
					if(urlParts.Length>0)
					{
						requestedPage = GetRequestedPage(urlParts);
						if(requestedPage!=null && (
							requestedPage.IndexOf(".gif")>=0 ||
							requestedPage.IndexOf(".jpg")>=0 ||
							requestedPage.IndexOf(".jpeg")>=0 ||
							requestedPage.IndexOf(".tif")>=0 ||
							requestedPage.IndexOf(".tiff")>=0))
						{
							objRetVal.Add("getimage",requestedPage);
						}
						else if(pages.Contains(requestedPage))
						{
							objRetVal.Add("changepage",requestedPage);
						}
					}
				}
				int pStart=get.IndexOf("?");
				if(pStart>0)
				{
					int pEnd= get.ToLower().IndexOf(" http",pStart);
					get=get.Substring(pStart+1,pEnd-pStart);
					get=get.Trim();
				}
				else
				{
					get="";
				}
			}
			else
			{
				int index=get.ToLower().IndexOf(" http/");
				if(index>0)
				{
					string url=get.Substring(4,index-4);
					string[] urlParts=url.Split('/');
					string requestedPage;
					if(urlParts.Length>0)
					{
						requestedPage = GetRequestedPage(urlParts);
						if(requestedPage!=null &&(
							requestedPage.IndexOf(".gif")>=0 ||
							requestedPage.IndexOf(".jpg")>=0 ||
							requestedPage.IndexOf(".jpeg")>=0 ||
							requestedPage.IndexOf(".tif")>=0 ||
							requestedPage.IndexOf(".tiff")>=0))
						{
							objRetVal.Add("getimage",requestedPage);
						}
						else if(pages.Contains(requestedPage))
						{
							objRetVal.Add("changepage",requestedPage);
						}
					}
				}
				string seperator="\r\n\r\n";
				int sIdx=get.IndexOf(seperator);
				int startIndex=sIdx+seperator.Length;
				get=get.Substring(startIndex,get.Length-startIndex);
				get=get.Trim();
				get=get.Replace("\n","");
				get=get.Replace("\r","");
			}
			string[] strList = get.Split(new char[]{'&'});
			for(int loopCounter=0;loopCounter<strList.Length;loopCounter++)
			{
				if(strList[loopCounter].Length>0)
				{
					string[] strVal = strList[loopCounter].Split(new char[]{'='},2);
					if(strVal[0].Length>0)
					{
						objRetVal.Add(strVal[0].ToLower(),strVal[1].Replace("+"," "));
					}
				}
			}

		}
		catch(System.Exception)
		{
		}
    	return objRetVal;
	  }

		private string GetRequestedPage(string[] urlParts)
		{
			string strRetVal = "";
			bool isFound = false;
			for(int i=urlParts.Length-1; i>=0 && !isFound; i--)
			{
				if( urlParts[i]!="" &&
					!(urlParts[i].StartsWith("#")) &&
					!(urlParts[i].StartsWith("?")))
				{
					strRetVal = urlParts[i];
					isFound = true;
				}
			}
			return strRetVal;
		}
	}
}
