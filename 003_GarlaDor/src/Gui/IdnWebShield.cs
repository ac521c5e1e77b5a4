using System;
using System.Text;
using System.IO;
using GarlaDor.Common;
using GarlaDor.Http;


namespace GarlaDor.Gui
{
	public class IdnWebShield : System.ServiceProcess.ServiceBase ,IMessageWriter
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		private string		 m_strApplicationBase	= "";

		HttpProxyService m_oHttp = null;
		
		IdnWebShieldMMCPro m_objMMC = null;

		public IdnWebShield()
		{
			InitializeComponent();
		}

		private void InitializeComponent() 
		{
			this.ServiceName = "IdnWebShield";
		}

		/// <summary> 
		/// Clean up any resources being used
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
		/// This method is called by the Service Control Manager when the service
		/// is started. Code to perform initialization on service startup (such as
		/// creating additional threads) should be put in this procedure and must
		/// return to the SCM as soon as possible (generally within 1 second).
		/// </summary>
		protected override void OnStart(string[] args)
		{
			bool bFoundMmc = false;
			//	set global event handler to write to the windows eventlog (also the messages of a failed start below)
			EventLogWriter.SET_EVENT_LOG_OBJ( this.EventLog );	
			
			try
			{
				if (args.Length > 0)
				{
					string folder_First_parameter = args[0];
					
					if(System.IO.Directory.Exists(folder_First_parameter))
					{
						 
						if(!folder_First_parameter.EndsWith("\\"))
						{
							folder_First_parameter +=  "\\";
						}
						
						      
						folder_First_parameter +=RegistryHelper.CONFIG_BASE+RegistryHelper.APP_KEY_PRO+".xml";
						if(System.IO.File.Exists( folder_First_parameter ))
						{
							bFoundMmc = true;

							m_strApplicationBase = folder_First_parameter;
						}
					}
				}

				if(!bFoundMmc)
				{

					ResultBase objLoadFolderError =  AppGlobals.SET_FolderBase(RegistryHelper.APP_KEY_PRO);
					
					if(objLoadFolderError.IsValid())
					{
						string szMmcDir = AppGlobals.FOLDERBASE_APP;

						if(!szMmcDir.EndsWith("\\"))
						{
							szMmcDir +=  "\\";
						}

						szMmcDir +=RegistryHelper.CONFIG_BASE+RegistryHelper.APP_KEY_PRO+".xml";

						if(System.IO.File.Exists( szMmcDir ))
						{
							bFoundMmc = true;
							
							m_strApplicationBase = szMmcDir;
						}
					}
					else 
					{
						throw new Exception( objLoadFolderError.Error().FormatAll( ) );
					}
					
				}
				
				
				if(bFoundMmc)
				{
			
					string szApplicationBaseCon = m_strApplicationBase;
					//	define a mmc configuration for http proxy

					m_oHttp = HttpProxyService.NEW_HTTP_PROXY();

					ResultBase objError = m_oHttp.LoadConfig( m_strApplicationBase, szApplicationBaseCon);
	
					m_oHttp.SetOutput( this );
					if(!objError.IsValid())
					{
						
						string s = objError.Error().FormatAll()+";"+	GET_CONTEXT_EVENT("Config File:--s1--,Time:--s2--", szApplicationBaseCon, CONVERT_DATETIME2STRING ( DateTime.Now )); 
				
						EventLogWriter.SetEventLogERROREntry(s);
					}
					else
					{
						//Start HttpProxy via mmc
						m_oHttp.StartServices();

						string strLogMessage = m_oHttp.GetServerStatus( );
						string s = "IdnWebShield started with success! "+strLogMessage+";"+
							GET_CONTEXT_EVENT("Config File:--s1--,Time:--s2--", szApplicationBaseCon, CONVERT_DATETIME2STRING ( DateTime.Now )); 
				
						EventLogWriter.SetEventLogINFOEntry(s);
					}

				}
				else
				{
					EventLogWriter.SetEventLogWARNINGEntry("IdnWebShield cannot start at least on parameter is missing!");
				}
			}

			catch(Exception e)
			{
				EventLogWriter.SetEventLogERROREntry("IdnWebShield cannot start due to an exception! "+e.Message);
			}
		}

		/// <summary> 
		/// This method is called by the Service Control Manager when the service
		/// is stopped. Code to perform clean-up should be put here.
		/// </summary>
		protected override void OnStop()
		{
			if(m_oHttp != null)
			{
				m_oHttp.StopServices();
				EventLogWriter.SetEventLogINFOEntry("IdnHttpProxy has been stopped! "+	CONVERT_DATETIME2STRING ( DateTime.Now ) );
				try
				{
					System.Threading.ThreadPool.QueueUserWorkItem(delegate { System.Threading.Thread.Sleep(1000); Environment.Exit(0); });	// the proxy's pools run in foreground threads: ends the process after OnStop has returned to the service control manager
				}
				catch(Exception e)
				{
				}
			}
		}

		
		private string CONVERT_DATETIME2STRING(DateTime dt_ )
		{
			StringBuilder oSb  = new StringBuilder();
			
			oSb.Append(dt_.Day.ToString( ));
			oSb.Append(".");
			oSb.Append(dt_.Month.ToString( ));
			oSb.Append(".");
			oSb.Append(dt_.Year.ToString( ));
			oSb.Append(" ");
			oSb.Append(dt_.Hour.ToString( ));
			oSb.Append(":");
			oSb.Append(dt_.Minute.ToString( ));
			oSb.Append(":");
			oSb.Append(dt_.Second.ToString( ));
			oSb.Append(" ");
			oSb.Append(dt_.Millisecond.ToString( ));


			return oSb.ToString();
		}

		public void write(string szMessage)
		{
			try
			{
				EventLogWriter.SetEventLogINFOEntry( szMessage );
			}
			catch(Exception e)
			{
			}
		}

		public void write_binary(byte[] aData, string szMessage)
		{
		}

		public void write_binary( byte[] strMessage )
		{
		}

		private string GET_CONTEXT_EVENT(string szTpl, string s1, string s2)
		{
			string szRet = "CONTEXT: ";

			try
			{
				szTpl = szTpl.Replace( "--s1--", s1 );
				szTpl = szTpl.Replace( "--s2--", s2 );

				szRet +=szTpl;
			}
			catch(Exception e)
			{
			}
			szRet +=" ";
			return szRet;
		}
	}	
}
