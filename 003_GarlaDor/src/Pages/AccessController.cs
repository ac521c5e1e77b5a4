/*
 * Holds the list of remote IP addresses allowed into maintenance and answers membership checks.
 * Load builds the mapping for "AccessConfigs" XML and parses the file with this object as the
 * receiver. LoadFile keeps only the dataset named "ip", compared case-insensitively, which
 * replaces the whole list.
 */
using GarlaDor.Common;
using GarlaDor.Configuration;
namespace GarlaDor.Pages
{
    public class AccessController : IXmlDataSetLoader
    {
        private StringTable m_objAllowedIps = new StringTable();
        private string m_strName = "CMtAccessCtrl";

        public AccessController()
        {
        }

        public bool IsAllowed(string strRemoteIp)
        {
            bool bRet = false;
            for (int i = 0; i < m_objAllowedIps.Count() && !bRet; i++)
            {
                if (strRemoteIp == m_objAllowedIps.Get(i))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        public XmlParser GetXmlMapping()
        {
            XmlParser retObjProps = new XmlParser();
            retObjProps.AddBaseNode("AccessConfigs");
            retObjProps.AddPrimaryKey("AccessConfig", "name");
            retObjProps.AddKeyValueNode("properties", "property");
            return retObjProps;
        }

        public ResultBase Load(string strConfigFile)
        {
            ResultBase retErr = new SuccessResult();
            ErrorList multiErr = new ErrorList();
            // The parser returned by GetXmlMapping does the reading, with this object passed along
            // as the receiver.
            ResultBase wrkError = ParseXml(strConfigFile, this.GetXmlMapping());
            wrkError.IsValid();
            if (!wrkError.IsValid())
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

            // Any other dataset name is ignored, and the list stays as it was.
            if (strName.ToLower() == "ip")
            {
                this.m_objAllowedIps = oStrColl;

            }
        }
    }
}
