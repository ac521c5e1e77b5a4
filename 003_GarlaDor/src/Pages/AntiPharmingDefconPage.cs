using System;

using System.Text;

using GarlaDor.Common;
using GarlaDor.Pages;

using GarlaDor.Http;
using GarlaDor.DynamicConfig;
using GarlaDor;

namespace GarlaDor.Pages
{
	public class AntiPharmingDefconPage: PageBase
	{
		private MessageList messages = null;

		private AntiPharmingDefconPage(){}
		public AntiPharmingDefconPage(string pageName, StringTable objPageConfig, PageController objPageCtrl): base(pageName, objPageConfig, objPageCtrl)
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
				objErrors.Add(ErrorCatalog.GetError("CMtPageDefcon.Init", e.Message+";"+FormatContext("Pagename:--s1--",PageName, "")));
			}
			if(objErrors.Count() > 0)
		  {
		    objRetVal = new ErrorList(objErrors);
		  }
    	return objRetVal;
		}

		public override void ProcessCommand(StringTable objRequParam)
		{
			try
			{
				if(objRequParam.Contains("setdefcon") && objRequParam.Contains("defcon"))
				{
					  DynamicFlagsConfig oSettings = DynamicFlagsConfig.GET_Instance();
					  if(DynamicFlagsConfig.IS_MASTER_CTRL == false)
					  {
						  string strDefcon = objRequParam.Get("defcon");
						  int defcon = Int32.Parse(strDefcon);
						  if(defcon>=1 && defcon<=4)
						  {
							  ResultBase objResult = oSettings.UpdateDefconLevel(defcon, true);
							  if(objResult.IsValid())
							  {
								  objResult = oSettings.SaveFlags();
							  }

							  if(!objResult.IsValid())
							  {
									throw new Exception(objResult.Error().FormatAll());
							  }
						  }
						  else
						  {
								throw new Exception("Quoted DefCon flag is out of range!");
						  }
					  }
					  else
					  {
							messages.Add("Defcon::MasterCtrl INFORMATION: "+DynamicFlagsConfig.MASTER_CTRL_NOTIFY);
					  }
				}
			}
			catch(Exception e)
        	{
					AddErrors(ErrorCatalog.GetError("CMtPageDefcon::ProcessCommand", e.Message));
      	}
		}

		public override void MtObserverCallback(StringTable objMtObserverParam)
		{
		}

		private byte[] ConvertHttpStringToBinary(string text)
		{
		  byte[] objRetVal = null;
		  if(text != null)
		   {
		    objRetVal = Encoding.UTF8.GetBytes(text);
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
			string l1Checked="";
			string l2Checked="";
			string l3Checked="";
			string l4Checked="";
			string css1 = "tdinnereven";
			string css2 = "tdinnereven";
			string css3 = "tdinnereven";
			string css4 = "tdinnereven";

			int currentDefcon = DynamicFlagsConfig.PHARMING_DEFCON;

			if(currentDefcon == 1)
			{
				l1Checked ="checked";
				css1 = "tdinnerhighlighted";
			}
			else if(currentDefcon == 2)
			{
				l2Checked ="checked";
				css2 = "tdinnerhighlighted";
			}
			else if(currentDefcon == 3)
			{
				l3Checked ="checked";
				css3 = "tdinnerhighlighted";
			}
			else if(currentDefcon == 4)
			{
				l4Checked ="checked";
				css4 = "tdinnerhighlighted";
			}

			strRetVal = strRetVal.Replace("<%1%>",l1Checked);
			strRetVal = strRetVal.Replace("<%2%>",l2Checked);
			strRetVal = strRetVal.Replace("<%3%>",l3Checked);
			strRetVal = strRetVal.Replace("<%4%>",l4Checked);
			strRetVal = strRetVal.Replace("<%css1%>",css1);
			strRetVal = strRetVal.Replace("<%css2%>",css2);
			strRetVal = strRetVal.Replace("<%css3%>",css3);
			strRetVal = strRetVal.Replace("<%css4%>",css4);

			strRetVal = InsertErrorMessages(strRetVal);

			return strRetVal;
		}
	}
}
