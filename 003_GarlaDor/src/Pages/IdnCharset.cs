/*
 * Represents one named charset: a table from code-point strings to descriptions. The constructor
 * only stores the raw settings. Initialize reads the numbered "unicodeN"/"descriptionN" pairs into
 * m_objCharacters, which every lookup reads, by index, by key, or by numeric code point after hex
 * parsing.
 */
using GarlaDor.Common;
namespace GarlaDor.Pages
{
    public class IdnCharset
    {
        private string m_strName;
        private StringTable m_objCharacters = null;
        private StringTable m_objCsConfig = null;
        private IdnCharset() { }
        public IdnCharset(string strName, StringTable objCsConfig)
        {
            m_objCharacters = new StringTable();
            m_objCsConfig = objCsConfig;
            m_strName = strName;
        }
        public int Count()
        {
            return m_objCharacters.Count();
        }
        /// <summary>
        /// An index at or beyond Count gives "".
        /// </summary>
        public string GetDescription(int nIndex)
        {
            string strRet = "";
            if (nIndex < m_objCharacters.Count())
            {
                strRet = m_objCharacters.Get(nIndex);
            }
            return strRet;
        }
        public string GetDescription(string strUnicode)
        {
            string strRet = "";
            if (m_objCharacters.Contains(strUnicode))
            {
                strRet = m_objCharacters.Get(strUnicode);
            }
            return strRet;
        }
        /// <summary>
        /// Scans every key in turn and parses it as hex: "00E9" gives 233. Keys that do not parse
        /// are skipped, including ones with a "0x" or "U+" prefix, which NumberStyles.HexNumber
        /// does not accept. The result is false when nothing matches or the table is empty.
        /// </summary>
        public bool ContainsCodePoint(int nCodePoint)
        {
            bool bRet = false;
            try
            {
                for (int i = 0; i < m_objCharacters.Count() && !bRet; i++)
                {
                    string strWWk = m_objCharacters.GetKeyAt(i);
                    int WValWkk;
                    if (int.TryParse(strWWk, System.Globalization.NumberStyles.HexNumber, null, out WValWkk) && nCodePoint == WValWkk)
                    {
                        bRet = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
            return bRet;

        }
        public string GetUnicodeAt(int nIndex)
        {
            string strRet = "";
            if (nIndex < m_objCharacters.Count())
            {
                strRet = m_objCharacters.GetKeyAt(nIndex);
            }
            return strRet;
        }

        public string GetCharsetName()
        {
            return this.m_strName;
        }

        /// <summary>
        /// Tries pair numbers 1 up to the number of raw settings. Settings unicode1, description1,
        /// unicode2 and description2 are four entries, so numbers 1 to 4 are tried and pairs 1 and
        /// 2 are added. A gap in numbering does not stop the loop. A pair numbered beyond the count
        /// is never reached: a lone unicode5/description5 pair gives a count of 2.
        /// </summary>
        public ResultBase Initialize()
        {
            ResultBase obRetErr = new SuccessResult();
            ErrorList oNumErr = new ErrorList();
            try
            {

                for (int i = 0; i < m_objCsConfig.Count(); i++)
                {
                    int k = i + 1;
                    string strWDescription = "description" + k.ToString();
                    string strWunicode = "unicode" + k.ToString();
                    // A number is used only when both its code point and its description are
                    // present; a half pair is skipped without error.
                    if (m_objCsConfig.Contains(strWDescription) && m_objCsConfig.Contains(strWunicode))
                    {
                        m_objCharacters.Add(m_objCsConfig.Get(strWunicode), m_objCsConfig.Get(strWDescription));
                    }

                }
            }
            catch (System.Exception excep)
            {
                oNumErr.Add(ErrorCatalog.GetError("CIdnCharset.Init", excep.Message + ";" + FormatContext("Charset Name:--s1--", this.m_strName, "")));
            }
            if (oNumErr.Count() > 0)
            {
                obRetErr = new ErrorList(oNumErr);
            }
            return obRetErr;
        }
        /// <summary>
        /// Replaces the --s1-- and --s2-- placeholders, prefixes "CONTEXT: " and appends a trailing
        /// space, so that several contexts can be joined into one error text.
        /// </summary>
        private string FormatContext(string strTemplate, string s1, string s2)
        {
            string strRet = "CONTEXT: ";
            try
            {
                strTemplate = strTemplate.Replace("--s1--", s1);
                strTemplate = strTemplate.Replace("--s2--", s2);
                strRet += strTemplate;
            }
            catch (System.Exception ex)
            {
            }
            strRet += " ";
            return strRet;
        }
    }
}
