using System;
using System.Text;
using System.Net;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.Automation;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Pages
{
	public class ProxySettingsPage : PageBase
	{
		CollisionController collisionController = null;
		StringTable observerResult = null;
		MessageList errorMessages = null;
		ProxySettingsPage()
		{

		}
		public ProxySettingsPage(string pageName,StringTable objPageConfig,CollisionController objIdnCCD,PageController objPageCtrl):base(pageName,objPageConfig,objPageCtrl)
		{
			collisionController = objIdnCCD;
			errorMessages = new MessageList();
		}
		public override ResultBase Init()
		{
			ResultBase result = new SuccessResult();
			ErrorList objErrors = new ErrorList();
			try
			{
				ResultBase objRes = base.Init();
				if(objRes.IsValid() == false)
				{
					objErrors.Add(objRes.Error());
				}
			}
			catch(Exception exp) 
			{
				objErrors.Add(ErrorCatalog.GetError("CMtPageAppConfig.Init",exp.Message+";"+FormatContext("Pagename:--s1--",PageName,"")));
			}
			if(objErrors.Count() > 0)
			{
				result = new ErrorList(objErrors);
			}
			return result;
		}
		public override void ProcessCommand(StringTable objRequParam)
		{
			StringTable objNotifyParam = new StringTable();

			if(objRequParam.Contains("setport") == true)
			{
				return;
			}
			if(objRequParam.Contains("activationautomproxysettingie") == true)
			{
				StringTable objAutNotifyParam = new StringTable();
				objAutNotifyParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey,AutomationConstants.AUT_OBSERVER_ValueKey_ModifyFlagAutomaticProxySettings);
				string strEnabled = objRequParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_FlagAutProxySettingsIE);
				if(strEnabled == null || strEnabled == "")
				{
					strEnabled = AutomationConstants.CONST_DISABLED;
				}
				objAutNotifyParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_FlagAutProxySettingsIE,strEnabled);
				AutomationController.NOTIFY_AutObservers(objAutNotifyParam,new UpdateObserverCallback(this.AutObserverCallback));
				return;
			}
			if(objRequParam.Contains("proxysettingidnwebshield") == true)
			{
				objNotifyParam.Add(ObserverConstants.MT_OBSERVER_CommandKey,ObserverConstants.MT_OBSERVER_Command_ChangeProxySettingsApp);
				ResultBase objRes = CollectProxySettings(objNotifyParam,objRequParam);
				if(objRes.IsValid() == true)
				{
					MaintenanceController.NOTIFY_MtObservers(objNotifyParam,this.MtObserverCallback);
				}
				else
				{
					AddErrors(objRes.Error());
				}
			}
		}
		public override string Render()
		{
			string html = base.Render();
			html = html.Replace("<%applicationbase%>",AppConstants.FOLDERBASE_CONFIG);


			StringTable objNotifyParam = new StringTable();
			objNotifyParam.Add(ObserverConstants.MT_OBSERVER_CommandKey,ObserverConstants.MT_OBSERVER_Command_GetPort);
			MaintenanceController.NOTIFY_MtObservers(objNotifyParam,this.MtObserverCallback);
			if(observerResult != null && observerResult.Contains(ObserverConstants.MT_OBSERVER_ValueKey_Port) == true)
			{
				string strPort = observerResult.Get(ObserverConstants.MT_OBSERVER_ValueKey_Port);
				html = html.Replace("<%"+ObserverConstants.MT_OBSERVER_ValueKey_Port+"%>",strPort);
			}

			objNotifyParam.SetValue(ObserverConstants.MT_OBSERVER_CommandKey,ObserverConstants.MT_OBSERVER_Command_GetBaseUrl);
			MaintenanceController.NOTIFY_MtObservers(objNotifyParam,this.MtObserverCallback);
			if(observerResult != null && observerResult.Contains(ObserverConstants.MT_OBSERVER_ValueKey_BaseUrl) == true)
			{
				string strBaseUrl = observerResult.Get(ObserverConstants.MT_OBSERVER_ValueKey_BaseUrl);
				html = html.Replace("<%"+ObserverConstants.MT_OBSERVER_ValueKey_BaseUrl+"%>",strBaseUrl);
			}
			
			
			objNotifyParam = new StringTable();
			objNotifyParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey,AutomationConstants.AUT_OBSERVER_Command_ObtainProxySettingsIE);
			AutomationController.NOTIFY_AutObservers(objNotifyParam,new UpdateObserverCallback(this.AutObserverCallback));
			html = ApplyAutoProxyActivation(objNotifyParam,html);
			

			string proxyInfo = BuildProxyInfoIE (objNotifyParam);
			html = html.Replace ("<%proxysettingie%>", proxyInfo);

			html = html.Replace("<%applicationbase%>",AppConstants.FOLDERBASE_CONFIG);
			html = ApplyProxyForm(html);

			html = RenderErrorMessages(html);
			return html;
		}
		public override void MtObserverCallback(StringTable objMtObserverParam)
		{
			observerResult = objMtObserverParam;
		}
		public void AutObserverCallback(StringTable objAutObserverParam)
		{
		}
		private ResultBase CollectProxySettings(StringTable objNotifyParam,StringTable objRequParam)
		{
			ResultBase result = new SuccessResult();
			ErrorList objErrors = new ErrorList();
			string strHttpProxyEnabled = ObserverConstants.CONST_DISABLED;
			string strHttpsProxyEnabled = ObserverConstants.CONST_DISABLED;
			if(objRequParam.Contains("httpproxyhost") == true)
			{
				string strHost = objRequParam.Get("httpproxyhost");
				string strPort = "80";
				ResultBase objRes = ValidateHost(strHost);
				if(objRes.IsValid() == true)
				{
					if(objRequParam.Contains("httpproxyport") == true)
					{
						strPort = objRequParam.Get("httpproxyport");
						objRes = ValidatePort(strPort);
					}
					objNotifyParam.Add (ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyIp,strHost);			
					objNotifyParam.Add (ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyPort,strPort);						
				}
				if(objRes.IsValid() == false){objErrors.Add(objRes.Error());}
			}
			if(objRequParam.Contains("httpsproxyhost") == true)
			{
				string strHost = objRequParam.Get("httpsproxyhost");
				string strPort = "80";
				ResultBase objRes = ValidateHost(strHost);
				if(objRes.IsValid() == true)
				{
					if(objRequParam.Contains("httpsproxyport") == true)
					{
						strPort = objRequParam.Get("httpsproxyport");
						objRes = ValidatePort(strPort);
					}
					objNotifyParam.Add (ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyIp,strHost);			
					objNotifyParam.Add (ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyPort,strPort);					
				}
				if(objRes.IsValid() == false){objErrors.Add(objRes.Error());}
			}

			if(objRequParam.Contains("httpproxyenabled") == true && objRequParam.Get("httpproxyenabled") == ObserverConstants.CONST_ENABLED)
			{
				strHttpProxyEnabled = ObserverConstants.CONST_ENABLED;
			}
			if(objRequParam.Contains("httpsproxyenabled") == true && objRequParam.Get("httpsproxyenabled") == ObserverConstants.CONST_ENABLED)
			{
				strHttpsProxyEnabled = ObserverConstants.CONST_ENABLED;
			}
			
			objNotifyParam.Add (ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyEnabled,strHttpProxyEnabled);	
			objNotifyParam.Add (ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyEnabled,strHttpsProxyEnabled);	
		
			if(objErrors.Count() > 0)
			{
				result = new ErrorList(objErrors);
			}
			return result;
		}
		private string ResolveHost(string hostName)
		{
			string result = "";
			try{
				IPHostEntry hostEntry = System.Net.Dns.Resolve(hostName);
				IPAddress[] addressList = hostEntry.AddressList;
				result = addressList[0].ToString();
			}catch(Exception){}
			return result;
		}
		private byte[] ConvertHttpStringToBinary(string text)
		{
			byte[] result = null;
			if(text != null)
			{
				result = System.Text.Encoding.UTF8.GetBytes(text);			
			}
			return result;

		}
		private bool IsIpFormat(string value)
		{
			bool result = false;
			if(value != null && value.Length > 0)
			{
				byte[] binaryVal = ConvertHttpStringToBinary(value);
				if(binaryVal.Length <= 15)
				{
					result = true;
					for(int i=0;i<binaryVal.Length && result != false;i++)
					{
						byte bval = binaryVal[i];
						if(bval >= (byte)'0' && bval <= (byte)'9'){}
						else if(bval == (byte)'.'){}
						else
						{
							result = false;
						}
					}
				}
			}				
			return result;
		}
		private string FormatContext(string pattern, string s1, string s2)
		{
			string result = "CONTEXT: ";
			try
			{
				pattern = pattern.Replace("--s1--", s1);
				pattern = pattern.Replace("--s2--", s2);
				result += pattern;
			}
			catch (Exception){}
			result+=" ";
			return result;

		}
		private ResultBase ValidatePort(string value)
		{
			ResultBase result = new SuccessResult();	
			try{
				int val = int.Parse(value);
				if(val <= 0 || val > 65535)
				{
					throw new Exception("The quoted value is out of allowed range!");
				}
			}
			catch(Exception exp)
			{
				result = ErrorCatalog.GetError("ValidatePort",exp.Message+";"+FormatContext("Port:--s1--",value,""));
			}
			return result;
		}
		private ResultBase ValidateHost(string value)
		{
			ResultBase result = new SuccessResult();	
			try{
				if(IsIpFormat(value))
				{
					result = ValidateIp(value);
				}
				else
				{
					string hostIp = ResolveHost(value);
					if(hostIp == "")
					{
						throw new Exception("Hostname cannot be resolved!");
					}	
				}			

			}
			catch(Exception exp)
			{
				result = ErrorCatalog.GetError("ValidateHost",exp.Message+";"+FormatContext("Host:--s1--",value,""));
			}
			return result;
		}
		private ResultBase ValidateIp(string value)
		{
			ResultBase result = new SuccessResult();	
			try{
				string[] ipblocks = value.Split('.');
				if(ipblocks.Length < 4 || ipblocks.Length > 4)
				{
					throw new Exception("Invalid ip format!");
				}
				for(int i=0;i<ipblocks.Length;i++){
					int ipbi = int.Parse(ipblocks[i]);
					if(ipbi < 0 || ipbi>255)
					{
						throw new Exception("At least on ip address octet is out of valid range!");
					}
				}
			}
			catch(Exception exp)
			{
				result = ErrorCatalog.GetError("ValidateIp",exp.Message+";"+FormatContext("Ip:--s1--",value,""));
			}
			return result;
		}


		private string ApplyAutoProxyActivation(StringTable objParam, string html)
		{
			string flagFieldAutProxySettings = objParam.Get(AutomationConstants.FIELD_AUT_PROXY_SETTINGS);
			if(flagFieldAutProxySettings == AutomationConstants.CONST_ACTIVATED)
			{
				html = html.Replace("<%activationinfo%>", "infoactive").Replace("<%enableproxyie%>", "checked").Replace("<%activationinfoie%>",AutomationConstants.CONST_ISACTIVATED);
				html = html.Replace("<%activationinfocmd%>", "infoinactive").Replace("<%activationcmd%>",AutomationConstants.CONST_DEACTIVATED);
			}
			else
			{
				html = html.Replace("<%activationinfo%>", "infoinactive").Replace("<%enableproxyie%>", "").Replace("<%activationinfoie%>",AutomationConstants.CONST_ISDEACTIVATED);
				html = html.Replace("<%activationinfocmd%>", "infoactive").Replace("<%activationcmd%>",AutomationConstants.CONST_ACTIVATED);
			}
			return html;
		}

		private string ApplyProxyForm(string html)
		{
			try
			{
				StringTable objNotifyParam= new StringTable();
				objNotifyParam.Add(ObserverConstants.MT_OBSERVER_CommandKey,ObserverConstants.MT_OBSERVER_Command_ObtainProxySettingsApp);
				MaintenanceController.NOTIFY_MtObservers(objNotifyParam,this.MtObserverCallback);
			
				string strProperties = RenderTemplate(Config.Get ("proxy_form"));
				
				
				string strHttpProxyIp = objNotifyParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyIp);
				string strHttpProxyPort = objNotifyParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyPort);
				string strHttpsProxyIp = objNotifyParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyIp);
				string strHttpsProxyPort = objNotifyParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyPort);

				string strHttpProxyEnabled = objNotifyParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpProxyEnabled);
				string strHttpProxyEnabledValue = "";
				if(strHttpProxyEnabled == ObserverConstants.CONST_ENABLED)
				{
					strHttpProxyEnabledValue = "checked";
				}
				
				string strHttpsProxyEnabled = objNotifyParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_HttpsProxyEnabled);
				string strHttpsProxyEnabledValue = "";
				if(strHttpsProxyEnabled == ObserverConstants.CONST_ENABLED)
				{
					strHttpsProxyEnabledValue = "checked";
				}
				
				strProperties = strProperties.Replace ("<%httpproxyenabled%>",strHttpProxyEnabledValue);
				strProperties = strProperties.Replace ("<%httpsproxyenabled%>",strHttpsProxyEnabledValue);
				strProperties = strProperties.Replace ("<%httpproxyhost%>", strHttpProxyIp).Replace ("<%httpproxyport%>", strHttpProxyPort).Replace ("<%httpsproxyhost%>", strHttpsProxyIp).Replace ("<%httpsproxyport%>", strHttpsProxyPort);
			
				html = html.Replace ("<%proxyformidnwebshield%>", strProperties);
			}
			catch(Exception){}
			return html;
		}

		private string BuildProxyInfoIE (StringTable objParam)
		{
			string result="";
			try{
				StringBuilder objContent = new StringBuilder();
				
				string[] arrProtocols = {"all", "http", "https", "ftp", "gopher", "socks"};
				
				//Proxy output form
				result = RenderTemplate(Config.Get ("proxy_info_out"));
				
				//Proxy input content
				string strProperties = RenderTemplate(Config.Get ("proxy_info_in"));
				
				result = result.Replace ("<%tdinnerclass%>", "tdoutereven");
				string strProxyActive = objParam.Get(AutomationConstants.FIELD_PROXY_ENABLED_IE);
				if (strProxyActive == AutomationConstants.CONST_ACTIVATED)
				{
					result = result.Replace("<%activationinfo%>", "infoactive").Replace("<%proxyactive%>",strProxyActive);
				}
				else
				{
					result = result.Replace("<%activationinfo%>", "infoinactive").Replace("<%proxyactive%>",strProxyActive);
				}
				for(int i=0;i<arrProtocols.Length;i++)
				{
					if(objParam.Contains(arrProtocols[i]) == true)
					{
						objContent.Append (strProperties.Replace("<%tdinnerclass%>", "tdinnereven").Replace("<%key%>",arrProtocols[i]).Replace("<%value%>", objParam.Get (arrProtocols[i])));
					}
				}
				result = result.Replace ("<%proxyinnerinfo%>", objContent.ToString());
			}
			catch(Exception){}
			return result;
		}

		private string RenderErrorMessages(string html)
		{
			StringBuilder strErr = new StringBuilder();
			string strPattern = "<div zx547='formerror'><%error%></div>";
			for(int i=0;i<errorMessages.Count(); i++)
			{
				strErr.Append ( strPattern.Replace ("<%error%>", (string)errorMessages.Get(i)));
			}
			html = html.Replace ("<%errormessages%>", strErr.ToString());
			return html;
		}
		private void AddErrors(ErrorList objError)
		{
			if(objError != null)
			{
				for(int i=0;i<objError.Count();i++)
				{
					errorMessages.Add(objError.GetMessage(i));
				}
			}
		}
	}
}
