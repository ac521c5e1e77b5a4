/*
 * Sends a query to a whois server over a socket and turns its free-text reply into a keyed table
 * of selected fields. Initialize must run first: it reads the port, the keyword tolerances, the
 * timeouts, the keyword and content lists, the per-language field translations and the redirection
 * markers from the config table. Query and QueryWithErrors resolve ServerName, connect to the
 * given address, send the query and hand the reply to ParseAnswer. ParseAnswer checks for
 * redirection markers and counts allocation keywords, then extracts fields with ParseContent and
 * renames them with TranslateContent. m_strLang is refreshed from DynamicFlagsConfig.LANG on every
 * query and read by both ParseAnswer and TranslateContent.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GarlaDor.Common;
using GarlaDor.Dns;
using GarlaDor.DynamicConfig;
using GarlaDor.Network;
namespace GarlaDor.Http
{
    public class WhoisServer : SocketRequestClient
    {
        /// <summary>
        /// Raw settings table. Initialize and ParseFieldTranslations read it, and ParseAnswer later
        /// looks up "txt_for_private_&lt;lang&gt;" in it.
        /// </summary>
        private StringTable m_objWhoisServerConfig = null;
        /// <summary>
        /// Keywords from "kwds_for_unspecified", split on ';'. ParseAnswer searches for them in the
        /// lowercased answer, so entries containing uppercase letters never match.
        /// </summary>
        private string[] m_strKwdsListUnspec = null;
        private string[] m_strKwdsListPrivate = null;
        /// <summary>
        /// Field keywords from "content_fields". A trailing '*' makes ParseContent collect a run of
        /// consecutive matching lines instead of a single line.
        /// </summary>
        private string[] m_strListContent = null;
        private string m_strLang = "en";
        /// <summary>
        /// Maps a language code to a StringTable of lowercase field name to display name.
        /// ParseFieldTranslations builds it, and TranslateContent reads the entry for m_strLang.
        /// </summary>
        private ObjectDictionary m_objFieldTranslations = null;
        /// <summary>
        /// Maps a marker text to a value. ParseAnswer looks for each marker in the lowercased
        /// answer, so only markers without uppercase letters can ever match.
        /// </summary>
        private StringTable m_objRedirectionInfo = null;
        /// <summary>
        /// Number of distinct keywords that must appear before an answer counts as unspecified or
        /// private. Each keyword is counted at most once, however often it occurs.
        /// </summary>
        private int m_nToleranceUnspec = 1;
        private int m_nTolerancePrivate = 2;

        private WhoisServer() { }

        public WhoisServer(string strServerName, StringTable objWhoisServerConfig)
        {
            this.ServerName = strServerName;
            this.m_objWhoisServerConfig = objWhoisServerConfig;
            this.m_objFieldTranslations = new ObjectDictionary();
            this.m_objRedirectionInfo = new StringTable();
        }

        /// <summary>
        /// Returns null when ServerName does not resolve or the connection fails. Otherwise it
        /// returns the parsed fields plus the raw reply under "content". The socket goes to
        /// strServerIp; the resolved record is only attached to the connection. Redirection hits
        /// found by ParseAnswer are not passed back to the caller here.
        /// </summary>
        public StringTable Query(string strQuery, string strServerIp, INetServerPool objWflContext, DnsResolver objRecursiveDns, StringTable objRedirectionInfo, bool bAllocationCheck, WhoisController objWhoisCtrl)
        {
            StringTable objContent = null;
            DnsRecord recursiveDns = objRecursiveDns.Resolve(ServerName);
            if (recursiveDns != null)
            {
                m_strLang = DynamicFlagsConfig.LANG;
                this.DnsRecord = recursiveDns;
                // IPAddress.Parse throws FormatException for a malformed strServerIp. Nothing here
                // catches it, so it reaches the caller.
                bool isConnected = ConnectWithLocalPort(System.Net.IPAddress.Parse(strServerIp), objWflContext);
                if (isConnected)
                {
                    // Carries the settings from Initialize (port, buffer size, poll count, receive
                    // timeout) together with the socket opened just above.
                    ClientConnection whoisCmd = new ClientConnection();
                    whoisCmd.RemotePort = WhoisPort;
                    whoisCmd.BufferCapacity = BufferSize;
                    whoisCmd.PollCount = PollCount;
                    whoisCmd.ReceiveTimeoutMs = ReceiveTimeout;
                    whoisCmd.DnsRecord = DnsRecord;
                    whoisCmd.Socket = Connection;

                    string strRetAnswerFromWhoisServer = SendRequest(strQuery, whoisCmd);
                    StringTable oRedirInfo = new StringTable();
                    // ParseAnswer never returns null, so the Add below always has a table to write
                    // to. A redirected or unspecified answer yields a table that holds only
                    // "content".
                    var retContent = ParseAnswer(strRetAnswerFromWhoisServer, oRedirInfo, bAllocationCheck, objWhoisCtrl);
                    retContent.Add("content", strRetAnswerFromWhoisServer);
                    objContent = retContent;
                }
                // Runs whether or not the connection succeeded, but only when resolution
                // succeeded.
                Disconnect();
            }
            return objContent;
        }

        /// <summary>
        /// Never returns null. The result is an empty table when ServerName does not resolve, and
        /// {"connectionerror": ServerName} when the connect fails. Otherwise it is the parsed
        /// fields plus "content", or an empty table when parsing found nothing usable.
        /// </summary>
        public StringTable QueryWithErrors(string strQuery, string strServerIp, INetServerPool objWflContext, DnsResolver objRecursiveDns, StringTable objRedirectionInfo, bool bAllocationCheck, WhoisController objWhoisCtrl)
        {
            StringTable objContent = new StringTable();

            DnsRecord recursiveDns = objRecursiveDns.Resolve(ServerName);
            if (recursiveDns != null)
            {
                m_strLang = DynamicFlagsConfig.LANG;
                this.DnsRecord = recursiveDns;
                bool isConnected = ConnectWithLocalPort(System.Net.IPAddress.Parse(strServerIp), objWflContext);
         
                if (isConnected)
                {
                    ClientConnection whoisCmd = new ClientConnection();
                    whoisCmd.RemotePort = WhoisPort;
                    whoisCmd.BufferCapacity = BufferSize;
                    whoisCmd.PollCount = PollCount;
                    whoisCmd.ReceiveTimeoutMs = ReceiveTimeout;
                    whoisCmd.DnsRecord = DnsRecord;
                    whoisCmd.Socket = Connection;

                    string strRetAnswerFromWhoisServer = SendRequest(strQuery, whoisCmd);
                    StringTable oRedirInfo = new StringTable();

                    var retContent = ParseAnswer(strRetAnswerFromWhoisServer, oRedirInfo, bAllocationCheck, objWhoisCtrl);
                    // An empty parse result covers three cases: a redirection, an unspecified
                    // allocation, or no field beyond "source". "content" is withheld so the caller
                    // can tell that nothing usable was found.
                    if (retContent.Count() > 0)
                    {
                        retContent.Add("content", strRetAnswerFromWhoisServer);
                    }
                    else
                    {
                        if (oRedirInfo.Count() > 0)
                        {
                            // Copies the redirection hit into the caller's table, with the
                            // configured value as key and the matched marker as value. ParseAnswer
                            // stops at its first hit, so index 0 is the only entry.
                            objRedirectionInfo.Add(oRedirInfo.GetKeyAt(0), oRedirInfo.Get(0));
                        }
                    }
                    objContent = retContent;
                }
                else
                {
                    objContent.Add("connectionerror", ServerName);
                }

                Disconnect();
            }
            return objContent;
        }


        public string GetName()
        {
            return this.ServerName;
        }
        /// <summary>
        /// Each optional numeric setting replaces its field default only when it is present and
        /// non-empty. A value int.Parse rejects, such as "abc", jumps to the catch. Settings
        /// already read stay applied; everything after that point is skipped.
        /// </summary>
        public ResultBase Initialize()
        {
            ResultBase retErr = new SuccessResult();

            try
            {
                string strWKwds_for_Unspec = m_objWhoisServerConfig.Get("whoisport");
                if (strWKwds_for_Unspec != null && strWKwds_for_Unspec != "")
                {
                    WhoisPort = int.Parse(strWKwds_for_Unspec.Trim());
                }
                strWKwds_for_Unspec = m_objWhoisServerConfig.Get("tolerance_for_unspecified");
                if (strWKwds_for_Unspec != null && strWKwds_for_Unspec != "")
                {
                    m_nToleranceUnspec = int.Parse(strWKwds_for_Unspec.Trim());
                }
                strWKwds_for_Unspec = m_objWhoisServerConfig.Get("tolerance_for_private");
                if (strWKwds_for_Unspec != null && strWKwds_for_Unspec != "")
                {
                    m_nTolerancePrivate = int.Parse(strWKwds_for_Unspec.Trim());
                }

                strWKwds_for_Unspec = m_objWhoisServerConfig.Get("timeout");
                if (strWKwds_for_Unspec != null && strWKwds_for_Unspec != "")
                {
                    ReceiveTimeout = int.Parse(strWKwds_for_Unspec.Trim());
                }

                strWKwds_for_Unspec = m_objWhoisServerConfig.Get("buffer");
                if (strWKwds_for_Unspec != null && strWKwds_for_Unspec != "")
                {
                    BufferSize = int.Parse(strWKwds_for_Unspec.Trim());
                }

                strWKwds_for_Unspec = m_objWhoisServerConfig.Get("sleeptime");
                if (strWKwds_for_Unspec != null && strWKwds_for_Unspec != "")
                {
                    // The "sleeptime" setting feeds PollCount.
                    PollCount = int.Parse(strWKwds_for_Unspec.Trim());
                }


                // The keyword and content lists are split without an emptiness check. An empty
                // entry, from "a;;b" or a trailing ';', matches every answer, because IndexOf("")
                // returns 0.
                strWKwds_for_Unspec = this.m_objWhoisServerConfig.Get("kwds_for_unspecified");
                this.m_strKwdsListUnspec = strWKwds_for_Unspec.Split(';');
                string strWKwds_for_Private = this.m_objWhoisServerConfig.Get("kwds_for_private");
                this.m_strKwdsListPrivate = strWKwds_for_Private.Split(';');


                string strWContents = this.m_objWhoisServerConfig.Get("content_fields");
                this.m_strListContent = strWContents.Split(';');

                // Scans every config key, so the translations are built whatever the order of the
                // settings.
                ParseFieldTranslations();

                // Entries have the form "marker=value". An entry that does not split into exactly
                // two parts, such as "a=b=c" with three, is skipped without error.
                string strWRedirectionInfo = this.m_objWhoisServerConfig.Get("redirection_info");
                if (strWRedirectionInfo != null && strWRedirectionInfo != "")
                {
                    string[] strRedirectionInfo = strWRedirectionInfo.Split(';');
                    foreach (string strItem in strRedirectionInfo)
                    {
                        string[] strItems = strItem.Split('=');
                        if (strItems.Length == 2)
                        {
                            m_objRedirectionInfo.Add(strItems[0], strItems[1]);
                        }
                    }

                }
               
            }
            catch (System.Exception excep)
            {
                // The exception message goes into the catalogued error. Settings applied before
                // the failure are kept.
                retErr = ErrorCatalog.GetError("CWhoisServer.Init", excep.Message);
            }

            return retErr;
        }

        /// <summary>
        /// A key qualifies when it contains "field_translation_" and splits on '_' into exactly
        /// three parts. "field_translation_de" gives language "de"; "x_field_translation_de" gives
        /// four parts and is ignored. The value "a=X;b=Y" becomes the pairs a→X and b→Y.
        /// </summary>
        private void ParseFieldTranslations()
        {
            for (int i = 0; i < m_objWhoisServerConfig.Count(); i++)
            {
                string strWEnFieldNames = m_objWhoisServerConfig.GetKeyAt(i);
                if (strWEnFieldNames.IndexOf("field_translation_") >= 0)
                {
                    string strWTranslationInfo = m_objWhoisServerConfig.Get(i);
                    string[] strWEnFieldNames_array = strWEnFieldNames.Split('_');
                    if (strWEnFieldNames_array.Length == 3)
                    {
                        StringTable objTranslationInfo = new StringTable();
                        string strWLang = strWEnFieldNames_array[2];
                        string[] strWTranslations = strWTranslationInfo.Split(';');
                        foreach (string strWTranslation in strWTranslations)
                        {
                            string[] strWPair = strWTranslation.Split('=');
                            if (strWPair.Length == 2)
                            {
                                objTranslationInfo.Add(strWPair[0], strWPair[1]);
                            }
                        }
                        m_objFieldTranslations.Add(strWLang, objTranslationInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty table in three cases: a redirection marker matched, the unspecified
        /// tolerance was reached without the private one, or no content field was found.
        /// Redirection hits are written into objRedirInfo. Any exception is swallowed and whatever
        /// retObjContent holds at that moment is returned, for example fields not yet translated if
        /// ApplyMapData throws.
        /// </summary>
        private StringTable ParseAnswer(string strAnswer, StringTable objRedirInfo, bool bAllocationCheck , WhoisController objWhoisCtrl)
        {
            StringTable retObjContent = new StringTable();
            try
            {
                // Turns every line break into ';' so that ParseContent can split the reply into
                // lines.
                strAnswer = strAnswer.Replace("\r\n", ";");
                strAnswer = strAnswer.Replace("\n", ";");
                strAnswer = strAnswer.Replace("\r", ";");
                strAnswer = strAnswer.Replace("\t", " ");
                // A single Replace pass halves runs of spaces rather than collapsing them: three
                // spaces become two. ParseContent splits at the first space only, so values can
                // keep leading blanks.
                strAnswer = strAnswer.Replace("  ", " ");

                // The lowercased copy is used only for matching. The original-case text goes to
                // ParseContent, so extracted values keep their case.
                string strMarkedText = strAnswer.ToLower();
                bool bIsRedirection = false;
                //First pass to take out the effect of redirection
                for (int i = 0; i < m_objRedirectionInfo.Count() && !bIsRedirection; i++)
                {
                    // The loop stops at the first marker found, so objRedirInfo receives at most
                    // one entry.
                    if (strMarkedText.IndexOf(m_objRedirectionInfo.GetKeyAt(i)) >= 0)
                    {
                        bIsRedirection = true;
                        objRedirInfo.Add(m_objRedirectionInfo.Get(i), m_objRedirectionInfo.GetKeyAt(i));
                    }
                }

                // Second pass takes care of allocationcheck commands 
                if (!bIsRedirection)
                {
                    int nCntWk_u = 0;
                    int nCntWk_p = 0;
                    bool bUnspechFulfilled = false;
                    bool bPrivateFulfilled = false;
                    // The counting runs only when bAllocationCheck is true, and stops once the
                    // count reaches the tolerance. With bAllocationCheck false both counts stay 0,
                    // so tolerances of 1 or more send the answer to the plain field-extraction
                    // branch.
                    for (int i = 0; i < m_strKwdsListUnspec.Length && nCntWk_u < m_nToleranceUnspec && bAllocationCheck != false; i++)
                    {
                        if (strMarkedText.IndexOf(m_strKwdsListUnspec[i]) >= 0)
                        {
                            nCntWk_u++;
                        }
                    }
                    for (int i = 0; i < m_strKwdsListPrivate.Length && nCntWk_p < m_nTolerancePrivate && bAllocationCheck != false; i++)
                    {
                        if (strMarkedText.IndexOf(m_strKwdsListPrivate[i]) >= 0)
                        {
                            nCntWk_p++;
                        }
                    }

                    // A tolerance configured as 0 is met by a count of 0. With
                    // tolerance_for_private=0, every answer that is not redirected takes the
                    // private branch.
                    if (nCntWk_u >= m_nToleranceUnspec)
                    {
                        bUnspechFulfilled = true;
                    }

                    if (nCntWk_p >= m_nTolerancePrivate)
                    {
                        bPrivateFulfilled = true;
                    }

                    // Private takes precedence: if both tolerances are met, the answer is still
                    // parsed as private. For example, keywords "a;b;c" with tolerance 2 and an
                    // answer containing "a" and "c" gives a count of 2.
                    if(bPrivateFulfilled == true)
                    {
                        retObjContent = ParseContent(strAnswer, m_strListContent);

                        // set special use info
                        if (m_objWhoisServerConfig.Contains("txt_for_private_" + m_strLang))
                        {
                            // The special-use text for the current language is added before
                            // ApplyMapData and translation. Its key has no '_', so
                            // TranslateContent keeps it whole.
                            retObjContent.Add("specialuse", m_objWhoisServerConfig.Get("txt_for_private_" + m_strLang));
                            retObjContent.Add("additionalinformation","1");
                        }

                        objWhoisCtrl.ApplyMapData(retObjContent);
                        retObjContent = TranslateContent(retObjContent);
                   
                    }
                    else if (!bUnspechFulfilled)
                    {
                        //from here on work on allocation check
                        retObjContent = ParseContent(strAnswer, m_strListContent);

                        // ParseContent always adds "source", so a count above 1 means that at
                        // least one real field was found.
                        if (retObjContent.Count() > 1)
                        {
                            objWhoisCtrl.ApplyMapData(retObjContent);
                            retObjContent = TranslateContent(retObjContent);
                        }
                        else
                        {
                            retObjContent = new StringTable();
                        }
                    }
                }
            }
            catch (Exception wex)
            {
            }
            return retObjContent;
        }

        /// <summary>
        /// Copies "mapposition" and "mapurl" first, then renames every key through the translation
        /// table for m_strLang. The base key is lowercased for the lookup. Any suffix after '_' is
        /// appended without the underscore: with nserver→Nameserver, "Nserver_2" becomes
        /// "Nameserver2".
        /// </summary>
        private StringTable TranslateContent(StringTable objContent)
        {
            // Despite its name, this holds the translation table for m_strLang, or null when that
            // language has none. In the null case keys are only lowercased.
            StringTable retObjContent = null;
            
       
            StringTable mp = new StringTable();
            if (objContent.Contains("mapposition"))
            {
                mp.Add("mapposition",objContent.Get("mapposition"));
            }
            if (objContent.Contains("mapurl"))
            {
                mp.Add("mapurl", objContent.Get("mapurl"));
            }

            if (m_objFieldTranslations.Contains(m_strLang))
            {
                object oRedirInfoWk = m_objFieldTranslations.Get(m_strLang);
                if (oRedirInfoWk != null)
                {
                    retObjContent = (StringTable)oRedirInfoWk;
                }
            }
            for (int i = 0; i < objContent.Count(); i++)
            {
                string strItemText = objContent.GetKeyAt(i);
                string suffix = "";
                // The key is split only when '_' is not its first character. From "a_b_c" only "a"
                // and "b" are kept.
                if (strItemText.IndexOf("_") > 0)
                {
                    string[] aItemText = strItemText.Split('_');
                    strItemText = aItemText[0];
                    suffix = aItemText[1];
                }

                string strItemContent = objContent.Get(i);
                strItemText = strItemText.ToLower();
                if (retObjContent != null && retObjContent.Contains(strItemText))
                {
                    strItemText = retObjContent.Get(strItemText);
                }

                mp.Add(strItemText + suffix, strItemContent);

            }
            return mp;
        }

        /// <summary>
        /// Adds "source" first. Then, for each keyword in list order, it takes the first line whose
        /// lowercase form contains the keyword (minus any trailing '*'). That line is split at its
        /// first space into a label, with a trailing ':' removed, and a value. The label comes from
        /// the line, not the keyword: "Name Server: ns1" matched by "name server" gives label
        /// "Name" and value "Server: ns1".
        /// </summary>
        private StringTable ParseContent(string strContent, string[] strKwdList)
        {

            StringTable retContent = new StringTable();
            string[] wrk = strContent.Split(';');

            retContent.Add("source", ServerName);
            //First step purify lines
            for (int i = 0; i < wrk.Length; i++)
            {
                string wkWrk = wrk[i];
                wkWrk = wkWrk.Replace("\t", " ");
                wkWrk = wkWrk.Replace("  ", " ");
                wrk[i] = wkWrk;
            }

            for (int k = 0; k < strKwdList.Length; k++)
            {
                bool bFound = false;
                for (int i = 0; i < wrk.Length && !bFound; i++)
                {
                    string strkwdWk = strKwdList[k].TrimEnd('*');
                    if (wrk[i].ToLower().IndexOf(strkwdWk) >= 0)
                    {
                        string[] WkLine = wrk[i].Trim().Split(new char[] { ' ' }, 2);
                        // A matching line with no space leaves bFound false, so the search moves
                        // on to later lines for the same keyword.
                        if (WkLine.Length >= 2)
                        {
                            if (!strKwdList[k].EndsWith("*"))
                            {
                                retContent.Add(WkLine[0].TrimEnd(':'), WkLine[1]);
                                bFound = true;
                            }
                            else
                            {
                                bFound = true;
                                bool breaklooop = false;
                                // The run starts at the first matching line and ends at the first
                                // line that does not match. "nserver: a;nserver: b;status: x" with
                                // "nserver*" gives nserver_1=a and nserver_2=b. A matching line
                                // with no space is skipped but still uses up a number.
                                int cnt = 1;
                                for (int j = i; j < wrk.Length && breaklooop == false; j++)
                                {
                                    if (wrk[j].ToLower().IndexOf(strkwdWk) >= 0)
                                    {
                                        string[] WkLineNext = wrk[j].Trim().Split(new char[] { ' ' }, 2);
                                        if (WkLineNext.Length >= 2)
                                        {
                                            retContent.Add(WkLineNext[0].TrimEnd(':') + "_" + cnt.ToString(), WkLineNext[1]);
                                        }
                                        cnt++;
                                    }
                                    else
                                    {
                                        breaklooop = true;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return retContent;
        }
    }
}
