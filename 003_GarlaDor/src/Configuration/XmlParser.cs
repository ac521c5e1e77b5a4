/*
 * Collects parsing settings and hands them to XmlDocumentLoader, which fills an IXmlDataSetLoader
 * from an XML file or string. The Add methods store each setting in one StringTable as a prefixed
 * key/value pair. ParseXml and ParseXmlString find each kind again by its key prefix, strip the
 * prefixes, and pass the base node, primary-key column and XML name, key/value node, the fixed
 * names "key" and "value", and the relative-path flag to the loader. Settings therefore have to be
 * added before parsing, and any that are missing are passed as empty strings.
 */
using System;
using GarlaDor.Common;

namespace GarlaDor.Configuration
{
    public class XmlParser : IXmlDataSetLoader
    {
        /// <summary>
        /// Keys and values carry "TAG_" or "ATTR_" prefixes that the parse methods strip with
        /// Replace. Replace removes every occurrence, so a name that itself contains one of these
        /// prefixes loses that text.
        /// </summary>
        private StringTable objPathNameGet = null;
        private string sCon_PathTagstyle = "TAG_";
        private string sCon_PathAttributestyle = "ATTR_";
        private string sCon_PathPrimarykey = "PRIMARY-KEY_";
        private string sCon_PathBaseNode = "BASE_NODE_";
        private string sCon_PathKeyValueNode = "KEY_VALUE_NODE_";
        /// <summary>
        /// On by default; after DisableRelativePaths, every later parse on this instance runs with
        /// it off, since no method here sets it back.
        /// </summary>
        private bool resolveRelativePaths = true;

        public XmlParser()
        {
            this.objPathNameGet = new StringTable();
        }

        public void LoadFile(string aValue, StringTable oStrColl)
        {
            // Ignored
        }

        /// <summary>
        /// Stores the column name in the key and the XML name in the value. For example,
        /// AddPrimaryKey("Id", "code") adds key "TAG_PRIMARY-KEY_Id" with value "ATTR_code", which
        /// the parse methods turn back into column "Id" and XML value "code".
        /// </summary>
        public void AddPrimaryKey(string aKey, string aValue)
        {
            this.objPathNameGet.Add(this.sCon_PathTagstyle + this.sCon_PathPrimarykey + aKey, this.sCon_PathAttributestyle + aValue);
        }

        /// <summary>
        /// The parse methods read back only the value, so AddBaseNode("row") yields base node
        /// "row"; the copy of the name in the key is never read.
        /// </summary>
        public void AddBaseNode(string baseNode)
        {
            this.objPathNameGet.Add(this.sCon_PathTagstyle + this.sCon_PathBaseNode + baseNode, this.sCon_PathTagstyle + baseNode);
        }

        /// <summary>
        /// Only nodeValue is read back by the parse methods; nodeKey just forms part of the stored
        /// key.
        /// </summary>
        public void AddKeyValueNode(string nodeKey, string nodeValue)
        {
            this.objPathNameGet.Add(this.sCon_PathTagstyle + this.sCon_PathKeyValueNode + nodeKey, this.sCon_PathTagstyle + nodeValue);
        }

        public void DisableRelativePaths()
        {
            this.resolveRelativePaths = false;
        }

        /// <summary>
        /// Rebuilds the settings from the table and creates a new loader on every call, so settings
        /// added between calls apply to the next parse. If a prefix was added more than once,
        /// IndexOfKeyPart decides which entry is used.
        /// </summary>
        public ResultBase ParseXmlString(string aXmlContent, IXmlDataSetLoader objXml2Ds)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                XmlDocumentLoader objLoader = new XmlDocumentLoader();
                String sBaseNodeVal = "";

                // Checking ContainsKeyPart first means an absent setting stays an empty string and
                // the table is never indexed for it.
                if (this.objPathNameGet.ContainsKeyPart(this.sCon_PathBaseNode) == true)
                {
                    int i = this.objPathNameGet.IndexOfKeyPart(this.sCon_PathBaseNode);
                    sBaseNodeVal = this.objPathNameGet.Get(i).Replace(this.sCon_PathTagstyle, "");
                }

