using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Pages
{
	public class TemplatePage : PageBase
	{
		private string headerFile = "";
		private string footerFile = "";
		private string stylesFile = "";
		private string headerTextFile = "";
		private string headerImageFile = "";
		private string imagesFolder = "";
		private LogoController logoController = null;
		
		private string notifyContext = ObserverConstants.CONST_MT_CTX_NOTIFY;
		
		
		private string language = "en";
		TemplatePage()
		{

		}
		public TemplatePage(string pageName,StringTable objPageConfig,PageController objPageCtrl):base(pageName,objPageConfig,objPageCtrl)
		{
			logoController = LogoController.GET_Instance();
		}
		public override ResultBase Init()
		{
			ResultBase result = new SuccessResult();
			ErrorList objErrors = new ErrorList();
			try
			{
				ResultBase objRes = base.Init ();
				if(objRes.IsValid() == false)
				{
					objErrors.Add(objRes.Error());
				}
				StringBuilder loadBuff = new StringBuilder();
				
				string fileHeader = Config.Get("header");
				if(fileHeader != null && fileHeader != "")
				{
					headerFile = fileHeader;
					FileAccess resReader1 = new FileAccess();
					objRes = resReader1.ReadTextFile(fileHeader, loadBuff,AppConstants.CP_MAINTAINACNE);
					if(objRes.IsValid() == false)
					{
						objErrors.Add (objRes.Error());
					}
					
				}

				string fileLanguage = Config.Get("language");
				if(fileLanguage != null && fileLanguage != "")
				{
					language = fileLanguage;
					DynamicFlagsConfig.SET_Lang(language);
				}

				string fileLogo = Config.Get("logo");
				if(fileLogo != null && fileLogo != "")
				{
					objRes = logoController.Init(fileLogo);
					if(objRes.IsValid() == false)
					{
						objErrors.Add (objRes.Error());
					}
					
				}
				string fileContext = Config.Get("context");

				if(fileContext != null && fileContext != "")
				{
					notifyContext = fileContext;
				}
				
				loadBuff = new StringBuilder();
				string fileFooter = Config.Get("footer");
				if(fileFooter != null && fileFooter != "")
				{
					footerFile = fileFooter;
					FileAccess resReader2 = new FileAccess();
					objRes = resReader2.ReadTextFile(fileFooter, loadBuff,AppConstants.CP_MAINTAINACNE);
					if(objRes.IsValid() == false)
					{
						objErrors.Add (objRes.Error());
					}
					
				}
				loadBuff = new StringBuilder();
				string fileStyles = Config.Get("styles");
				if(fileStyles != null && fileStyles != "")
				{
					stylesFile = fileStyles;
					FileAccess resReader3 = new FileAccess();
					objRes = resReader3.ReadTextFile(fileStyles, loadBuff,AppConstants.CP_MAINTAINACNE);
					if(objRes.IsValid() == false)
					{
						objErrors.Add (objRes.Error());
					}
					
				}
				loadBuff = new StringBuilder();
				string fileHeadertxt = Config.Get("headertxt");
				if(fileHeadertxt != null && fileHeadertxt != "")
				{
					headerTextFile = fileHeadertxt;
					FileAccess resReader4 = new FileAccess();
					objRes = resReader4.ReadTextFile(fileHeadertxt, loadBuff,AppConstants.CP_MAINTAINACNE);
					if(objRes.IsValid() == false)
					{
						objErrors.Add (objRes.Error());
					}
					
				}
				loadBuff = new StringBuilder();
				string fileHeaderimg = Config.Get("headerimg");
				if(fileHeaderimg != null && fileHeaderimg != "")
				{
					headerImageFile = fileHeaderimg;
					FileAccess resReader4 = new FileAccess();
					objRes = resReader4.ReadTextFile(fileHeaderimg, loadBuff,AppConstants.CP_MAINTAINACNE);
					if(objRes.IsValid() == false)
					{
						objErrors.Add (objRes.Error());
					}
					
				}
				imagesFolder = Config.Get("images");				
			}
			catch(Exception exp) 
			{
				objErrors.Add(ErrorCatalog.GetError("CMtPageBase.Init",exp.Message+";"+FormatContext("Pagename:--s1--",PageName,"")));
			}
			if(objErrors.Count() > 0)
			{
				result = new ErrorList(objErrors);
			}
			return result;
		}
		public string GetHeaderText()
		{
			StringBuilder reader = new StringBuilder();
			FileAccess resReader = new FileAccess();
			
			resReader.ReadTextFile(headerTextFile, reader,AppConstants.CP_MAINTAINACNE);
			return reader.ToString();

		}
		
		public string GetLanguage()
		{
			return language;
		}
		
		public string GetHeaderImageHtml()
		{
			StringBuilder reader = new StringBuilder();
			FileAccess resReader = new FileAccess();
			
			resReader.ReadTextFile(headerImageFile, reader,AppConstants.CP_MAINTAINACNE);
			return reader.ToString();
		}

		public byte[] GetImage(string imageName)
		{
			byte[] result = new byte[0];
			try
			{
				BinaryBuilder objImgBuff = new BinaryBuilder();
				FileAccess resReader = new FileAccess();
				resReader.ReadBinaryFile(imagesFolder+imageName,objImgBuff,AppConstants.CP_MAINTAINACNE);

				string header = GetHeaderImageHtml();
				if(header.Length > 0)
				{					
					BinaryBuilder objReqBuff = new BinaryBuilder();
					string newline = "\r\n";					
					header = header.Replace("<%server%>","IdnHttpProxy/1.0");
					header = header.Replace("<%date%>",DateTime.Now.ToString("r"));
					header = header.Replace("<%poweredby%>","Sample Software Works");
					header = header.Replace("<%contentlength%>",objImgBuff.ToBytes().Length.ToString());
					header = header.Replace("<%httpcontent%>",newline);

					objReqBuff.Append(ConvertHttpStringToBinary(header));
					objReqBuff.Append(objImgBuff.ToBytes());
					result = objReqBuff.ToBytes();
				}
				else
				{
					result = objImgBuff.ToBytes();
				}
				
			}catch(Exception){}
			return result;
		}

		public byte[] GetImage(byte[] imageData)
		{
			byte[] result = new byte[0];
			try
			{
				string header = GetHeaderImageHtml();
				if(header.Length > 0)
				{					
					BinaryBuilder objReqBuff = new BinaryBuilder();
					string newline = "\r\n";					
					header = header.Replace("<%server%>","IdnHttpProxy/1.0");
					header = header.Replace("<%date%>",DateTime.Now.ToString("r"));
					header = header.Replace("<%poweredby%>","Sample Software Works");
					header = header.Replace("<%contentlength%>",imageData.Length.ToString());
					header = header.Replace("<%httpcontent%>",newline);

					objReqBuff.Append(ConvertHttpStringToBinary(header));
					objReqBuff.Append(imageData);
					result = objReqBuff.ToBytes();
				
				}
				
			}catch(Exception){}
			return result;
		}


		public override string Render()
		{
			
			string html = base.Render();

			string part = logoController.GetHeaderHtml(notifyContext,PageName);
			part += RenderTemplate(headerFile);
			html = html.Replace("<%header%>",part);
			html = html.Replace("<%footer%>",RenderTemplate(footerFile));
			part = logoController.GetStylesHtml(notifyContext,PageName);
			part += RenderTemplate(stylesFile);
			
			html = html.Replace("<%styles%>",part);

			return html;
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
