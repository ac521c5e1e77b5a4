using System;
using System.IO;

using GarlaDor.Common;

namespace GarlaDor.Http
{
	public partial class UpdateController : GarlaDor.Configuration.IXmlDataSetLoader
	{
		public static UpdateController Instance = null;

		private int				m_nDebugLevel			= 0;
		private	string			m_sName					= "IBosLwWorkflow.CIdnCCDUpdateCtrl";
		
		private	string			m_sConfigFile			= "";
		private string			m_sBackupFile			= "";
		
		private	DateTime		m_dtLastChange			= System.DateTime.Now;
		private DateTime		m_dtOnlineChange		= System.DateTime.Now;
		private string			m_sSource				= "";
		private GarlaDor.Common.ObjectDictionary	m_objIdnCCDMetaInfoColl		= null;
		private GarlaDor.Common.StringTable			m_objIdnCCDMetaInfo			= null;
		private bool			m_bLoaded				= false;

		private string			m_sXmlHeader		=   "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
		private string			m_sRootStart		=   "<idnccdmetadata>\n";
		private string			m_sRootEnd			=   "</idnccdmetadata>";
		private string			m_sNodeStart		=   "\t<idnccd name=\"<%name%>\">\n";
		private string			m_sPropertiesStart	=   "\t\t<properties>\n";
		private string			m_sProperty			=   "\t\t\t<property key=\"<%key%>\" value=\"<%value%>\" />\n";
		private string			m_sPropertiesEnd	=   "\t\t</properties>\n";
		private string			m_sNodeEnd			=   "\t</idnccd>\n\n";
		
		public UpdateController()
		{
			m_objIdnCCDMetaInfo			= new GarlaDor.Common.StringTable();
			m_objIdnCCDMetaInfoColl		= new GarlaDor.Common.ObjectDictionary();
		}

		public static UpdateController GET_Instance()
		{
			if ( Instance == null )
			{
				Instance = new UpdateController();
			}
			return Instance;
		}

		public GarlaDor.Configuration.XmlParser GetSchema()
		{
			GarlaDor.Configuration.XmlParser e	= new GarlaDor.Configuration.XmlParser();
			e.AddBaseNode( "idnccdmetadata" );
			e.AddPrimaryKey( "idnccd", "name" );
			e.AddKeyValueNode( "properties", "property" );
			return e;
		}

		public GarlaDor.Common.ResultBase ReloadMetaInfo()
		{
			return LoadMetaInfo( m_sConfigFile );
		}

		public GarlaDor.Common.ResultBase ApplyConfig( GarlaDor.Common.StringTable objNewIdnCCDConfig, string sCurrentIdnCcd, string sFile )
		{
			return ReplaceConfig( objNewIdnCCDConfig, sCurrentIdnCcd, sFile );
		}

		public GarlaDor.Common.StringTable GetMetaInfo()
		{
			return m_objIdnCCDMetaInfo;
		}

		public GarlaDor.Common.ObjectDictionary GetMetaInfoCollection()
		{
			return m_objIdnCCDMetaInfoColl;
		}

		// if a new IDN CCD has been added
		// write the file immediately
		public GarlaDor.Common.ResultBase UpdateMetadata( string sSuffix, string sDateTime )
		{
			GarlaDor.Common.ResultBase e	= new GarlaDor.Common.SuccessResult();
			try
			{
				string sCurrent = m_objIdnCCDMetaInfo.Get( "currentidnccd" );
			
				if ( sCurrent.IndexOf( sSuffix ) < 0 )
				{ 
				
					m_objIdnCCDMetaInfo.SetValue( "currentidnccd", sCurrent+" "+sSuffix );
				}
				m_objIdnCCDMetaInfo.SetValue( "lastchange", sDateTime );
				// Backup
				e = SaveMetaInfo( m_sBackupFile );
			}
			catch ( Exception ex )
			{
				e = GarlaDor.Common.ErrorCatalog.GetError( "CIdnCCDUpdateCtrl.UpdateMetadataConfig", ( ex.Message + ";" + FormatContext( "Suffix:--s1-- DateTime:--s2--", sSuffix, sDateTime ) ) );
			}

			return e;
		}

