/*
 * Lets an operator look for newer IDN conversion tables on a remote update source, install one,
 * and see which table is installed. Init reads five template names from the page config.
 * ProcessCommand handles the "searchupdates" and "updateidnccd" requests: it fetches metadata
 * through the shared UpdateController instance, applies a chosen table through it, then asks the
 * CollisionController to reload. BuildUpdateInfo turns the fetched list into HTML rows, and Render
 * fills the page with the installed table's details plus either that list or an error block from
 * the last command. A search must come before an install, because installing looks the chosen name
 * up in the list the search stored.
 */
using System;
using System.Text;

using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.Common;

namespace GarlaDor.Pages
{
    /// <summary>
    /// This page displays and loads idn conversion tables from the IDNCCD central storage 
    /// facility. This also positively confirms  a successfull idn ccd certificate check   
    /// </summary>
    public class IdnCcdUpdatePage : PageBase
    {
        /// <summary>
        /// Supplies the config passed to ApplyConfig and is asked to reload its protocol after a
        /// table has been installed.
        /// </summary>
        private GarlaDor.Http.CollisionController m_objIdnCcd = null;
        /// <summary>
        /// Template names taken from config in Init; each stays empty when its key is missing or
        /// blank, and RenderTemplate is then given that empty name.
        /// </summary>
        private string m_strTemplIdnCcdInfo = "";
        private string m_strTemplUpdateInfo = "";
        private string m_strTemplUpdateInfoRow = "";
        private string m_strTemplUpdateError = "";
        private string m_strTemplNoUpdateInfo = "";

        /// <summary>
        /// HTML of the update list; it is kept across requests and is only replaced when
        /// BuildUpdateInfo runs again.
        /// </summary>
        private System.Text.StringBuilder m_objUpdateInfo = null;
        /// <summary>
        /// Error HTML for the current request; ProcessCommand starts it over on each call, and
        /// Render shows it in place of the update list whenever it is not empty.
        /// </summary>
        private System.Text.StringBuilder m_objUpdateError = null;
        /// <summary>
        /// Metadata of the available tables, keyed by table name with a StringTable per entry; it
        /// is null until the first search, and the install branch does nothing while it is null.
        /// </summary>
        private GarlaDor.Common.ObjectDictionary m_objUpdateList = null;
        
        

        private IdnCcdUpdatePage()
        {
        }

        public IdnCcdUpdatePage(string strPageName, GarlaDor.Common.StringTable objPageConfig, GarlaDor.Http.CollisionController objIdnCCD, PageController objPageCtrl)
            : base(strPageName, objPageConfig, objPageCtrl)
        {
            m_objIdnCcd = objIdnCCD;

            m_objUpdateInfo = new System.Text.StringBuilder();
            m_objUpdateError = new System.Text.StringBuilder();
        }


