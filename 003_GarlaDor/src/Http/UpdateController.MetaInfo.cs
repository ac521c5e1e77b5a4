using System;

using GarlaDor.Common;

namespace GarlaDor.Http
{
	// idnccdmetadata file: entry "local" = the installed IdnCCD table (currentidnccd, lastchange, desc_<lang>,
	// source = URL of the list of available tables); other entries = available tables (idnccd = URL of the table)
	public partial class UpdateController
	{
		// remembers the file (also the backup target of SaveMetaInfo) and loads its entries
		public GarlaDor.Common.ResultBase Initialize( string sFile )
		{
			m_sConfigFile	= sFile;
			m_sBackupFile	= sFile;
			return LoadLocalMetaInfo( sFile );
		}

		// loads the entries of the file, then the list of available tables from the source of the local entry
		public GarlaDor.Common.ResultBase LoadMetaInfo( string sFile )
		{
			GarlaDor.Common.ResultBase e		= LoadLocalMetaInfo( sFile );
			GarlaDor.Common.ErrorList objErr	= new GarlaDor.Common.ErrorList();

			if ( e.IsValid() && m_sSource != "" )
			{
				try
				{
					GarlaDor.DynamicConfig.UpdateConfig config		= GarlaDor.DynamicConfig.UpdateConfig.GET_Instance();
					HttpProxyClient		objClient	= new HttpProxyClient();
					objClient.SendGet( m_sSource, config.GetServerIp(), config.GetServerPort() );
					HttpProxyClientState result	= objClient.GetState();
					if ( result.IsResponseReceived && !result.HasError )
					{
						string cdata	= result.ContentBuilder.ToString();
						cdata			= cdata.Substring( 0, cdata.IndexOf( m_sRootEnd ) + m_sRootEnd.Length );
						m_objIdnCCDMetaInfoColl	= new GarlaDor.Common.ObjectDictionary();
						GarlaDor.Common.ResultBase objError	= ParseXmlString( cdata, GetSchema() );
						if ( !objError.IsValid() ) objErr.Add( objError.Error() );
					}
					else
					{
						objErr.Add( ErrorCatalog.GetError( "CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo", result.ErrorBuilder.ToString() ) );
					}
				}
				catch ( Exception ex )
				{
					objErr.Add( ErrorCatalog.GetError( "CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo", ex.Message + ";" + FormatContext( "Source:--s1--", m_sSource, "" ) ) );
				}

				if ( objErr.Count() > 0 )
				{
					e = new GarlaDor.Common.ErrorList( objErr );
				}
			}

			return e;
		}

		private GarlaDor.Common.ResultBase LoadLocalMetaInfo( string sFile )
		{
			m_objIdnCCDMetaInfoColl		= new GarlaDor.Common.ObjectDictionary();
			GarlaDor.Common.ResultBase e	= ParseXml( sFile, GetSchema() );
			if ( e.IsValid() )
			{
				m_sSource		= m_objIdnCCDMetaInfo.Get( "source" );
			}
			return e;
		}
	}
}
