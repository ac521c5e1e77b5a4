using System;
using System.Windows.Forms;

using GarlaDor.Common;
using GarlaDor.Configuration;


namespace GarlaDor.Gui
{
	public class FormDataStore :
		IXmlDataSetLoader
	{
		public static FormDataStore FORM_DATA = null;

		ObjectDictionary m_aFormProps = null;

		public FormDataStore()
		{
			m_aFormProps = new ObjectDictionary( );
		}
		public static FormDataStore GET_Instance()
		{
			if(FORM_DATA == null)
			{
				FORM_DATA = new FormDataStore();
			}
			return FORM_DATA;
		}
		public XmlParser CreateFormSchema( )
		{
			XmlParser objPrefixKeys = new XmlParser( );
			objPrefixKeys.AddBaseNode( "forms" );
			objPrefixKeys.AddPrimaryKey( "form", "name" );
			objPrefixKeys.AddKeyValueNode( "properties", "property" );

			return objPrefixKeys;
		}

		public ResultBase LoadFormData( string szFilePath)
		{
			ResultBase oError = new SuccessResult();
			ErrorList aErrors = new ErrorList( );
			
			
			try
			{
				ResultBase objErrorCurrLoad = ParseXml( szFilePath, CreateFormSchema() );
				
				objErrorCurrLoad.IsValid();

				if(!objErrorCurrLoad.IsValid())
				{
					aErrors.Add( objErrorCurrLoad.Error() );
				}
			}
			catch(Exception exc)
			{
				aErrors.Add( ErrorCatalog.GetError( "CAppFormData.LoadFormData", exc.Message) );
			}

			if(aErrors.Count()>0)
			{
				oError = new ErrorList( aErrors );
			}
			return oError;
		}

		public ResultBase ParseXmlString(	string szXml,  IXmlDataSetLoader objXml2Ds )
		{
			return objXml2Ds.ParseXmlString( szXml, this );
		}


		public ResultBase ParseXml(	string sz_xml_file_path,  IXmlDataSetLoader objXml2Ds )
		{
			return objXml2Ds.ParseXml( sz_xml_file_path, this );
		}



		

		public void LoadFile(string strKey, StringTable oStrColl)
		{
			if(m_aFormProps != null)
			{
				m_aFormProps.Add( strKey, oStrColl );
			}
		}

		public StringTable Get(string szKey)
		{
			StringTable objRet = null;
			if(m_aFormProps.Contains( szKey ))
			{
				objRet = ((StringTable)m_aFormProps.Get( szKey ));
			}
			return objRet;
		}
	}
}