        public override GarlaDor.Common.ResultBase Init()
        {
            GarlaDor.Common.ResultBase rval = new SuccessResult();
            GarlaDor.Common.ErrorList objError = new ErrorList();
            System.Text.StringBuilder objParam = new System.Text.StringBuilder();

            //init the template parts of the page

            try
            {
                GarlaDor.Common.ResultBase res;

                // Errors from the base init are collected and the template reads still run, so one
                // call reports every problem it meets.
                res = base.Init();

                if (!res.IsValid())
                {
                    objError.Add(res.Error());
                }


                
                //idnccdinfo
                //---------------------------------------
                string strTmp = Config.Get("templ_idnccdinfo");

                if (strTmp != null && strTmp != "")
                {
                    m_strTemplIdnCcdInfo = strTmp;
                    GarlaDor.Configuration.FileAccess objRdrTmpl = new GarlaDor.Configuration.FileAccess();

                    // Only the configured name is kept; the file is read into a scratch buffer
                    // that is replaced before the next read, so the read only matters for adding
                    // an error when the file cannot be read.
                    res = objRdrTmpl.ReadTextFile(strTmp, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!res.IsValid())
                    {
                        objError.Add(res.Error());
                    }

                }

                //idnccdupdateinfo
                //---------------------------------------
                objParam = new System.Text.StringBuilder();
                strTmp = Config.Get("templ_idnccdupdateinfo");
                if (strTmp != null && strTmp != "")
                {
                    m_strTemplUpdateInfo = strTmp;

                    GarlaDor.Configuration.FileAccess objRdrTmpl = new GarlaDor.Configuration.FileAccess();
                    res = objRdrTmpl.ReadTextFile(strTmp, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!res.IsValid())
                    {
                        objError.Add(res.Error());
                    }
                }

                //idnccdupdateinforow
                //---------------------------------------
                objParam = new System.Text.StringBuilder();
                strTmp = Config.Get("templ_idnccdupdateinforow");
                if (strTmp != null && strTmp != "")
                {
                    m_strTemplUpdateInfoRow = strTmp;

                    GarlaDor.Configuration.FileAccess objRdrTmpl = new GarlaDor.Configuration.FileAccess();
                    res = objRdrTmpl.ReadTextFile(strTmp, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!res.IsValid())
                    {
                        objError.Add(res.Error());
                    }
                }

                //idnccdnoupdateinfo
                //---------------------------------------
                objParam = new System.Text.StringBuilder();
                strTmp = Config.Get("templ_idnccdnoupdateinfo");
                if (strTmp != null && strTmp != "")
                {
                    m_strTemplNoUpdateInfo = strTmp;
                    GarlaDor.Configuration.FileAccess objRdrTmpl = new GarlaDor.Configuration.FileAccess();

                    res = objRdrTmpl.ReadTextFile(strTmp, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!res.IsValid())
                    {
                        objError.Add(res.Error());
                    }
                }


                //idnccdupdateerror
                //---------------------------------------
                objParam = new System.Text.StringBuilder();
                strTmp = Config.Get("templ_idnccdupdateerror");
                if (strTmp != null && strTmp != "")
                {
                    m_strTemplUpdateError = strTmp;

                    GarlaDor.Configuration.FileAccess objRdrTmpl = new GarlaDor.Configuration.FileAccess();
                    res = objRdrTmpl.ReadTextFile(strTmp, objParam, AppConstants.CP_MAINTAINACNE);
                    if (!res.IsValid())
                    {
                        objError.Add(res.Error());
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception skips the remaining template reads; the error carries the page
                // name as context.
                objError.Add(GarlaDor.Common.ErrorCatalog.GetError("CMtPageUpdateIdnCCD.Init", ex.Message + ";" + FormatContext("Pagename:--s1--", PageName, "")));
            }

            //if an error occured, return error object
            if (objError.Count() > 0)
                rval = new ErrorList(objError);

            // SuccessResult unless something was collected, in which case a single ErrorList with
            // all entries is returned.
            return rval;
        }

        public override void ProcessCommand(GarlaDor.Common.StringTable objRequParam)
        {


            // Starting over here means an error from an earlier request is not shown again after
            // this one.
            m_objUpdateError = new StringBuilder();



            UpdateController objRedirect = UpdateController.GET_Instance();


            if (objRequParam.Contains("searchupdates"))    //search for updates was pressed
            {
                //check if communication with the server is successfull
                ResultBase res1 = objRedirect.ReloadMetaInfo();
                // On failure the newlines in the error text become <br> and the text fills the
                // error template's <%errormessages%> token; the list from any earlier search stays
                // as it was.
                if (!res1.IsValid())
                {
                    //there was an error with the server. inform the user.
                    string strSrvErr = res1.Error().FormatAll();
                    strSrvErr = strSrvErr.Replace("\n", "<br>");

                    string strError = this.RenderTemplate(m_strTemplUpdateError);

                    m_objUpdateError.Append(strError.Replace("<%errormessages%>", strSrvErr));

                    return; //abort
                }



                //a call to get update was issued, do it.
                m_objUpdateList = new ObjectDictionary();

                m_objUpdateList = objRedirect.GetMetaInfoCollection();

                // A null collection becomes an empty one, so BuildUpdateInfo can still loop over
                // it and fall back to the no-update template.
                if (m_objUpdateList == null)
                {
                    m_objUpdateList = new ObjectDictionary();
                }

                

                string sRowTmpl = this.RenderTemplate(m_strTemplUpdateInfoRow);
                string sBodyTmpl = this.RenderTemplate(m_strTemplUpdateInfo);

                // Row descriptions follow the language of the page registered as "mainpage".
                TemplatePage objCurrentPage = (TemplatePage)this.Controller.GetPage("mainpage");
                string s_CURRENT_LANG = objCurrentPage.GetLanguage();

                BuildUpdateInfo(sBodyTmpl, sRowTmpl, s_CURRENT_LANG);



                return; //abort
            }

            // This branch runs only after a search has filled m_objUpdateList, and only for a
            // table name that this list contains.
            if (objRequParam.Contains("updateidnccd") && m_objUpdateList != null
                && objRequParam.Contains("newidnccd"))                  //update idnccd was pressed
            {
                string sNewIdnTable = objRequParam.Get("newidnccd");


                if (m_objUpdateList.Contains(sNewIdnTable))
                {
                    bool success = true;

                    //get update metadata for table
                    StringTable objTable = (StringTable)m_objUpdateList.Get(sNewIdnTable);

                    //download updated data from redirector and save it to our store
                    ResultBase resl = objRedirect.ApplyConfig(objTable, sNewIdnTable, m_objIdnCcd.GetIdnCcdConfig());
                    if (resl.IsValid())
                    {
                        //data successfully downloaded and saved to our store, now update all running sessions 
                        //and the local storage for update/check ccd table data.
                        resl = m_objIdnCcd.ReloadProtocol();
                        if (!resl.IsValid())
                        {
                            success = false;
                        }


                        // Fetched again so the list reflects the newly installed table, which
                        // BuildUpdateInfo then leaves out.
                        m_objUpdateList = objRedirect.GetMetaInfoCollection();

                        if (m_objUpdateList == null)
                        {
                            m_objUpdateList = new ObjectDictionary();
                        }


                        //update information display
                        string sRowTmpl = this.RenderTemplate(m_strTemplUpdateInfoRow);
                        string sBodyTmpl = this.RenderTemplate(m_strTemplUpdateInfo);

                        TemplatePage objCurrentPage = (TemplatePage)this.Controller.GetPage("mainpage");
                        string s_CURRENT_LANG = objCurrentPage.GetLanguage();

                        BuildUpdateInfo(sBodyTmpl, sRowTmpl, s_CURRENT_LANG);
                    }
                    else
                    {
                        success = false;
                    }




                    if (!success)
                    {
                        success = false;

                        // resl holds whichever call failed: the apply, or the reload that followed
                        // a successful apply.
                        string sSrvErr = resl.Error().FormatAll();
                        sSrvErr = sSrvErr.Replace("\n", "<br>");

                        string strError = this.RenderTemplate(m_strTemplUpdateError);

                        m_objUpdateError.Append(strError.Replace("<%errormessages%>", sSrvErr));
                        return; //abort
                    }

                }
                else
                {
                    // Reached when the posted name is not a key of the stored list; no server call
                    // is made.
                    string sLocErr = "Metainformation for update not available!";
                    string strError = this.RenderTemplate(m_strTemplUpdateError);

                    m_objUpdateError.Append(strError.Replace("<%errormessages%>", sLocErr));
                }


            }


        }

        public override string Render()
        {
            string strRetVal = base.Render();

            //build informations about idn ccd installed
            GarlaDor.Http.UpdateController objRedirect = UpdateController.GET_Instance();
            StringTable obj = objRedirect.GetMetaInfo();
            string sInfoTmpl = this.RenderTemplate(m_strTemplIdnCcdInfo);

            //set current language to object
            TemplatePage objCurrentPage = (TemplatePage)this.Controller.GetPage("mainpage");
            string s_CURRENT_LANG = objCurrentPage.GetLanguage();


            // desc_en is the fallback; a desc_<lang> entry for the main page's language replaces
            // it, for example "desc_de" when that language is "de".
            string sDesc = obj.Get("desc_en");

            if (obj.Contains("desc_" + s_CURRENT_LANG))
            {
                sDesc = obj.Get("desc_" + s_CURRENT_LANG) ;
            }

            // The "T" between date and time is shown as " / ", so a value "xTy" becomes "x / y".
            string sTimestamp = obj.Get("lastchange").Replace("T", " / ");

            sInfoTmpl = sInfoTmpl.Replace("<%description%>", sDesc );
            sInfoTmpl = sInfoTmpl.Replace("<%timestamp%>", sTimestamp);
            sInfoTmpl = sInfoTmpl.Replace("<%idnccdname%>", obj.Get("currentidnccd"));

            strRetVal = strRetVal.Replace("<%info_current_idnccd%>", sInfoTmpl);

            //build template "idnccdupdateinfo" for each idnccd listed

            //check if text was set ?
            if (this.m_objUpdateError.ToString().Length > 0)
            {
                //set update text with error message ccd data not available
                strRetVal = strRetVal.Replace("<%info_update_idnccd%>", this.m_objUpdateError.ToString());
            }
            else
            {
                //set update text with ccd data info
                strRetVal = strRetVal.Replace("<%info_update_idnccd%>", this.m_objUpdateInfo.ToString());
            }
            

            return strRetVal;
        }



        /// <summary>
        /// Rebuilds m_objUpdateInfo from m_objUpdateList, one row per table except the installed
        /// one, then wraps the rows in the body template; it needs a non-null list, which both
        /// callers make sure of.
        /// </summary>
        private void  BuildUpdateInfo(string strBodyTemplate, string strRowTemplate, string strLanguage)
        {
            System.Text.StringBuilder rPartUpd = new StringBuilder();
            m_objUpdateInfo = new StringBuilder();

            GarlaDor.Http.UpdateController objRedirect = UpdateController.GET_Instance();
            StringTable obj = objRedirect.GetMetaInfo();
            string sCurrCCD = obj.Get("currentidnccd");
            // The installed timestamp is formatted the same way as the row timestamps so that the
            // two can be compared as strings.
            string sCurrTim = obj.Get("lastchange").Replace("T", " / ");

            for (int i = 0; i < m_objUpdateList.Count(); i++)
            {
                StringTable objList = (StringTable)m_objUpdateList.Get(i);

                // Rows alternate by index: index 0 gets tdinnereven, 1 gets tdoutereven, 2 gets
                // tdinnereven again.
                string classrow = "tdinnereven";
                string strTime = objList.Get("lastchange").Replace("T", " / ");
                string strDesc = objList.Get("desc_en");
                // The dictionary key, not a value inside the metadata, is the table name shown and
                // compared.
                string strFile = m_objUpdateList.GetKeyAsString(i);

                if (objList.Contains("desc_" + strLanguage))
                {
                    strDesc = objList.Get("desc_" + strLanguage);
                }

                if ((i % 2) > 0)         //allround/inner rows equals
                {
                    classrow = "tdoutereven";
                }

                bool bUpdRow = true;
                // A row is hidden only when both the name (ignoring case and surrounding spaces)
                // and the formatted timestamp match the installed table; the same name with a
                // different timestamp is still offered as an update.
                if (sCurrCCD.ToLower().Trim() == strFile.ToLower().Trim() &&
                    sCurrTim == strTime)
                {
                    bUpdRow = false;
                }


                if (bUpdRow)
                {
                    //set templates to template idnccdupdateinforow
                    rPartUpd.Append(strRowTemplate.Replace("<%tdouterclass%>", classrow).Replace("<%description%>", strDesc).
                        Replace("<%timestamp%>", strTime).Replace("<%idnccdname%>", strFile));
                }
            }

            string sTmp = rPartUpd.ToString();

            // When every row was hidden or the list was empty, the no-update template is shown
            // instead of rows.
            if (sTmp.Length == 0)
            {
                sTmp = this.RenderTemplate(m_strTemplNoUpdateInfo);
            }

            // Rows go into the body template's <%info_current_idnccd%> token.
            m_objUpdateInfo.Append(strBodyTemplate.Replace("<%info_current_idnccd%>", sTmp));
        }


    }
}
