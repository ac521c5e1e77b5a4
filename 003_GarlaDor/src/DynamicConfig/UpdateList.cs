/*
 * Holds the update items loaded from XML in an ObjectDictionary keyed by update name, and shares
 * them through a static instance that GET_Instance creates on first use. LoadUpdates parses an XML
 * string it is given, and LoadMetaInfo first downloads one from the configured server. Both hand
 * the text to the parser from BuildMapping, passing this list as the load target. LoadFile wraps a
 * name and property table in an UpdateItem and stores it, and Get, GetItems and GetDescriptions
 * read the stored items back.
 */
using System;
using System.Text;


using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;

namespace GarlaDor.DynamicConfig {
	/// <summary>
	/// 
	/// UpdateList
	/// 
	/// </summary>
	public class UpdateList : IXmlDataSetLoader {

		// *****************************************
		// Members
		private ObjectDictionary	m_oUpdates = null;
        /// <summary>
        /// Records the source argument of the most recent LoadUpdates call.
        /// </summary>
        public string	LastSource = "";

		public static UpdateList UPDATES = null;


		// *****************************************
		// Methods

		public UpdateList() {
			m_oUpdates = new ObjectDictionary();
		}

		public static UpdateList GET_Instance() {
			if (UPDATES == null) {
				UPDATES = new UpdateList();
			}
			return UPDATES;
		}

		/// <summary> Count 
		///
		///	Returns the number of updates in the configuation
		/// 
		/// </summary>
		public int Count() {
			return m_oUpdates.Count();
		}


		/// <summary>
		/// Builds a new parser each call, describing the expected shape: an update base node,
		/// updateinfo entries keyed by their name, and property key/value pairs under properties.
		/// </summary>
		public XmlParser BuildMapping() {
			XmlParser structure = new XmlParser();
			structure.AddBaseNode("update");
 			structure.AddPrimaryKey("updateinfo", "name");
			structure.AddKeyValueNode("properties", "property");
			return structure;
		}

		/// <summary> Get
		///
		///	Returns the specified update object
		/// 
		/// </summary>
		public UpdateItem Get(int index) {
			UpdateItem retVal = null;
			// Only the upper bound is checked; an index at or past Count returns null instead of
			// throwing.
			if (index < Count()) {
				retVal =  (UpdateItem)m_oUpdates.Get(index);
			}
			return retVal;
		}

		/// <summary> Load
		/// 
		/// Load update configuration from remote server
		/// </summary>
		public ResultBase LoadUpdates(string source, string updateCons) {
            
			ResultBase retVal = new SuccessResult();
            // source for index ...
            LastSource = source;
			ErrorList errors = new ErrorList();

			try {
				// The mapping parser receives this list as its target, so parsed entries arrive in
				// this instance.
				ResultBase result = ParseXmlString(updateCons, BuildMapping());
				result.IsValid();
				if ( !result.IsValid() ) {
					errors.Add(result.Error());
				}                
			}  catch (Exception e) {
				errors.Add(ErrorCatalog.GetError("CUpdates.LoadUpdates", e.Message));
			}

			// With no errors the result stays a SuccessResult; otherwise the collected errors are
			// wrapped in an ErrorList.
			if ( errors.Count() > 0 ) {
				retVal = new ErrorList(errors);
			}

			return retVal;
		}

		public StringBuilder GetDescriptions() {

			StringBuilder returnStr = new StringBuilder();

			// One description per item, each followed by CRLF; an exception stops the loop and
			// returns whatever was gathered so far.
			try {
				for(int i=0; i < m_oUpdates.Count(); i++) {
					UpdateItem objUpdate = (UpdateItem) m_oUpdates.Get(i);
					returnStr.Append(objUpdate.GetDescription());
					returnStr.Append("\r\n");
				}

			} catch(Exception) {
			}

			return returnStr;
		}

		public ResultBase ParseXmlString(string sXml, IXmlDataSetLoader objXml2Settings) {
			// Calls back into the parser argument with this list as the destination; ParseXml
			// follows the same pattern.
			return objXml2Settings.ParseXmlString(sXml, this);
		}

		public ResultBase ParseXml(string sXml, IXmlDataSetLoader objXml2Settings) {
			return objXml2Settings.ParseXml(sXml, this);
		}

		public void LoadFile(string sUpdateName, StringTable oStrColl) {
			UpdateItem oUpdate = new UpdateItem(sUpdateName, oStrColl);
			// The UpdateItem is keyed by the same name it carries.
			m_oUpdates.Add(sUpdateName,oUpdate);
		}

		public ObjectDictionary GetItems() {
			return m_oUpdates;
		}

		/// <summary>
		/// 
		/// LoadMetaInfo
		/// 
		/// load metainfo from idn ccd
		/// 
		/// </summary>
		public ResultBase LoadMetaInfo(string sUrl) {
			ResultBase result = new SuccessResult() ;
			ErrorList errors = new ErrorList();

			// A null or empty URL returns success without making a request.
			if ( sUrl != null && sUrl != "" ) {

				try {
					UpdateConfig objConfigCtrl = UpdateConfig.GET_Instance();
					int iServerPort = objConfigCtrl.GetServerPort();
					string sServerIp = objConfigCtrl.GetServerIp();
	
					/*
					* Download remote Configuration part
					*/

					HttpProxyClient objWbCons = new HttpProxyClient();
					objWbCons.SendGet(sUrl, sServerIp, iServerPort);
					HttpProxyClientState oConnection = objWbCons.GetState();
					// The test is stricter than the one in UpdateItem: the content is used only if
					// a response arrived and no error was flagged.
					if ( oConnection.IsResponseReceived && !oConnection.HasError ) {
						string sResponse = oConnection.ContentBuilder.ToString();

						// The server sends some extra bytes that result in a parse error!
						string sEndTag = "</update>";
						int nEndPos = sResponse.IndexOf(sEndTag);
						// Cuts the response just after the first closing update tag, so trailing
						// bytes after the XML do not reach the parser.
						sResponse = sResponse.Substring(0, nEndPos + sEndTag.Length);

						result = ParseXmlString(sResponse, BuildMapping());
						if ( !result.IsValid() ) {
							errors.Add(result.Error());
						}
						
					} else {
						// Transport failures are reported with the client's error text under
						// CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo.
						errors.Add(ErrorCatalog.GetError("CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo", oConnection.ErrorBuilder.ToString()));
					}
				}  catch (Exception ex) {
					errors.Add(ErrorCatalog.GetError("CIdnCCDUpdateCtrl.LoadIdnCCDMetaInfo", ex.Message));
				}

				if ( errors.Count() > 0 ) {
					result = new ErrorList(errors);
				}
			}

			return result;
		}
	}
}
