/*
 * Runs custom actions for a setup run. On commit it can write a NOIECTRL marker file into the
 * target folder and start the installed application. On uninstall it kills a named process,
 * removes that name's autostart entries, restores proxy registry values listed in
 * proxysettings.txt, and deletes the known marker files. All inputs come from the
 * Context.Parameters keys target, iectrl, app, launch and process. Every step sits in a try/catch
 * that swallows exceptions, so a failing step never aborts the installer and later steps still
 * run.
 */
namespace CtrlInstaller
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.Diagnostics;
	using System.IO;
	using Microsoft.Win32;

	/// <summary>
	/// RunInstaller(true) makes installer tools pick up this class when they process the assembly.
	/// </summary>
	[RunInstaller(true)]
	public class CtrlInstaller : Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		public CtrlInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Install and Rollback do nothing, so all work happens in Commit and Uninstall.
		/// </summary>
		public override void Install(IDictionary savedState)
		{}

		public override void Rollback(IDictionary savedState)
		{}


		public override void Commit(IDictionary savedState)
		{
			try
			{
				// Both target and iectrl must be passed, since the marker path is built from
				// target.
				if(Context.Parameters.ContainsKey("target") && Context.Parameters.ContainsKey("iectrl"))
				{
					string strTargetPath = Context.Parameters["target"];

					// Appending a backslash turns "C:\App" into "C:\App\" so the marker lands
					// inside the folder.
					if(!strTargetPath.EndsWith(@"\"))
						strTargetPath += @"\";

					//Internet Explorer Control deactivated?
					if(Context.Parameters["iectrl"]=="" || Context.Parameters["iectrl"]=="0")
					{
						// Reached when iectrl is empty or "0". The file's presence is the flag, so
						// an existing file is left untouched and a failed write is ignored.
						if(!File.Exists(strTargetPath + "NOIECTRL"))
						{
							try
							{
								StreamWriter MYSW = File.CreateText(strTargetPath + "NOIECTRL");
								MYSW.WriteLine("NOIECTRL");
								MYSW.Close();
							}
							catch(Exception)
							{
							}
						}
					}
				}

				//Launch your application?
				if(Context.Parameters.ContainsKey("target") && Context.Parameters.ContainsKey("app") && Context.Parameters.ContainsKey("launch") && Context.Parameters["launch"]=="1"
					&& File.Exists(Context.Parameters["target"] + @"\" +  Context.Parameters["app"]))
				{
					// Launch happens only when launch is exactly "1" and target\app exists. With
					// UseShellExecute the shell starts the file and Commit does not wait for it.
					string strFullPath = Context.Parameters["target"] + @"\" +  Context.Parameters["app"];
					ProcessStartInfo startInfo = new ProcessStartInfo(strFullPath);
					startInfo.UseShellExecute = true;
					startInfo.CreateNoWindow = false;
					Process.Start(startInfo);
				}
			}
			catch(Exception)
			{
			}
		}// Commit


		public override void Uninstall(IDictionary savedState)
		{
			try
			{
				// If your application needs something special while uninstalling
				// and if you know, that the application has been correctly installed on the client machine
				// and your program is running on this machine => this is the correct place to put your code here

				/************************************
				 * e.g. Close your application if the user didn't close it before
				 * - this is important if you uninstall your application like e.g. a plugin for a host application)
				 *************************************/
				try
				{
					if(Context.Parameters.ContainsKey("process"))
					{
						string strProcessName = Context.Parameters["process"];
						//Find process name
						bool bFound = false;
						// Looks for a running process named exactly as the process parameter or
						// that name plus ".exe", stopping at the first match. In the ".exe" case
						// the suffixed name is used for the lookup below.
						int iProcessCount = Process.GetProcesses().Length;
						for(int i=0;i<iProcessCount && !bFound;i++)
						{
							string strTemp = Process.GetProcesses()[i].ProcessName;
							if(strTemp==strProcessName)
							{
								bFound = true;
							}
							else if(strTemp==strProcessName + ".exe")
							{
								strProcessName = strProcessName + ".exe";
								bFound = true;
							}
						}
						if(bFound)
						{
							try
							{
								// Kills every process that has the matched name.
								Process[] arrProcesses =  Process.GetProcessesByName(strProcessName);
								if(arrProcesses.Length>0)
								{
									for(int i=0;i<arrProcesses.Length;i++)
										arrProcesses[i].Kill();
								}
							}
							catch(Exception)
							{
							}
						}
					}
				}
				catch(Exception)
				{
				}

				/***********************************
				 * e.g. Remove settings from the registry key 'HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Run'
				 * e.g. Value <APPLICATIONNAME>=<filepath>
				 **********/
				try
				{
					if(Context.Parameters.ContainsKey("process"))
					{
						string strProcessName = Context.Parameters["process"];
						// The process name doubles as the value name looked up under the Run keys.
						CANCEL_AutostartInRegistry(strProcessName);
					}
				}
				catch(Exception)
				{
				}


				/***********************************
				 * e.g. 1. Cancel regisgry settings
				 *		 2. Cleanup your status files on the disk:
				 * - Known status files: NOIECTRL, FIRSTUSE, NONOTIFY, NOENDNOTIFY, NOSTOPNOTIFY, NOAUTOSTARTCTRL
				 **********/
				try
				{
					if(Context.Parameters.ContainsKey("target"))
					{
						string strTargetPath = Context.Parameters["target"];

						if(!strTargetPath.EndsWith(@"\"))
							strTargetPath += @"\";
						
						// Proxy values are restored before the marker files are removed, and the
						// settings file itself is deleted by that call.
						CLEAN_ProxySettingsInRegistry(strTargetPath + "proxysettings.txt");

						CLEAN_StateFiles(strTargetPath);
					}
				}
				catch(Exception)
				{
				}
			}
			catch(Exception)
			{
			}
		}//Uninstall

		/// <summary>
		/// Deletes each of the six marker files that exists. The path is first normalized to end in
		/// a backslash, and any exception silently ends the remaining deletions.
		/// </summary>
		public static void CLEAN_StateFiles(string strPath)
		{
			try
			{
				if(!strPath.EndsWith(@"\"))
					strPath += @"\";

				//NOIECTRL
				if(File.Exists(strPath + "NOIECTRL"))
				{
					File.Delete(strPath + "NOIECTRL");
				}
				//FIRSTUSE
				if(File.Exists(strPath + "FIRSTUSE"))
				{
					File.Delete(strPath + "FIRSTUSE");
				}
				//NONOTIFY
				if(File.Exists(strPath + "NONOTIFY"))
				{
					File.Delete(strPath + "NONOTIFY");
				}
				//NOENDNOTIFY
				if(File.Exists(strPath + "NOENDNOTIFY"))
				{
					File.Delete(strPath + "NOENDNOTIFY");
				}
				//NOSTOPNOTIFY
				if(File.Exists(strPath + "NOSTOPNOTIFY"))
				{
					File.Delete(strPath + "NOSTOPNOTIFY");
				}
				//NOAUTOSTARTCTRL
				if(File.Exists(strPath + "NOAUTOSTARTCTRL"))
				{
					File.Delete(strPath + "NOAUTOSTARTCTRL");
				}
			}
			catch(Exception)
			{
			}
		} //STATE FILES


		/// <summary>
		/// Only the first line that is neither empty nor the single character "【" is passed to
		/// CANCEL_ProxySettingsInRegistry, and then the file is deleted. Splitting on both '\r' and
		/// '\n' leaves empty entries between CRLF pairs, which the check skips.
		/// </summary>
		public static void CLEAN_ProxySettingsInRegistry(string strSettingsFile)
		{
			try
			{
				if(System.IO.File.Exists(strSettingsFile))
				{
					System.IO.FileStream MYFS = new FileStream(strSettingsFile,System.IO.FileMode.Open,System.IO.FileAccess.Read);
					System.IO.StreamReader MYSR = new StreamReader(MYFS);
					string strContent = MYSR.ReadToEnd();
					bool bFound=false;
					string[] pArrLines = strContent.Split(new char[]{'\r','\n'});
					for(int i=0;i<pArrLines.Length && !bFound;i++)
					{
						string strTemp = pArrLines[i];
						if(strTemp!="" && strTemp!="【")
						{
							CANCEL_ProxySettingsInRegistry(strTemp);
							bFound = true;
						}
					}
					MYSR.Close();
					MYFS.Close();
					System.IO.File.Delete(strSettingsFile);
				}
			}
			catch(Exception)
			{
			}
		}
//PROXY SETTINGS

		public static void CANCEL_ProxySettingsInRegistry(string strProxySettings)
		{
			try
			{
				Microsoft.Win32.RegistryKey MYRK = null;
				// Expects "Hive,SubKeyPath,ValueName>RemoveText<BackupText". Any hive other than
				// "LocalMachine" opens CurrentUser. A comma inside any part breaks the three-part
				// count, and then nothing changes.
				string[] arrSettings = strProxySettings.Split(',');
				if(arrSettings.Length==3)
				{
					string strHKEY = arrSettings[0];
					string strPath = arrSettings[1];
					string strValue = arrSettings[2];

					string[] arrValue = strValue.Split('>');
					if(arrValue.Length==2)
					{
						try
						{
							MYRK = Microsoft.Win32.Registry.CurrentUser;
							if(strHKEY=="LocalMachine")
								MYRK = Microsoft.Win32.Registry.LocalMachine;
							MYRK = MYRK.OpenSubKey(strPath,true);

							if(ExistsValue(MYRK.GetValueNames(),arrValue[0]))
							{
								object oValue = MYRK.GetValue(arrValue[0]);
								if(oValue!=null)
								{
									string strSrcValue = (string)oValue;
									string strCancelValue = arrValue[1];

									string[] arrCancelValue = strCancelValue.Split('<');
									if(arrCancelValue.Length==2)
									{
										strCancelValue = arrCancelValue[0];
										string strBackupValue = arrCancelValue[1];

										// A case-insensitive containment test comes first. Then
										// every occurrence of the cancel text is removed,
										// regex-escaped and case-insensitively.
										if(strSrcValue.Trim().ToLower().IndexOf(strCancelValue.Trim().ToLower())>=0)
										{
											strSrcValue = System.Text.RegularExpressions.Regex.Replace(strSrcValue.Trim(),System.Text.RegularExpressions.Regex.Escape(strCancelValue.Trim()),"",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
											// Example: "X;A;Y" with cancel "A" becomes "X;;Y".
											// Trimming strips only the outer semicolons, and
											// backup "B" then gives "X;;Y;B".
											if(strSrcValue.Trim().Length>0)
											{
												strSrcValue = strSrcValue.TrimStart(';');
												strSrcValue = strSrcValue.TrimEnd(';');
												if(strBackupValue.Trim()!="")
													strSrcValue = strSrcValue  + ";" + strBackupValue;
												MYRK.SetValue(arrValue[0],strSrcValue);
											}
											else
											{
												// If nothing remains, the value becomes the backup
												// text. With no backup, ProxyEnable is set to 0 in
												// the same key to turn the proxy off.
												MYRK.SetValue(arrValue[0],strBackupValue.Trim());
												if(strBackupValue.Trim()=="")
													MYRK.SetValue("ProxyEnable",0);
											}
										}
									}
								}
							}
							MYRK.Close();
						}
						catch(Exception)
						{
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}



		/// <summary>
		/// Removes the value named ApplicationName from the Run key under LocalMachine, then under
		/// CurrentUser. Each hive has its own try, so a failure on the first, such as missing
		/// rights, doesn't skip the second.
		/// </summary>
		public static void CANCEL_AutostartInRegistry(string ApplicationName)
		{
			try
			{
				Microsoft.Win32.RegistryKey MYRK = null;
				string strPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"; 
							

				try
				{
					MYRK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strPath,true);
					if(ExistsValue(MYRK.GetValueNames(),ApplicationName))
					{
						MYRK.DeleteValue(ApplicationName);
					}
					MYRK.Close();
				}
				catch(Exception)
				{
				}

				try
				{
					MYRK = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strPath,true);
					if(ExistsValue(MYRK.GetValueNames(),ApplicationName))
					{
						MYRK.DeleteValue(ApplicationName);
					}
				}
				catch(Exception)
				{
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Exact, case-sensitive linear search that returns false for a null array.
		/// </summary>
		public static bool ExistsSubKey(string[] subKeys, string strSubKey)
		{
			bool bResult = false;
			if(subKeys!=null)
			{
				for(int i=0;i<subKeys.Length && !bResult;i++)
				{
					if(subKeys[i]==strSubKey)
						bResult = true;
				}
			}
			return bResult;
		}
		/// <summary>
		/// Same search as ExistsSubKey, used to confirm a value name before reading or deleting it.
		/// </summary>
		public static bool ExistsValue(string[] values, string strSubKey)
		{
			bool bResult = false;
			if(values!=null)
			{
				for(int i=0;i<values.Length && !bResult;i++)
				{
					if(values[i]==strSubKey)
						bResult = true;
				}
			}
			return bResult;
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
