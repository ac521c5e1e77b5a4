using System;
using System.Xml;
using System.IO;
using System.Text;
using GarlaDor.Common;

namespace GarlaDor.Configuration
{
	public class XmlDocumentLoader
	{
		public XmlDocumentLoader()
		{	}
	
		private byte[] ConvertHttpStringToBinary(string strValue)
		{
			byte[] oBytes = null;
			
				if(strValue != null)
				{
					oBytes = System.Text.Encoding.UTF8.GetBytes(strValue) ;
				}
			
			return oBytes;
		}
		
		public ResultBase LoadFromString(IXmlDataSetLoader objXml2Ds, string strXml, string srDocumentEle, string srTargetEle, string srAttribKey, string srPropEle, string srPropKeyAttrib, string srPropValueAttrib, bool bCheckMyWebDir )
		{
			ResultBase objRet = new SuccessResult();
			
			try{
				
				byte[] bytesXml = ConvertHttpStringToBinary( strXml );
				MemoryStream      xmlStream = new MemoryStream( bytesXml );
				
				//	read the xml file via XmlTextReader
				XmlTextReader     tr        = new XmlTextReader( xmlStream );
				tr.XmlResolver = null;
				

				//	read nodes
				string	       strReadValue        = "";
				StringTable                           objCls  = null;
				while( tr.Read(  ) )
				{	
					if(tr.Name != null && tr.Name != "" && tr.Name != srDocumentEle)
					{
						if(tr.Name == srTargetEle)
						{
							if(tr.IsStartElement())
							{
								objCls = new StringTable();
								strReadValue = tr.GetAttribute(srAttribKey);
								
							}
							else
							{
								if(objCls != null)
								{
									if(bCheckMyWebDir )
									{
										RelativePathResolver.SET_Relative2AbsolutePath( objCls );
									}
									objXml2Ds.LoadFile( strReadValue, objCls );
								}
							}
						}
						else
						{
							if(tr.Name == srPropEle)
							{
								string szAttrKey1	 = tr.GetAttribute(srPropKeyAttrib);
								string szAttrValue1= tr.GetAttribute(srPropValueAttrib);
								

								if(objCls != null)
								{
									objCls.Add(szAttrKey1,szAttrValue1);
								}
							}
						}
					}
				}

				tr.Close();
				xmlStream.Close();
			}
			catch(Exception exc)
			{
				objRet = ErrorCatalog.GetError( "ClsLwXmlDocument.LoadXml", exc.Message+"; Base Node="+ srDocumentEle );
			}

			return objRet;
		}
		public  ResultBase LoadFromFile(IXmlDataSetLoader objXml2Ds, string strFilePath, string srDocumentEle, string srTargetEle, string srAttribKey, string srPropEle, string srPropKeyAttrib, string srPropValueAttrib, bool bCheckMyWebDir )
		{
			ResultBase objRet = new SuccessResult();
			
			try{
				//	read the xml file via XmlTextReader
				FileStream        fsread;
				StreamReader	   oStreadRdr;
	
				fsread    = new FileStream(strFilePath, FileMode.Open, System.IO.FileAccess.Read);
				oStreadRdr = new StreamReader(fsread, System.Text.Encoding.UTF8);

				XmlTextReader     tr        = new XmlTextReader( oStreadRdr.BaseStream );
				tr.XmlResolver = null;
				

				//	read nodes
				string	       strReadValue        = "";
				StringTable			   objCls  = null;
				while( tr.Read(  ) )
				{	
					if(tr.Name != null && tr.Name != "" && tr.Name != srDocumentEle)
					{
						if(tr.Name == srTargetEle)
						{
							if(tr.IsStartElement())
							{
								objCls = new StringTable();
								strReadValue = tr.GetAttribute(srAttribKey);
							}
							else
							{
								if(objCls != null)
								{
									if(bCheckMyWebDir )
									{
										RelativePathResolver.SET_Relative2AbsolutePath( objCls );
									}
									objXml2Ds.LoadFile( strReadValue, objCls );
								}
							}
						}
						else
						{
							if(tr.Name == srPropEle)
							{
								string szAttrKey1	 = tr.GetAttribute(srPropKeyAttrib);
								string szAttrValue1= tr.GetAttribute(srPropValueAttrib);

								if(objCls != null)
								{
									objCls.Add(szAttrKey1,szAttrValue1);
								}
							}
						}
					}
				}

				tr.Close();
				oStreadRdr.Close();
				fsread.Close();
			}
			catch(Exception exc)
			{
				objRet = ErrorCatalog.GetError( "ClsLwXmlDocument.LoadXml", exc.Message+"; Base Node="+ srDocumentEle );
			}

			return objRet;
		}
		
	}
}