		private GarlaDor.Common.ResultBase ReplaceConfig( GarlaDor.Common.StringTable objNewIdnCCDConfig, string sCurrentIdnCcd, string sFile )
		{
			// replace
			GarlaDor.Common.ResultBase e		= new GarlaDor.Common.SuccessResult();
			GarlaDor.Common.ErrorList objErr	= new GarlaDor.Common.ErrorList();

			string sUrl				= objNewIdnCCDConfig.Get( "idnccd" );
			if ( sUrl != null && sUrl != "" )
			{
				try 
				{
					GarlaDor.DynamicConfig.UpdateConfig config		= GarlaDor.DynamicConfig.UpdateConfig.GET_Instance();
					int						nServerPort	= config.GetServerPort();
					string					sServerIp	= config.GetServerIp();

					HttpProxyClient				objClient		= new HttpProxyClient();
					objClient.SendGet( sUrl , sServerIp, nServerPort );
					HttpProxyClientState result	= objClient.GetState();
					if ( result.IsResponseReceived && !result.HasError ) 
					{
						// verifizieren
						string	cdata	= result.ContentBuilder.ToString();
						string		endString	= "</idncharcollisions>";
						cdata				= cdata.Substring( 0, cdata.IndexOf( endString ) + endString.Length );
						IdnCharCollisions				idnChars	= new IdnCharCollisions();
						GarlaDor.Common.ResultBase		objError	= idnChars.LoadXml( cdata );
						if ( objError.IsValid() ) 
						{
							m_objIdnCCDMetaInfo.SetValue( "currentidnccd", sCurrentIdnCcd );
							m_objIdnCCDMetaInfo.SetValue( "source", objNewIdnCCDConfig.Get( "source" ) );
							m_objIdnCCDMetaInfo.SetValue( "lastchange", objNewIdnCCDConfig.Get( "lastchange" ) );
							m_objIdnCCDMetaInfo.SetValue( "authentication", objNewIdnCCDConfig.Get( "authentication" ) );

							for ( int i=0; i<objNewIdnCCDConfig.Count(); i++ )
							{
								string sKey = objNewIdnCCDConfig.GetKeyAt( i );
								if ( sKey.IndexOf( "desc_" ) >= 0 ) 
								{
									m_objIdnCCDMetaInfo.SetValue( sKey, objNewIdnCCDConfig.Get( sKey ) );
								}
							}

							objError = SaveMetaInfo( m_sBackupFile );
							if ( objError.IsValid() ) 
							{
								// Old File replace
								if ( File.Exists( sFile ) )
								{
									string sBackup	= sFile.Replace( ".xml", "_Backup.xml" );
									
									if ( File.Exists( sBackup ) ) 
										File.Delete( sBackup );

									File.Move( sFile, sBackup );
								}
								// write
								FileStream		fo	= File.OpenWrite( sFile );
								StreamWriter	fw	= new StreamWriter( fo );
								fw.Write( cdata );
								fw.Close();
								fo.Close();
							}
							else
							{
								objErr.Add( objError.Error() );
							}
						}
						else
						{
							objErr.Add( objError.Error() );
						}
					}
					else
					{
						objErr.Add( ErrorCatalog.GetError( "CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo", result.ErrorBuilder.ToString() ) );	
					}
				}
				catch ( Exception ex ) 
				{
					objErr.Add( ErrorCatalog.GetError( "CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo", ex.Message ) );
				}
				
				if ( objErr.Count() > 0 )
				{
					e = new GarlaDor.Common.ErrorList( objErr );
				}
			}
		
			return e;
		}


		///////////////////////////////////////
		//
		// Config backup
		//

		public GarlaDor.Common.ResultBase SaveMetaInfo( string sFile )
		{
			GarlaDor.Common.ResultBase e = new GarlaDor.Common.SuccessResult();
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append( m_sXmlHeader );
				sb.Append( m_sRootStart );
				sb.Append( m_sNodeStart.Replace( "<%name%>",m_sName ) );
				sb.Append( m_sPropertiesStart );
				for ( int i=0; i<m_objIdnCCDMetaInfo.Count(); i++ )
				{
					string sKey = m_objIdnCCDMetaInfo.GetKeyAt( i );
					string sValue = m_objIdnCCDMetaInfo.Get( i );
					sValue		= GarlaDor.Configuration.RelativePathResolver.RESET_Relative2AbsolutePath( sValue );
					sb.Append( m_sProperty.Replace( "<%key%>", sKey ).Replace( "<%value%>", sValue ) );
				}
				sb.Append( m_sPropertiesEnd );
				sb.Append( m_sNodeEnd );
				sb.Append( m_sRootEnd );
				//write File
				if ( File.Exists( sFile ) ) 
				{
					File.Delete( sFile );
				}
				FileStream fo  = new FileStream( sFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write );
				StreamWriter fr = new StreamWriter( fo );
				fr.Write( sb.ToString() );
				fr.Close();
				fo.Close();

			}
			catch ( Exception ex ) 
			{
				e = ErrorCatalog.GetError( "CIdnCCDUpdateCtrl.Backup", ex.Message+";"+FormatContext( "CIdnCCDUpdateCtrl zx1404 File:--s1--", sFile, "" ) );
			}

			return e;
		}


		// Laden
		public GarlaDor.Common.ResultBase ParseXmlString( string sXml, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds )
		{
			GarlaDor.Common.ResultBase e = new GarlaDor.Common.SuccessResult();
			e					= objXml2Ds.ParseXmlString( sXml, this );
			return e;
		}

		// Update or Save As
		public GarlaDor.Common.ResultBase ParseXml( string sFile, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds )
		{
			GarlaDor.Common.ResultBase e	= new GarlaDor.Common.SuccessResult();
			e						= objXml2Ds.ParseXml( sFile, this );
			return e;
		}

		public void LoadFile( string sName, GarlaDor.Common.StringTable oStrColl )
		{
			if ( sName == "local" ) 
			{
				m_objIdnCCDMetaInfo = oStrColl;
				m_sName				= sName;
			}
			else
			{
				m_objIdnCCDMetaInfoColl.Add( sName, oStrColl );
			}
		}

		private string FormatContext( string sText, string s1, string s2, string s3 )
		{
			string e = "CONTEXT: ";
			try 
			{
				if ( m_nDebugLevel > 0 )
				{
					sText = sText.Replace( "--s1--", s1 );
					sText = sText.Replace( "--s2--", s2 );
					sText = sText.Replace( "--s3--", s3 );
					e	+= sText;
				}
			}
			catch ( Exception ) {} 

			e += " ";

			return e;
		}

		private string FormatContext( string sText, string s1, string s2 )
		{
			string e = "CONTEXT: ";
			try 
			{
				sText = sText.Replace( "--s1--", s1 );
				sText = sText.Replace( "--s2--", s2 );
				e += sText;
			}
			catch ( Exception ) {} 

			e += " ";
		
			return e;
		}

	}//end UpdateController
}
