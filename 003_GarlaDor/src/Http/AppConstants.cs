using System;
using System.IO;
using System.Text;
using GarlaDor.Common;

namespace GarlaDor.Http
{
	public class AppConstants
	{
		// product version, dotted numbers (compared by UpdateItem.IsApplicable)
		public static string VERSION = "1.0.0";

		// code pages: raw http text, warning pages, maintenance pages
		public static int CP_HTTP = 65001;
		public static int CP_IDNCCD_RESPONSE = 65001;
		public static int CP_MAINTAINACNE = 65001;

		// application base (parent of Config/) and folder of the binaries
		public static string FOLDERBASE_CONFIG = "";
		public static string FOLDERBASE_APPLICATION = "";
		// config values with this prefix are relative to FOLDERBASE_CONFIG
		public static string FOLDER_FILTER_PREFIX = "Config";

		public static string TraceKey_TRACEING_Flag = "traceing";
		public static string TraceFileKey_WFL = "log_file_wfl";
		public static string TraceFileKey_GLOB_Lookup_Error = "log_file_lookup_error";
		public static string TraceLevelKey_GLOB_Lookup_Error = "log_level_lookup_error";

		public static int GET_CodePage(string strCodePage)
		{
			int iCodePage = 65001;
			try
			{
				if (strCodePage != null && strCodePage.Trim() != "")
				{
					int iValue = 0;
					if (int.TryParse(strCodePage.Trim(), out iValue))
					{
						iCodePage = Encoding.GetEncoding(iValue).CodePage;
					}
					else
					{
						iCodePage = Encoding.GetEncoding(strCodePage.Trim()).CodePage;
					}
				}
			}
			catch (Exception)
			{
			}
			return iCodePage;
		}

		// configBase is the application base, or a config file below <base>/Config/
		public static ResultBase SET_FolderBase(string configBase, string configName)
		{
			ResultBase objResult = new SuccessResult();
			try
			{
				string strBase = configBase;
				if (File.Exists(strBase))
				{
					strBase = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(strBase)));
				}
				if (strBase == null || !Directory.Exists(strBase == "" ? "." : strBase))
				{
					return ErrorCatalog.GetError("CHttpConst.SET_FolderBase", "folder not found: " + configBase + " (" + configName + ")");
				}
				string strSep = AppGlobals.FOLDER_SEPARATOR.ToString();
				if (strBase != "" && !strBase.EndsWith(strSep))
				{
					strBase += strSep;
				}
				FOLDERBASE_CONFIG = strBase;
				FOLDERBASE_APPLICATION = strBase;
				AppGlobals.FOLDERBASE_APP = strBase;
			}
			catch (Exception e)
			{
				objResult = ErrorCatalog.GetError("CHttpConst.SET_FolderBase", e.Message);
			}
			return objResult;
		}
	}
}
