using System;
using System.Text;

using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.Services;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Pages
{
    public class IdnCcdTrustPage : PageBase
    {
        private CollisionController m_collisionController = null;
        private String m_trustOuterTemplate = "";
        private String m_trustInnerTemplate = "";
        private String m_errorText = "";

        private IdnCcdTrustPage()
        {
        }

        public IdnCcdTrustPage(String pageName, StringTable objPageConfig, CollisionController objIdnCCD, PageController objPageCtrl)
            : base(pageName, objPageConfig, objPageCtrl)
        {
            m_collisionController = objIdnCCD;
        }

        public override ResultBase Init()
        {
            ResultBase retVal = new SuccessResult();
            ErrorList arrErrors = new ErrorList();
            StringBuilder objPage = new StringBuilder();

            try
            {
                ResultBase tmpRetVal = base.Init();
                if (!tmpRetVal.IsValid())
                {
                    arrErrors.Add(tmpRetVal.Error());
                }

                String strTemplate = base.Config.Get("templ_idnccdtrusto");
                if ((strTemplate != null) && (strTemplate != ""))
                {
                    m_trustOuterTemplate = strTemplate;
                    FileAccess objTemplateEngine = new FileAccess();
                    tmpRetVal = objTemplateEngine.ReadTextFile(strTemplate, objPage, AppConstants.CP_MAINTAINACNE);
                    if (!tmpRetVal.IsValid())
                    {
                        arrErrors.Add(tmpRetVal.Error());
                    }
                }

                strTemplate = base.Config.Get("templ_idnccdtrusti");
                if ((strTemplate != null) && (strTemplate != ""))
                {
                    m_trustInnerTemplate = strTemplate;
                    FileAccess objTemplateEngine = new FileAccess();
                    tmpRetVal = objTemplateEngine.ReadTextFile(strTemplate, objPage, AppConstants.CP_MAINTAINACNE);
                    if (!tmpRetVal.IsValid())
                    {
                        arrErrors.Add(tmpRetVal.Error());
                    }
                }

            }
            catch (Exception exception)
            {
                arrErrors.Add(ErrorCatalog.GetError("CMtPageIdnCCDTrust.Init", exception.Message + ";" + FormatContext("Pagename:--s1--", base.PageName, "")));
            }

            if (arrErrors.Count() > 0)
            {
                retVal = new ErrorList(arrErrors);
            }

            return retVal;
        }

        public override void ProcessCommand(StringTable objRequParam)
        {
            ResultBase retVal = new SuccessResult();
            StringTable objIdnCCDTrust = new StringTable();

            m_errorText = "";

            if (objRequParam.Contains("delete") == true)
            {
                //Deleting idnccd
                objIdnCCDTrust = GetCheckedTrusts(objRequParam, "chk_idnccd");

                if (objIdnCCDTrust.Count() > 0)
                {
                    retVal = m_collisionController.DeleteIdnCCDTrusts(objIdnCCDTrust);
                    if (!retVal.IsValid())
                    {
                        m_errorText = retVal.Error().FormatAll().Replace("\n", "<br />");
                    }
                }
            }
            else if ((objRequParam.Contains("savenewwhitelistentry") == true) &&
                     (objRequParam.Contains("newwhitelistentry") == true))
            {

                String strIpEndpoint = "local";
                if ((objRequParam.Contains("requestingipendpoint") == true) &&
                     (objRequParam.Contains("localipendpoint") == true))
                {

                    String requestendpoint = objRequParam.Get("requestingipendpoint");
                    String localendpoint = objRequParam.Get("localipendpoint");
                    if ((requestendpoint != localendpoint) && (requestendpoint != "127.0.0.1"))
                    {
                        strIpEndpoint = requestendpoint;
                    }


                }

                String newEntry = objRequParam.Get("newwhitelistentry");
                if ((newEntry != null) && (newEntry != ""))
                {
                    //Decode web hex encoded chars
                    newEntry = newEntry.Replace("%3a", ":");
                    newEntry = newEntry.Replace("%3A", ":");

                    newEntry = newEntry.ToLower().Trim();
                    retVal = ValidateHost(newEntry);
                    if (retVal.IsValid())
                    {
                        if (newEntry.EndsWith(":443"))
                        {
                            newEntry = newEntry.Replace(":443", "");
                        }

                        if (newEntry.EndsWith(":80"))
                        {
                            newEntry = newEntry.Replace(":80", "");
                        }

                        retVal = m_collisionController.AddIdnCCDTrust(strIpEndpoint, newEntry);
                        if (!retVal.IsValid())
                        {
                            m_errorText = retVal.Error().FormatAll().Replace("\n", "<br />");
                        }
                    }
                    else
                    {
                        m_errorText = retVal.Error().FormatAll().Replace("\n", "<br />");
                    }
                }
            }
        }

        public override String Render()
        {
            String retVal = base.Render();
            String idnccdtrustmap = BuildTrustTable();

            retVal = retVal.Replace("<%idnccdtrust%>", idnccdtrustmap);
            retVal = retVal.Replace("<%error%>", m_errorText);
            return retVal;
        }

        private Byte[] ConvertHttpStringToBinary(String httpString)
        {
            Byte[] retVal = null;

            if (httpString != null)
            {
                retVal = Encoding.UTF8.GetBytes(httpString);
            }

            return retVal;
        }

        private bool IsValidIpAddress(String hostOrIp)
        {
            bool retVal = false;

            if ((hostOrIp != null) && (hostOrIp.Length > 0))
            {
                Byte[] hostBin = ConvertHttpStringToBinary(hostOrIp);

                //Check amount of characters, if more than 4 characters times 3 and 3 characters for three dots then its no ip address.
                if (hostBin.Length <= 15)
                {
                    retVal = true;
                    for (int i = 0; (i < hostBin.Length) && (retVal != false); i++)
                    {
                        Byte curByte = hostBin[i];

                        //Check only whether digits or dots in the name.
                        if ((curByte < 48) || (curByte > 57))
                        {
                            if (curByte != 46)
                            {
                                retVal = false;
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        private ResultBase ValidateHost(String newEntry)
        {
            ResultBase retVal = new SuccessResult();

            try
            {
                if (IsValidIpAddress(newEntry))
                {
                    retVal = ValidateIp(newEntry);
                }
                else
                {
                    //Only allow small letters, no unicode because on reencoding they can change host characters.
                    const String validChars = "abcdefghijklmnopqrstuvwxyz0123456789-./:";

                    Char[] hostChars = newEntry.ToCharArray();
                    bool validText = true;
                    for (int ii = 0; ii < hostChars.Length && validText != false; ii++)
                    {
                        if (validChars.IndexOf(hostChars[ii].ToString()) < 0)
                        {
                            validText = false;
                        }
                    }

                    if (!validText)
                    {
                        throw new Exception("Invalid char quoted, allowed characters: " + validChars);
                    }
                }
            }
            catch (Exception exception)
            {
                retVal = ErrorCatalog.GetError("ValidateHost", exception.Message + ";" + FormatContext("Host:--s1--", newEntry, ""));
            }
            return retVal;
        }

        private ResultBase ValidateIp(String ip)
        {
            ResultBase retVal = new SuccessResult();

            try
            {
                String[] ipOctets = ip.Split('.');

                //Check whether we have enough octets.
                if ((ipOctets.Length < 4) || (ipOctets.Length > 4))
                {
                    throw new Exception("Invalid ip format!");
                }

                //The octets shall be within the range of 0 to 255.
                for (int i = 0; i < ipOctets.Length; i++)
                {
                    int octet = int.Parse(ipOctets[i]);
                    if ((octet < 0) || (octet > 255))
                    {
                        throw new Exception("At least on ip address octet is out of valid range!");
                    }
                }
            }
            catch (Exception exception)
            {
                retVal = ErrorCatalog.GetError("ValidateIp", exception.Message + ";" + FormatContext("Ip:--s1--", ip, ""));
            }
            return retVal;
        }

        private String ConvertAceToUnicode(String domain)
        {
            String retVal = domain;
            StringBuilder strbDomainUni = new StringBuilder();

            String[] idnLables = domain.Split('.');
            IdnConverter objIdna = new IdnConverter();

            for (int i = 0; i < idnLables.Length; i++)
            {
                if (idnLables[i].IndexOf("xn--") >= 0)
                {
                    String idnLable = idnLables[i].Replace("xn--", "");
                    Byte[] binLable = convert_http_string_to_binary(idnLable);

                    Byte[] db = objIdna.process_ace(binLable);

                    strbDomainUni.Append(Encoding.Unicode.GetString(db));

                    strbDomainUni.Append(".");
                }
                else
                {
                    strbDomainUni.Append(idnLables[i]);
                    strbDomainUni.Append(".");
                }
            }

            retVal = strbDomainUni.ToString().TrimEnd('.');
            return retVal;
        }

        private Byte[] convert_http_string_to_binary(String httpString)
        {
            Byte[] retVal = null;

            if (httpString != null)
            {
                retVal = Encoding.UTF8.GetBytes(httpString);
            }

            return retVal;
        }

        private StringTable GetCheckedTrusts(StringTable objRequParam, String paramname)
        {
            StringTable retVal = new StringTable();

            for (int i = 0; i < objRequParam.Count(); i++)
            {
                String tmpLable = objRequParam.GetKeyAt(i);
                if (tmpLable.IndexOf(paramname) >= 0)
                {
                    String tmpValue = objRequParam.Get(i);
                    String[] strSplit = tmpLable.Split('_');

                    String strIdnCCDTrust = strSplit[strSplit.Length - 1];
                    strIdnCCDTrust = strIdnCCDTrust.ToLower().Replace("%3a", ":");
                    retVal.Add(strIdnCCDTrust, tmpValue);
                }
            }
            return retVal;
        }

        private String BuildTrustTable()
        {
            StringBuilder objReplaceParam = new StringBuilder(1000);

            if (m_collisionController != null)
            {
                IdnTrusts arrIdnCCD = m_collisionController.GetTrustConfig();

                String strIdnCCDTrustOuter = RenderTemplate(m_trustOuterTemplate);
                String strIdnCCDTrustInner = RenderTemplate(m_trustInnerTemplate);

                for (int i = 0; i < arrIdnCCD.Count(); i++)
                {
                    IdnTrust recIdnCCD = arrIdnCCD.GetTrust(i);
                    String sourceIp = recIdnCCD.GetName();

                    String classname1 = " class='tdoutereven' ";
                    String classname2 = " class='tdinnereven' ";
                    if ((i % 2) > 0)
                    {
                        classname1 = " class='tdouterodd' ";
                    }

                    StringBuilder strbInnerTable = new StringBuilder();
                    for (int dd = 0; dd < recIdnCCD.GetValueCount(); dd++)
                    {
                        classname2 = " class='tdinnereven' ";
                        if ((dd % 2) > 0)
                        {
                            classname2 = " class='tdinnerodd' ";
                        }

                        String firstEntry = recIdnCCD.GetValue(dd);
                        String secondEntry = ConvertAceToUnicode(firstEntry);


                        secondEntry = EncodeHtmlEntities(secondEntry);
                        strbInnerTable.Append(strIdnCCDTrustInner.Replace("<%idnccdtrustip%>", sourceIp).Replace("<%aceccddomain%>", firstEntry).Replace("<%idnccddomain%>", secondEntry).Replace("<%tdinnerclass%>", classname2));
                    }
                    objReplaceParam.Append(strIdnCCDTrustOuter.Replace("<%tableidnccdtrustinner%>", strbInnerTable.ToString()).Replace("<%tdouterclass%>", classname1).Replace("<%idnccdtrustip%>", sourceIp));
                }
            }
            return objReplaceParam.ToString();
        }

        private String EncodeHtmlEntities(String tmpInput)
        {
            StringBuilder strbOutput = new StringBuilder();

            Char[] arrInputChars = tmpInput.ToCharArray();
            foreach (Char curChar in arrInputChars)
            {
                int tmpCharInt = System.Convert.ToInt32(curChar);
                strbOutput.Append("&#");
                strbOutput.Append(tmpCharInt.ToString());
                strbOutput.Append(";");
            }

            return strbOutput.ToString();
        }
    }
}
