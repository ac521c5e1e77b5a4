using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Pages;
using System.IO;
using System.Net;
using GarlaDor.Configuration;

namespace GarlaDor.Http
{
    /// <summary>
    /// Holds response templates keyed by name, read from the files listed in an XML response
    /// config. The instance stored in HTTP_PROXY_RESPONSE is the one GET_RESPONSE renders from.
    /// </summary>
    public class HttpProxyResponseList : IXmlDataSetLoader 
    {
        private GarlaDor.Common.StringTable responses = null;
        private GarlaDor.Common.StringTable responseFiles = null;
        private string configName = "";
        /// <summary>
        /// The reload loop in HttpProxyService replaces this reference only after a new list has
        /// loaded without errors. Readers therefore switch from the old list to a fully loaded one.
        /// </summary>
        static public HttpProxyResponseList HTTP_PROXY_RESPONSE = null;
        public HttpProxyResponseList()
        {
            responses = new GarlaDor.Common.StringTable();
        }
        static public HttpProxyResponseList NEW_HTTPPROXY_RESPONSE()
        {
            HTTP_PROXY_RESPONSE = new HttpProxyResponseList();
            return HTTP_PROXY_RESPONSE;
        }
        /// <summary>
        /// Returns an empty string until a list has been published. The lock is taken on whichever
        /// instance is current, so a call already running on a list that a reload has replaced does
        /// not block calls on the new one.
        /// </summary>
        static public string GET_RESPONSE(string extendInfo, string url)
        {
            string tmp = "";
            if (HTTP_PROXY_RESPONSE != null)
            {
                lock (HTTP_PROXY_RESPONSE)
                {
                    tmp = HTTP_PROXY_RESPONSE.BuildResponse(extendInfo, url);
                }
            }
            return tmp;
        }
        /// <summary>
        /// extendInfo is matched by substring, and "404" is tested first, so text containing both
        /// codes gets the 404 page. A null argument, or text with neither code, yields an empty
        /// string. url and reason are HTML-encoded before substitution so that characters such as
        /// &lt; and &amp; show as text inside the template.
        /// </summary>
        public string BuildResponse(string extendInfo, string url)
        {
            System.Text.StringBuilder wrContent = new System.Text.StringBuilder();
            if (extendInfo != null && url != null)
            {
                if (extendInfo.IndexOf("404") >= 0)
                {
                    string template404 = responses.Get("template404");
                    string tmp_title = "404 Not Found";
                    template404 = template404.Replace("<%recource%>", WebUtility.HtmlEncode(url));
                    template404 = template404.Replace("<%errorreason%>", WebUtility.HtmlEncode(extendInfo));
                    if (GarlaDor.Pages.ProxyErrorPage.PAGE_PROXY_ERROR != null)
                    {
                        wrContent.Append(GarlaDor.Pages.ProxyErrorPage.PAGE_PROXY_ERROR.RenderErrorPage(tmp_title, template404));
                    }
                    else
                    {
                        wrContent.Append(template404);
                    }
                }
                else if (extendInfo.IndexOf("500") >= 0)
                {
                    string template500 = responses.Get("template500");
                    string tmp_title = "500 Internal Server Error";
                    template500 = template500.Replace("<%recource%>", WebUtility.HtmlEncode(url));
                    template500 = template500.Replace("<%errorreason%>", WebUtility.HtmlEncode(extendInfo));
                    if (GarlaDor.Pages.ProxyErrorPage.PAGE_PROXY_ERROR != null)
                    {
                        wrContent.Append(GarlaDor.Pages.ProxyErrorPage.PAGE_PROXY_ERROR.RenderErrorPage(tmp_title, template500));
                    }
                    else
                    {
                        wrContent.Append(template500);
                    }
                }
            }
            return wrContent.ToString();
        }
        /// <summary>
        /// ParseXml calls back LoadFile with a table of key to file path, and each entry is read
        /// into responses. A file that fails is recorded and the rest still load. Any failure turns
        /// the result into an error list, even though the successful entries stay in this list.
        /// </summary>
        public GarlaDor.Common.ResultBase LoadResponses(string responseConfigFile)
        {
            GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
            GarlaDor.Common.ErrorList objErrors = new GarlaDor.Common.ErrorList();
            objResult = ParseXml(responseConfigFile, GetConfigXmlNodes());
            if (objResult.IsValid() == true)
            {
                for (int i = 0; i < responseFiles.Count(); i++)
                {
                    GarlaDor.Common.ResultBase ret = AddResponse(responseFiles.GetKeyAt(i), responseFiles.Get(i));
                    if (ret.IsValid() == false)
                    {
                        objErrors.Add(ret.Error());
                    }
                }
            }
            if (objErrors.Count() > 0)
            {
                objResult = new GarlaDor.Common.ErrorList(objErrors);
            }
            return objResult;
        }
        public GarlaDor.Common.ResultBase ParseXmlString(string xml, IXmlDataSetLoader objXml2Ds)
        {
            return null;
        }
        public GarlaDor.Common.ResultBase ParseXml(string fileName, IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(fileName, this);
        }
        /// <summary>
        /// Only the first table delivered is kept. Later calls leave configName and responseFiles
        /// unchanged.
        /// </summary>
        public void LoadFile(string name, GarlaDor.Common.StringTable oStrColl)
        {
            if (responseFiles == null)
            {
                configName = name;
                responseFiles = oStrColl;
            }
        }
        /// <summary>
        /// Example: "HttpResponseKey:--s1-- File:--s2--" with "t404" and "a.html" gives "CONTEXT:
        /// HttpResponseKey:t404 File:a.html ". If the replacement throws, the result is just
        /// "CONTEXT:  ".
        /// </summary>
        private string Get_DetailInformationLog(string lsDetailInformation, string s1, string s2)
        {
            string lsInformLog = "CONTEXT: ";
            try
            {
                lsDetailInformation = lsDetailInformation.Replace("--s1--", s1);
                lsDetailInformation = lsDetailInformation.Replace("--s2--", s2);
                lsInformLog = lsInformLog + lsDetailInformation;
            }
            catch (Exception)
            {
            }
            lsInformLog = lsInformLog + " ";
            return lsInformLog;
        }
        private GarlaDor.Configuration.XmlParser GetConfigXmlNodes()
        {
            XmlParser parser = new XmlParser();
            parser.AddBaseNode("httpproxyresp");
            parser.AddPrimaryKey("httpproxyrespconfig", "name");
            parser.AddKeyValueNode("properties", "property");
            return parser;
        }
        private GarlaDor.Common.ResultBase AddResponse(string lpKey, string lpResponseFile)
        {
            GarlaDor.Common.ResultBase objResult = new GarlaDor.Common.SuccessResult();
            try
            {
                // The file is opened with ReadWrite access, so it must be writable by the process
                // even though it is only read. The text is decoded with CP_IDNCCD_RESPONSE, which
                // LoadConfig sets before it loads the response list.
                FileStream responseFile = new FileStream(lpResponseFile, FileMode.Open, System.IO.FileAccess.ReadWrite);
                StreamReader reader = new StreamReader(responseFile, System.Text.Encoding.GetEncoding(AppConstants.CP_IDNCCD_RESPONSE));
                responses.Add(lpKey, reader.ReadToEnd());
                reader.Close(); responseFile.Close();
            }
            catch (Exception e)
            {
                objResult = new GarlaDor.Common.ErrorList(GarlaDor.Common.ErrorCatalog.GetError("CHttpProxyResponseList.AddResponse", e.Message + ";" + Get_DetailInformationLog( "HttpResponseKey:--s1-- File:--s2--", lpKey, lpResponseFile)));
            }
            return objResult;
        }
    }
}
