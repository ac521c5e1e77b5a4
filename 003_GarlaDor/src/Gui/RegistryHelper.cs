using System;
using Microsoft.Win32;
using GarlaDor.Common;


namespace GarlaDor.Gui
{
	public class RegistryHelper
	{
		public static string CONFIG_BASE  = "Config\\";
		public static string APP_BASE_FOLDER  = "Dorrolix_TM";
		public static string APP_KEY_PRO	= "IdnWebShieldPro";
		public static string APP_KEY_MY	= "WelteDexWebShield";
		public static string APP_INSTALL_DIR = "InstallDir";

		public static void SET_AutostartInRegistry(string ApplicationName, string ApplicationCall)
		{
				
			try
			{
				RegistryKey rk = null;
				bool bTried = true;
				string strKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

				try
				{

					rk = Registry.LocalMachine.OpenSubKey(strKey, true);
					bool bRequired = true;
					if(ExistsValue( rk.GetValueNames(), ApplicationName ))
					{
						object objValue = rk.GetValue(ApplicationName);

						if(objValue != null)
						{
							string strValue = objValue.ToString();

							if(ApplicationCall !=strValue )
							{
								bRequired = true;
							}
							else 
							{
								bRequired = false;
							}
						}
					}

					if( bRequired )
					{
						rk.SetValue(ApplicationName, ApplicationCall);
					}
				}
				catch(Exception exc)
				{
				
					bTried = false;
				}

				if( !bTried )
				{
					try
					{
						rk = Registry.CurrentUser.OpenSubKey(strKey, true);
						bool bRequired = true;
						if(ExistsValue( rk.GetValueNames(), ApplicationName ))
						{
							object objValue = rk.GetValue(ApplicationName);

							if(objValue != null)
							{
								string strValue = objValue.ToString();

								if(ApplicationCall !=strValue )
								{
									bRequired = true;
								}
								else 
								{
									bRequired = false;
								}
							}
						}
						if( bRequired )
						{
							rk.SetValue(ApplicationName, ApplicationCall);
						}
						}
					catch(Exception exc)
					{
						
						bTried = false;
					}
				}
			}
			catch(Exception exc)
			{
			}
		}

		public static string GET_InstallDirFromRegistry( string app_key )
		{
			string strRet = "";

			try
			{
				RegistryKey rk = null;
				string strKey = "Software\\";

				rk = Registry.CurrentUser.OpenSubKey(strKey, false);

				bool bTried = true;
				if(RegistryHelper.ContainsSubKey( rk.GetSubKeyNames(), APP_BASE_FOLDER ))
				{
					rk = rk.OpenSubKey( APP_BASE_FOLDER );
					if(RegistryHelper.ContainsSubKey( rk.GetSubKeyNames(), app_key ))
					{
						rk = rk.OpenSubKey( app_key );
						
						object objValue = rk.GetValue(APP_INSTALL_DIR);

						if(objValue != null)
						{
							try
							{
								strRet = objValue.ToString();
								bTried = true;
							}
							catch(Exception exc)
							{
							}
						}
					}
				}

				if( !bTried )
				{

					rk = Registry.CurrentUser.OpenSubKey(strKey, false);
						
					if(RegistryHelper.ContainsSubKey( rk.GetSubKeyNames(), APP_BASE_FOLDER ))
					{
						rk = rk.OpenSubKey( APP_BASE_FOLDER );
						if(RegistryHelper.ContainsSubKey( rk.GetSubKeyNames(), app_key ))
						{
							rk = rk.OpenSubKey( app_key );
						
							object objValue = rk.GetValue(APP_INSTALL_DIR);

							if(objValue != null)
							{
								try
								{
									strRet = objValue.ToString();
	
									bTried = true;
								}
								catch(Exception exc)
								{
								
								}
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				strRet = GuiConstants.GUI_Exception + ": "+ e.Message;
			}
			return strRet;
		}

		public static bool ContainsSubKey(string[] subKeys, string strSubKey)
		{
			bool ret = false;
			if(subKeys != null)
			{
				for(int i=0; i < subKeys.Length && !ret; i++)
				{
					if(string.Compare(subKeys[i], strSubKey, true) == 0)	// key names are case-insensitive (mono lists them in lower case)
					{
						ret = true;
					}
				}
			}

			return ret;
		}

		public static bool ExistsValue(string[] values, string strSubKey)
		{
			bool ret = false;
			if(values != null)
			{
				for(int i=0; i < values.Length && !ret; i++)
				{
					if(values[i] == strSubKey)
					{
						ret = true;
					}
				}
			}

			return ret;
		}
	}
}