                String aPrimaryKeyColumn = "";
                String aPrimaryKeyXmlValue = "";
                int iIndPath;

                if (this.objPathNameGet.ContainsKeyPart(this.sCon_PathPrimarykey) == true)
                {
                    iIndPath = this.objPathNameGet.IndexOfKeyPart(this.sCon_PathPrimarykey);
                    // The column name comes from the stored key and the XML name from the stored
                    // value, so both halves of the pair are read here.
                    aPrimaryKeyColumn = this.objPathNameGet.GetKeyAt(iIndPath)
                        .Replace(this.sCon_PathTagstyle, "")
                        .Replace(this.sCon_PathPrimarykey, "");
                    aPrimaryKeyXmlValue = this.objPathNameGet.Get(iIndPath).Replace(this.sCon_PathAttributestyle, "");
                }

                string sKeyValueNode = "";
                if (this.objPathNameGet.ContainsKeyPart(this.sCon_PathKeyValueNode) == true)
                {
                    int nIndex = this.objPathNameGet.IndexOfKeyPart(this.sCon_PathKeyValueNode);
                    sKeyValueNode = this.objPathNameGet.Get(nIndex).Replace(this.sCon_PathTagstyle, "");
                }

                // The key and value child names are fixed as "key" and "value"; only the enclosing
                // node name can be configured.
                returnValue = objLoader.LoadFromString(objXml2Ds, aXmlContent, sBaseNodeVal, aPrimaryKeyColumn, aPrimaryKeyXmlValue, sKeyValueNode, "key", "value", this.resolveRelativePaths);
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwXmlParser.LoadXml", e.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Follows the same lookup steps as ParseXmlString; it differs only in passing a filename
        /// to LoadFromFile and in its error code.
        /// </summary>
        public ResultBase ParseXml(string aXmlFilename, IXmlDataSetLoader objXml2Ds)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                XmlDocumentLoader objLoader = new XmlDocumentLoader();
                string sBaseNodeVal = "";

                if (this.objPathNameGet.ContainsKeyPart(this.sCon_PathBaseNode) == true)
                {
                    int i = this.objPathNameGet.IndexOfKeyPart(this.sCon_PathBaseNode);
                    sBaseNodeVal = this.objPathNameGet.Get(i).Replace(this.sCon_PathTagstyle, "");
                }

                string aPrimaryKeyColumn = "";
                string aPrimaryKeyXmlValue = "";
                int iIndPath;

                if (this.objPathNameGet.ContainsKeyPart(this.sCon_PathPrimarykey) == true)
                {
                    iIndPath = this.objPathNameGet.IndexOfKeyPart(this.sCon_PathPrimarykey);
                    aPrimaryKeyColumn = this.objPathNameGet.GetKeyAt(iIndPath)
                        .Replace(this.sCon_PathTagstyle, "")
                        .Replace(this.sCon_PathPrimarykey, "");
                    aPrimaryKeyXmlValue = this.objPathNameGet.Get(iIndPath).Replace(this.sCon_PathAttributestyle, "");
                }

                string sKeyValueNode = "";
                if (this.objPathNameGet.ContainsKeyPart(this.sCon_PathKeyValueNode) == true)
                {
                    int nIndex = this.objPathNameGet.IndexOfKeyPart(this.sCon_PathKeyValueNode);
                    sKeyValueNode = this.objPathNameGet.Get(nIndex).Replace(this.sCon_PathTagstyle, "");
                }

                returnValue = objLoader.LoadFromFile(objXml2Ds, aXmlFilename, sBaseNodeVal, aPrimaryKeyColumn, aPrimaryKeyXmlValue, sKeyValueNode, "key", "value", this.resolveRelativePaths);
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwXmlParser.Load", e.Message);
            }

            return returnValue;
        }
    }
}
