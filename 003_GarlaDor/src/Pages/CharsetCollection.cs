/*
 * Keeps IdnCharset objects keyed by name and searches them for character descriptions. When the
 * "charsets" XML is parsed, each named dataset arrives through LoadFile and becomes an IdnCharset
 * holding its raw settings. LoadAll then runs Initialize on every charset, which is what actually
 * fills in their characters. Lookups by index, by name or by code point follow insertion order.
 */
using GarlaDor.Common;
using GarlaDor.Configuration;
namespace GarlaDor.Pages
{
    public class CharsetCollection : IXmlDataSetLoader
    {
        private ObjectDictionary m_objCharsets = null;

        public CharsetCollection()
        {
            m_objCharsets = new ObjectDictionary();
        }
        public int Count()
        {
            return m_objCharsets.Count();
        }
        /// <summary>
        /// Returns the description from the first charset, in insertion order, that has one. A
        /// charset whose description is an empty string counts as not found. The result is "" when
        /// no charset has one.
        /// </summary>
        public string FindDescription(string strUnicode)
        {
            string strRet = "";
            for (int i = 0; i < m_objCharsets.Count() && strRet.Length == 0; i++)
            {
                IdnCharset objWCharsetWk = (IdnCharset)m_objCharsets.Get(i);
                strRet = objWCharsetWk.GetDescription(strUnicode);
            }
            return strRet;
        }

        public IdnCharset GetCharset(int nIndex)
        {
            IdnCharset objWcharset = null;
            // An index at or beyond Count gives null.
            if (nIndex < m_objCharsets.Count())
            {
                objWcharset = (IdnCharset)m_objCharsets.Get(nIndex);
            }

            return objWcharset;
        }
        public IdnCharset GetCharset(string strName)
        {
            IdnCharset objWcharset = null;
            if (m_objCharsets.Contains(strName))
            {
                objWcharset = (IdnCharset)m_objCharsets.Get(strName);
            }

            return objWcharset;
        }

        public XmlParser GetXmlMapping()
        {
            XmlParser retObjProps = new XmlParser();
            retObjProps.AddBaseNode("charsets");
            retObjProps.AddPrimaryKey("charset", "name");
            retObjProps.AddKeyValueNode("properties", "property");
            return retObjProps;
        }

        /// <summary>
        /// Charsets are initialized only when parsing succeeded. Every charset's error is collected
        /// into one ErrorList instead of stopping at the first.
        /// </summary>
        public ResultBase LoadAll(string strConfigFile)
        {
            ResultBase retErr = new SuccessResult();
            ErrorList multiErr = new ErrorList();
            ResultBase wrkError = ParseXml(strConfigFile, this.GetXmlMapping());
            if (wrkError.IsValid())
            {
                for (int i = 0; i < m_objCharsets.Count(); i++)
                {
                    IdnCharset oWCharset = (IdnCharset)m_objCharsets.Get(i);
                    wrkError = oWCharset.Initialize();
                    if (!wrkError.IsValid())
                    {
                        multiErr.Add(wrkError.Error());
                    }
                }
            }
            else
            {
                multiErr.Add(wrkError.Error());
            }
            if (multiErr.Count() > 0)
            {
                retErr = new ErrorList(multiErr);
            }
            return retErr;
        }

        public ResultBase ParseXmlString(string strXml, IXmlDataSetLoader objXml2Ds)
        {

            return null;
        }
        public ResultBase ParseXml(string strConfigFile, IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(strConfigFile, this);
        }
        public void LoadFile(string strName, StringTable oStrColl)
        {
            // Stores only the raw settings. The characters of the charset stay empty until LoadAll
            // calls Initialize.
            m_objCharsets.Add(strName, new IdnCharset(strName, oStrColl));
        }
    }
}
