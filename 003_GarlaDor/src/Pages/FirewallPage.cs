using System;

using System.Text;

using GarlaDor.Common;
using GarlaDor.Pages;

using GarlaDor.Http;

namespace GarlaDor.Pages
{
	public class FirewallPage: PageBase
	{
		StringTable firewallSettings=null;
		private MessageList messages = null;

		private FirewallPage(){}

		public FirewallPage(string pageName, StringTable objPageConfig, PageController objPageCtrl):
			base(pageName, objPageConfig, objPageCtrl)

		{
			messages = new MessageList();
		}

		public override ResultBase Init()
		{
			ResultBase objRetVal = new SuccessResult();
		  ErrorList objErrors = new ErrorList();

			try
			{

		  	ResultBase objResult = base.Init();
				if(!objResult.IsValid())
				{
					objErrors.Add(objResult.Error());
				}

				}
			catch(System.Exception e)
			{
				objErrors.Add(ErrorCatalog.GetError("CMtPageFirewall.Init", e.Message+";"+FormatContext("Pagename:--s1--",PageName, "")));
			}
			if(objErrors.Count() > 0)
		  {
		    objRetVal = new ErrorList(objErrors);
		  }
    	return objRetVal;
		}

		public override void ProcessCommand(StringTable objRequParam)
		{
			if(objRequParam.Contains("setfirewall"))
			{
				StringTable objNotifyParam = new StringTable();
				objNotifyParam.Add(ObserverConstants.MT_OBSERVER_CommandKey,ObserverConstants.MT_OBSERVER_Command_Firewall);
				ResultBase objResult= ApplyFirewallSettings(objNotifyParam, objRequParam);
				if(objResult.IsValid())
				{
					MaintenanceController.NOTIFY_MtObservers(objNotifyParam,
					  new MtObserverCallback(this.MtObserverCallback));
				}
				else
				{
					AddErrors(objResult.Error());
				}
			}
			else
			{
				StringTable objNotifyParam = new StringTable();
				objNotifyParam.Add(ObserverConstants.MT_OBSERVER_CommandKey,ObserverConstants.MT_OBSERVER_Command_GetFirewallSettings);
				MaintenanceController.NOTIFY_MtObservers(objNotifyParam,
					new MtObserverCallback(this.MtObserverCallback));
			}
		}

		public override void MtObserverCallback(StringTable objMtObserverParam)
		{
			firewallSettings = objMtObserverParam;
		}

		private ResultBase ApplyFirewallSettings(StringTable objNotifyParam, StringTable objRequParam)
		{
			string firewall = objRequParam.Get("firewall");
			string netmask = objRequParam.Get("netmask");
			objNotifyParam.Add("firewall",firewall);
			objNotifyParam.Add("netmask",netmask);
			return ValidateHost(netmask);
		}

		private byte[] ConvertHttpStringToBinary(string text)
		{
		  byte[] objRetVal = null;
		  if(text != null)
		   {
		    objRetVal = System.Text.Encoding.UTF8.GetBytes(text);
		  }
		  return objRetVal;
		}

		private bool IsIpString(string text)
		{
			bool ip_verified = false;
        	if (text != null && text.Length > 0)
			{
            	byte[] bytes = ConvertHttpStringToBinary(text);
				if(bytes.Length <= 15)
				{
					ip_verified = true;
					for(int i=0; i<bytes.Length && ip_verified != false; i++)
					{
						byte c = bytes[i];
						if((c < 0x30 || c > 0x39) )
						{
							if(c != 0x2e)
							{
								ip_verified=false;
							}
						}
					}
				}
			}
        	return ip_verified;
		}

		private ResultBase ValidateHost(string host)
		{
			ResultBase objRetVal = new SuccessResult();

			try
			{
				if(IsIpString(host))
				{
    	    		objRetVal = ValidateIp(host);
				}
				else
			  	{
      				throw new Exception("Invalid ip setting!");
    	    	}
        	}
			catch(Exception e)
        	{
        		objRetVal = ErrorCatalog.GetError("ValidateHost", e.Message+";"+FormatContext("Host:--s1--",host, ""));
      		}
      		return objRetVal;
		}

		private ResultBase ValidateIp(string host)
		{
			ResultBase objRetVal = new SuccessResult();

			try
			{
				string[] parts = host.Split(new char[]{'.'});
				if(parts.Length<4 || parts.Length >4)
				{
					throw new Exception("Invalid ip format!");
				}
				for(int i=0;i<parts.Length;i++)
				{
					int part = Int32.Parse(parts[i]);
					if(part<0 || part>255)
					{
						throw new Exception("At least on ip address octet is out of valid range!");
					}
				}
			}
			catch(Exception e)
			{
				objRetVal = ErrorCatalog.GetError("ValidateIp", e.Message+";"+FormatContext("Ip:--s1--",host, ""));
			}
			return objRetVal;
		}


		private string InsertErrorMessages(string html)
		{
			StringBuilder oStrBuilder = new StringBuilder();
		    string htmlTemplate = "<div zx547='formerror'><%error%></div>";
			for(int loopCounter = 0; loopCounter<messages.Count(); loopCounter++)
			{
				oStrBuilder.Append(htmlTemplate.Replace("<%error%>", (string)messages.Get(loopCounter)));
			}

			html = html.Replace("<%errormessages%>", oStrBuilder.ToString());

		    return html;
		}

		private void AddErrors(ErrorList objError)
		{
			if(objError != null)
			{
				for(int loopCounter = 0; loopCounter < objError.Count(); loopCounter++)
				{
					messages.Add(objError.GetMessage(loopCounter));
				}
			}
		}

		public override string Render()
		{
			string strRetVal = base.Render();
			string ipChecked="";
			string netChecked="";
			string offChecked="";
			string netmask="";
			if(firewallSettings!=null)
			{
				string firewall = firewallSettings.Get("firewall");
				if(firewall == "net")
				{
					netChecked = "checked";
				}
				else if(firewall=="off")
				{
					offChecked = "checked";
				}
				else
				{
					ipChecked = "checked";
				}
				netmask = firewallSettings.Get("netmask");
			}
			strRetVal = strRetVal.Replace("<%ip%>",ipChecked);
			strRetVal = strRetVal.Replace("<%net%>",netChecked);
			strRetVal = strRetVal.Replace("<%off%>",offChecked);
			strRetVal = strRetVal.Replace("<%netmask%>",netmask);

			strRetVal = InsertErrorMessages(strRetVal);

			return strRetVal;
		}
	}
}
