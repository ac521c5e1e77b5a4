using System;

using GarlaDor.Common;

namespace GarlaDor.Http
{
	public class CharCollision
	{
		private GarlaDor.Common.StringTable			m_objConfig		= null;
		private string							m_sName			= "";
		private string							m_sDescription	= "";
		private int								m_nIndex		= 0;
		private int								m_nUnicode		= 0;
		private string							m_sUnicodeHex	= "";
		private GarlaDor.Common.ObjectDictionary		m_objCollisions	= null;
		private bool							m_bInitialized	= false;

		private CharCollision()
		{
		}

		public CharCollision( string sName, string sDescription, int nUnicode )
		{
			m_sName						= sName;
			m_sDescription				= sDescription;
			m_nUnicode					= nUnicode;
			m_objCollisions				= new GarlaDor.Common.ObjectDictionary();
		}

		public CharCollision( string sName, GarlaDor.Common.StringTable objConfig )
		{
			m_objConfig					= objConfig;
			m_sName						= sName;
			m_objCollisions				= new GarlaDor.Common.ObjectDictionary();
		}

		public GarlaDor.Common.ResultBase Init( GarlaDor.Common.ObjectDictionary objCollisions )
		{
			
			GarlaDor.Common.ResultBase	e						= new GarlaDor.Common.SuccessResult();

			if ( !m_bInitialized )
			{
				m_bInitialized = true;
				
				ErrorList			errors	= new ErrorList();

				try 
				{
					m_sDescription = m_objConfig.Get( "description" );
					m_nUnicode = System.Int32.Parse( m_objConfig.Get( "unicode" ), System.Globalization.NumberStyles.HexNumber );
					m_sUnicodeHex = m_objConfig.Get( "unicode" );

					GarlaDor.Common.ResultBase		error = new GarlaDor.Common.SuccessResult();

					for ( int i=0; i<m_objConfig.Count(); i++ )
					{
						string key = m_objConfig.GetKeyAt( i );
						if ( key.IndexOf( "idncharcollision" ) >= 0 ) 
						{
							string name2 = m_objConfig.Get( i );
							object tmp = objCollisions.Get( name2 );
							if ( tmp != null ) 
							{
								CharCollision coll = (CharCollision)tmp;
								error = coll.Init( objCollisions );
								if ( error.IsValid() ) 
								{
									m_objCollisions.Add( name2, coll );
								}
							}
							else
							{
								error = ErrorCatalog.GetError( "CIdnCharCollision.Init", "The collision object " + name2 + " referenced by: " + m_sName + " has not been found!" );
							}
						}
						if ( !error.IsValid() ) 
						{
							errors.Add( error.Error() );
						}
					}
				} 
				catch ( Exception ex ) 
				{
					errors.Add( ErrorCatalog.GetError( "CIdnCharCollision.Init", ex.Message+";"+FormatContext( "Collision Object:--s1--", m_sName, "" ) ) );
				} 
				
				if ( errors.Count() > 0 )
				{
					e = new GarlaDor.Common.ErrorList( errors );
				}		
			}
			return e;
		}

		public int GetUnicode()
		{
			return m_nUnicode;
		}
		
		public string GetUnicodeHex()
		{
			return m_sUnicodeHex;	
		}
		
		public string GetDescription()
		{
			return m_sDescription;
		}
		
		public string ToHtmlEntity()
		{
			// HTML entity representation
			System.Text.StringBuilder objsb = new System.Text.StringBuilder();
			objsb.Append( "&#" );
			objsb.Append( m_nUnicode.ToString() );
			objsb.Append( ";" );
			
			return objsb.ToString();
		}

		public string ToHtmlCollisions()
		{
			System.Text.StringBuilder objsb = new System.Text.StringBuilder();
			if ( m_objCollisions.Count() > 0 )
			{ 
				for ( int i=0; i<m_objCollisions.Count(); i++ )
				{ 
					CharCollision coll = (CharCollision)m_objCollisions.Get( i );
					objsb.Append( coll.ToHtmlEntity() );
					objsb.Append( "&nbsp;" );
				}
			}
			return objsb.ToString();
		}

		public bool HasCollisions()
		{
			bool e = false;

			if ( m_objCollisions.Count() > 0 )
			{
				e = true;
			}

			return e;
		}


		public string ToXml()
		{		
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string xmlEntryStart = "\t<idncharcollision name=\"<%name%>\">\n\t\t<properties>\n\t\t\t<property key=\"unicode\" value=\"<%unicode%>\" />\n\t\t\t<property key=\"description\" value=\"<%desc%>\" />\n";
			string xmlCollisionProperty = "\t\t\t<property key=\"idncharcollision<%index%>\" value=\"<%nameidnccd%>\" />\n";
			string xmlEntryEnd = "\t\t</properties>\n\t</idncharcollision>\n\n";

			sb.Append( xmlEntryStart.Replace( "<%name%>", m_sName ).Replace( "<%desc%>", m_sDescription ).Replace( "<%unicode%>", m_nUnicode.ToString( "X2" ) ) );
			
			for ( int i=0; i<m_objCollisions.Count(); i++ )
			{
				string key = m_objCollisions.GetKeyAsString( i );
				sb.Append( xmlCollisionProperty.Replace( "<%index%>", i.ToString() ).Replace( "<%nameidnccd%>", key ) );
			}
			sb.Append( xmlEntryEnd );

			return sb.ToString();
		}


		public void AddCollision( string sName, CharCollision objCCDobj )
		{
			if ( objCCDobj != null )
			{
				m_objCollisions.Add( sName, objCCDobj );
			}
		}

		public void RemoveCollision( string sUnicodeHex )
		{
			// gleiche ausnehmen
			bool		modi			= false;
			GarlaDor.Common.ObjectDictionary	newCollisions	= new GarlaDor.Common.ObjectDictionary();
			for ( int i=0; i<m_objCollisions.Count(); i++ )
			{
				CharCollision obj = (CharCollision)m_objCollisions.Get( i );
				if ( obj.GetUnicodeHex() != sUnicodeHex ) 
				{
					newCollisions.Add( m_objCollisions.GetKeyAsString( i ), obj );
				}
				else
				{
					modi = true;
				}
			}

			if ( modi ) 
			{
				m_objCollisions = newCollisions;
			}
		}

		public GarlaDor.Common.ObjectDictionary GetCollisions()
		{
			return m_objCollisions;
		}

		public static GarlaDor.Configuration.XmlParser GetSchema()
		{
			GarlaDor.Configuration.XmlParser e	= new GarlaDor.Configuration.XmlParser();
			e.AddBaseNode( "idncharcollisions" );
			e.AddPrimaryKey( "idncharcollision", "name" );
			e.AddKeyValueNode( "properties", "property" );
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
			catch ( Exception ) 
			{
			}
			
			e += " ";
		
			return e;
		}

	}//end CharCollision
}
