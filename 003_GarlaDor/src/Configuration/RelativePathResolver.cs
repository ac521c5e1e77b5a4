using System;
using GarlaDor.Common;

namespace GarlaDor.Configuration
{
	public class RelativePathResolver
	{
	
		public static string FOLDER_FILTER_PREFIX = "";
		public static string FOLDER_BASE = "";
		public static char ch_FileSystemFolderSeparator = AppGlobals.FOLDER_SEPARATOR ;
		
		public static string RESET_Relative2AbsolutePath(string strValue)
		{
			string strRet = strValue;
			try
			{
				if(strValue != null && strValue != "")
				{
					if(FOLDER_BASE != "")
					{
						if(strValue.IndexOf(FOLDER_BASE) >= 0)
						{
							strValue = strValue.Remove( 0, FOLDER_BASE.Length );

							if(strValue.StartsWith(ch_FileSystemFolderSeparator.ToString() ))
							{
								strValue = strValue.TrimStart(  ch_FileSystemFolderSeparator );
							}
						}
					}
				}
				strRet = strValue;
			}
			catch(Exception exc)
			{
				strRet = strValue;
			}
			
			return strRet;
		}
		
		
		public static void SET_Relative2AbsolutePath(StringTable objConfig)
		{
			if(objConfig != null && FOLDER_BASE.Length >0 && FOLDER_FILTER_PREFIX.Length > 0)
			{
				for( int i = 0 ; i < objConfig.Count ( ) ; i++ )
				{	
					string szKey = objConfig.GetKeyAt( i );
					string szValue = objConfig.Get( i );
					string szValueLo = szValue.ToLower() ;
					if( szValueLo.IndexOf( FOLDER_FILTER_PREFIX.ToLower() ) == 0)
					{
						objConfig.SetValue( szKey,  FOLDER_BASE+ szValue );
					}
				}
			}
		}
	}
}
