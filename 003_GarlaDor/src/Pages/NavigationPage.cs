/*
 * Builds the HTML of navigation menus from registered pages. A navigation page holds other
 * NavigationPage objects added through RegisterPage; BuildNavigation reads this page's template
 * file once and, for each registered page, fills that template with the page's own config values
 * through ApplyTemplateValues. The entry whose link names the current page is marked active, and
 * with takeallpages false only such entries are emitted, which gives a path-style navigation.
 */
using System;

using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.Common;

namespace GarlaDor.Pages
{
	/// <summary>
	/// Superclass controller for Web page. For navigation
	/// </summary>
	public class NavigationPage : PageBase
	{
        /// <summary>
        /// Registered entries keyed by each page's index as text; BuildNavigation walks them by
        /// position.
        /// </summary>
        private GarlaDor.Common.ObjectDictionary m_objNavPages = null;
        

        protected NavigationPage()
        {
        }

        public NavigationPage(string strPageName, GarlaDor.Common.StringTable objPageConfig, PageController objPageCtrl)
            :base(strPageName, objPageConfig, objPageCtrl)
        {
            m_objNavPages = new GarlaDor.Common.ObjectDictionary();
            
        }



        /// <summary>
        /// Adds a navigation page link to the main navigation
        /// </summary>
        /// <param name="objPn"></param>
        public void RegisterPage(NavigationPage objPn)
        {
            if (objPn != null)
            {
               m_objNavPages.Add(objPn.GetPageIndex().ToString(), objPn);
            }
        }



        /// <summary>
        /// Returns the html representation of this Mt page, without any class info.
        /// </summary>
        /// <returns></returns>
        public string ApplyTemplateValues(string strTemplate)
        {
            string retVal = strTemplate;

            //process tokens for <li><a href="index.htm">Index</a></li>

            for (int i = 0; i < Config.Count(); i++)
            {
                // Every config entry replaces its <%key%> token, so a key "link" fills <%link%>;
                // tokens with no matching key stay in the output.
                retVal = retVal.Replace("<%" + Config.GetKeyAt(i) + "%>", Config.Get(i));
            }
            
            return retVal;
        }



        /// <summary>
        /// Builds the static main navigation
        /// </summary>
        /// <returns></returns>
        public string BuildNavigation(PageBase objCurrentPage, bool takeallpages )
        {
            string strRetVal = "";

            try
            {

                System.Text.StringBuilder objParam = new System.Text.StringBuilder();
                System.Text.StringBuilder tmp = new System.Text.StringBuilder();
                GarlaDor.Configuration.FileAccess objRdr = new GarlaDor.Configuration.FileAccess();

                // With no template name the result is an empty string.
                if (TemplateName.Length > 0)
                {

                    GarlaDor.Common.ResultBase objRslt = objRdr.ReadTextFile(TemplateName, objParam, AppConstants.CP_MAINTAINACNE);

                    if (!objRslt.IsValid())
                    {
                        // A failed read is turned into an exception so that the catch below
                        // reports it inline.
                        throw new Exception(objRslt.Error().FormatAll());
                    }

                    string strCurrentPageName = objCurrentPage.GetPageName();

                    string strGenericParams = objParam.ToString();

                    string strClassActive = Config.Get("cssactive");
                    string strClassNormal = Config.Get("cssnormal");

                    for (int i = 0; i < m_objNavPages.Count(); i++)
                    {

                        NavigationPage objTmpNavPage = (NavigationPage)m_objNavPages.Get(i);

                        string strTmpNavPage = objTmpNavPage.ApplyTemplateValues(strGenericParams);

                        // Substring match: a current page named "update" would also match a link
                        // containing "updateidnccd".
                        if (objTmpNavPage.GetValue("link").IndexOf(strCurrentPageName) >= 0)
                        {
                            strTmpNavPage = strTmpNavPage.Replace("<%class%>", strClassActive);
                            tmp.Append(strTmpNavPage);
                        }
                        else
                        {
                            // Non-matching entries appear only in the full navigation; path
                            // navigation drops them.
                            if (takeallpages)
                            {
                                strTmpNavPage = strTmpNavPage.Replace("<%class%>", strClassNormal);
                                tmp.Append(strTmpNavPage);
                            }
                        }


                    }
                }

                strRetVal = tmp.ToString();

                strRetVal = strRetVal.Replace("<%version%>", AppConstants.VERSION);
                
            }
            catch (Exception ex)
            {
                // Errors are returned as a red inline block rather than thrown, so the surrounding
                // page still renders.
                strRetVal = "<div style='color:#FF0000;font-weight:bold;'>An exception has occured on processing page: " +
                    FormatContext("page name: --s1-- error details: --s2--", PageName, ex.Message) + "</div>";
            }

            return strRetVal;
        }


	}
}
