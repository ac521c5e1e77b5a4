/*
 * Drives a maintenance page that shows the installed version and searches an update server for
 * applicable updates. When an update offers automatic processing, it downloads a base64-encoded
 * installer and launches it. Init stores template paths and the update URL from configuration;
 * ProcessCommand reacts to a "searchupdates" or "processupdate" request parameter; Render merges
 * the results into the page built by the base class. A search must run before processing, because
 * DisplayPageIdnWebShield is what sets the download link and the installer file name that
 * LoadInstaller and InvokeInstaller use.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Diagnostics;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Pages
{
    /// <summary>
    /// Klasse CMtUpdateIdnWebShield
    /// </summary>
    public class CMtUpdateIdnWebShield : PageBase
   {
       /// <summary>
       /// Prefix of the generated installer file name; DisplayPageIdnWebShield appends the from and
       /// to versions and ".exe".
       /// </summary>
       private const string INSTALLER_BASENAME = "InstallerIdnWebShield";

       /// <summary>
       /// Template paths, filled by Init from configuration and passed to RenderTemplate later; an
       /// empty path means the key was missing or empty.
       /// </summary>
       private string m_strPathIdnWebShieldInfo = "";
       private string m_strPathIdnWebShieldUpdateInfo = "";
       private string m_strPathIdnWebShieldNoUpdateInfo = "";
       private string m_strPathIdnWebShieldUpdateInfoRow = "";
       private string m_strPathIdnWebShieldUpdateForm = "";
       private string m_strPathIdnWebShieldUpdateError = "";
       /// <summary>
       /// Rendered update list, replaced on each successful search and inserted by Render when no
       /// error text is present.
       /// </summary>
       private StringBuilder m_objIdnWebShieldUpdateInfo = null;  
       /// <summary>
       /// Error markup for the current request; ProcessCommand starts it empty on every call, and
       /// any content makes Render show it instead of the update list.
       /// </summary>
       private StringBuilder m_objIdnWebShieldUpdateError = null; 
       /// <summary>
       /// Automatic-update form markup; it gets one copy of the form template per applicable item
       /// that offers automatic processing.
       /// </summary>
       private StringBuilder m_objIdnWebShieldUpdateForm = null; 
       
       /// <summary>
       /// Download link for the installer, set only by DisplayPageIdnWebShield; while empty,
       /// "processupdate" does nothing.
       /// </summary>
       private string m_strAutomaticUpdateLink = "";
       private string m_strUpdateUrl = "";
       /// <summary>
       /// Full path of the installer to write and start; until a search finds an automatic update
       /// it holds only the bare base name, with no folder and no extension.
       /// </summary>
       private string m_strInstallerName = "InstallerIdnWebShield";
       /// <summary>
       /// Localized update description of the automatic update, copied to the display field only
       /// after the installer was started without error.
       /// </summary>
       private string m_strInstallerStartInfo = "";
       private string m_strInstallerStartInfo2Display = "";
       
       #region private construktors
       /// <summary>
       /// Private, so instances come only through the public constructor that wires the base page.
       /// </summary>
       private CMtUpdateIdnWebShield(){}
      #endregion

      #region public
      ///<summary>
      ///<para>Actkind/Name/Label:   constructor</para>
      ///<para>Description:</para>
      ///<para>Duration:</para>
      ///<para>Result:</para>
      ///<param name="strPageName">pagename</param>
      ///<param name="objPageConfig">global config parameters</param>
      ///<param name="objPageCtrl">objPage Controller</param>
      ///</summary>
      public CMtUpdateIdnWebShield(string strPageName, StringTable objPageConfig, PageController objPageCtrl)
           :base(strPageName, objPageConfig, objPageCtrl)
      {
          // The builders start empty so Render can call ToString on them before any command has
          // run.
          m_objIdnWebShieldUpdateInfo = new StringBuilder();
          m_objIdnWebShieldUpdateError = new StringBuilder();
          m_objIdnWebShieldUpdateForm = new StringBuilder();
      }//constructor

      ///<summary>
      ///<para>Actkind/Name/Label:   Init</para>
      ///<para>Description: reads the page templates</para>
      ///<para>Duration:</para>
      ///<para>Result:</para>
      ///</summary>
       public override ResultBase Init()
       {
           // Starts as success and is replaced by an ErrorList only if at least one error was
           // collected; the reads below keep running after a failure.
           ResultBase objResult = new SuccessResult();
           ErrorList objErrorColl = new ErrorList();
           StringBuilder objTemp = new StringBuilder();
       
           try
           {
               // A failing base initialization is recorded but does not stop the template setup.
               ResultBase objInitError = base.Init(); 
               if (!objInitError.IsValid())
               {
                   objErrorColl.Add(objInitError.Error());
               }//if
               
               string strPathTmp = Config.Get("templ_idnwebshieldinfo");
               // Each template key is handled the same way: a missing or empty value leaves the
               // stored path empty, and a failed read is added to the error list while the path
               // stays set.
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strPathIdnWebShieldInfo = strPathTmp;

                   FileAccess objFs = new FileAccess();

                   // The read targets objTemp; only the path, not the text read here, is kept in a
                   // field for later rendering.
                   objInitError = objFs.ReadTextFile(strPathTmp, objTemp, AppConstants.CP_MAINTAINACNE);
                   if (!objInitError.IsValid())
                   {
                       objErrorColl.Add(objInitError.Error());
                   }//if
               }//if

               strPathTmp = Config.Get("templ_idnwebshieldupdateform");
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strPathIdnWebShieldUpdateForm = strPathTmp;

                   FileAccess objFs = new FileAccess();

                   objInitError = objFs.ReadTextFile(strPathTmp, objTemp, AppConstants.CP_MAINTAINACNE);
                   if (!objInitError.IsValid())
                   {
                       objErrorColl.Add(objInitError.Error());
                   }//if
               }//if
               
               // A fresh buffer is created before each later read, so each of these reads starts
               // from an empty StringBuilder.
               objTemp = new StringBuilder();
               strPathTmp = Config.Get("templ_idnwebshieldupdateinfo");
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strPathIdnWebShieldUpdateInfo = strPathTmp;

                   FileAccess objFs = new FileAccess();

                   objInitError = objFs.ReadTextFile(strPathTmp, objTemp, AppConstants.CP_MAINTAINACNE);
                   if (!objInitError.IsValid())
                   {
                       objErrorColl.Add(objInitError.Error());
                   }//if
               }//if

               // The update URL is stored without a file read; an empty value later makes
               // "searchupdates" do nothing.
               strPathTmp = Config.Get("updateurl");
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strUpdateUrl = strPathTmp;
               }//if

               objTemp = new StringBuilder();
               strPathTmp = Config.Get("templ_idnwebshieldupdateinforow");
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strPathIdnWebShieldUpdateInfoRow = strPathTmp;

                   FileAccess objFs = new FileAccess();

                   objInitError = objFs.ReadTextFile(strPathTmp, objTemp, AppConstants.CP_MAINTAINACNE);
                   if (!objInitError.IsValid())
                   {
                       objErrorColl.Add(objInitError.Error());
                   }//if
               }//if

               objTemp = new StringBuilder();
               strPathTmp = Config.Get("templ_idnwebshieldnoupdateinfo");
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strPathIdnWebShieldNoUpdateInfo = strPathTmp;

                   FileAccess objFs = new FileAccess();

                   objInitError = objFs.ReadTextFile(strPathTmp, objTemp, AppConstants.CP_MAINTAINACNE);
                   if (!objInitError.IsValid())
                   {
                       objErrorColl.Add(objInitError.Error());
                   }//if
               }//if

               objTemp = new StringBuilder();
               strPathTmp = Config.Get("templ_idnwebshieldupdateerror");
               if (strPathTmp != null && strPathTmp != "")
               {
                   m_strPathIdnWebShieldUpdateError = strPathTmp;

                   FileAccess objFs = new FileAccess();

                   objInitError = objFs.ReadTextFile(strPathTmp, objTemp, AppConstants.CP_MAINTAINACNE);
                   if (!objInitError.IsValid())
                   {
                       objErrorColl.Add(objInitError.Error());
                   }//if
               }//if
           }//try
           catch (System.Exception ex)
           {
               // Any exception ends the remaining reads; the message is combined with the page
               // name so the error identifies this page.
               objErrorColl.Add(ErrorCatalog.GetError("CMtUpdateIdnWebShield.Init", ex.Message + ";" + 
                                                                     FormatContext("Pagename:--s1--", PageName, "")));
           }//catch

           if (objErrorColl.Count() > 0)
           {
               objResult = new ErrorList(objErrorColl);
           }//if
           return objResult;
       }//method Init
      
       ///<summary>
       ///<para>Actkind/Name/Label:   ProcessCommand</para>
       ///<para>Description: searches for updates or processes the automatic update</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public override void ProcessCommand(StringTable objRequParam)
       {
           // Resetting here means an error from an earlier request is not shown again after a
           // later command.
           m_objIdnWebShieldUpdateError = new StringBuilder();
           UpdateList objUpdateList = new UpdateList();    
           
           // "searchupdates" is checked first, so a request carrying both parameters only
           // searches.
           if (objRequParam.Contains("searchupdates"))
           {
                if ( m_strUpdateUrl.Length>0)
                {
                   // Fetches the update metadata from the configured URL; the resulting item list
                   // is what DisplayPageIdnWebShield walks.
                   ResultBase objErrorLink = objUpdateList.LoadMetaInfo(m_strUpdateUrl);

                   if (!objErrorLink.IsValid())
                   {
                       string strMessage = objErrorLink.Error().FormatAll();
                       // Line breaks in the formatted error text become HTML breaks so a
                       // multi-line message keeps its layout inside the error template.
                       strMessage = strMessage.Replace("\n", "<br>");
                       string strTempTemplate2 = RenderTemplate(m_strPathIdnWebShieldUpdateError);
                       m_objIdnWebShieldUpdateError.Append(strTempTemplate2.Replace("<%errormessages%>", strMessage));
                       // Leaves the previous update list and form untouched; Render still ignores
                       // them because the error builder is now non-empty.
                       return;
                   }//if
                   else
                   {
                       string strPageTemp = RenderTemplate(m_strPathIdnWebShieldUpdateInfo);
                       // The language comes from the page registered as "mainpage" and picks the
                       // localized description keys, for example "desc_de" when it returns "de".
                       TemplatePage objPage2 = (TemplatePage)Controller.GetPage("mainpage");
                       string strlang = objPage2.GetLanguage();

                       string strPageTemp2 = RenderTemplate(m_strPathIdnWebShieldUpdateInfoRow);
                       DisplayPageIdnWebShield(objUpdateList.GetItems(), strPageTemp, strPageTemp2, strlang);
                   }//else
               }
           }
           else if(objRequParam.Contains("processupdate"))
           {
               // The link is filled only by a previous search that found an applicable item with a
               // non-empty "automaticupdateprocessing" entry.
               if (m_strAutomaticUpdateLink != null && m_strAutomaticUpdateLink != "")
               {
                   ResultBase objLoaderError = LoadInstaller(m_strAutomaticUpdateLink);
                   if (objLoaderError.IsValid())
                   {
                       // The installer is started only after the download was written without
                       // error; both steps report through the same result variable.
                       objLoaderError = InvokeInstaller(m_strInstallerName);
                       if (objLoaderError.IsValid())
                       {
                           // Shows the update description only once the start succeeded; on
                           // failure the displayed text keeps its earlier value.
                           m_strInstallerStartInfo2Display = m_strInstallerStartInfo;

                       }//if
                   }//if

                   // Covers a failure in either the download or the start, since the start result
                   // overwrote the download result only when the download succeeded.
                   if (!objLoaderError.IsValid())
                   {
                       string strMessage = objLoaderError.Error().FormatAll();
                       strMessage = strMessage.Replace("\n", "<br>");
                       string strTempTemplate2 = RenderTemplate(m_strPathIdnWebShieldUpdateError);
                       m_objIdnWebShieldUpdateError.Append(strTempTemplate2.Replace("<%errormessages%>", strMessage));
                   }//if

               }//if
           }//processupdate
       }//method ProcessCommand

       ///<summary>
       ///<para>Actkind/Name/Label:   Render</para>
       ///<para>Description: gets the content of the webpage</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public override string Render()
       {
           // The base class renders the page frame, whose placeholders are filled below.
           string strResult = base.Render();

           string strPageTemp = RenderTemplate(m_strPathIdnWebShieldInfo);
           TemplatePage objPage2 = (TemplatePage)Controller.GetPage("mainpage");
           UpdateConfig objAppInfo1 = UpdateConfig.GET_Instance();  
           string strlang = objPage2.GetLanguage();
           string strVersion = objAppInfo1.GetVersion();
           string strOs = objAppInfo1.GetOs();
           string strApptype = objAppInfo1.GetAppType();

           // The current version, OS, application type and language are inserted into the info
           // template before it replaces its placeholder in the page.
           strPageTemp = strPageTemp.Replace("<%version%>", strVersion).Replace("<%os%>", strOs).Replace("<%type%>", strApptype).Replace("<%lang%>", strlang);
           strResult = strResult.Replace("<%info_current_idnwebshield%>", strPageTemp);
           
           // Error text takes precedence over the update list, so a failed command hides any list
           // from an earlier search.
           if (m_objIdnWebShieldUpdateError.ToString().Length>0)
           {
               strResult = strResult.Replace("<%info_update_idnwebshield%>", m_objIdnWebShieldUpdateError.ToString());
           }//if
           else
           {
               strResult = strResult.Replace("<%info_update_idnwebshield%>", m_objIdnWebShieldUpdateInfo.ToString());
           }//else
           strResult = strResult.Replace("<%automaticupdateprocessing%>", m_objIdnWebShieldUpdateForm.ToString());           
           // Empty until an installer start succeeds, so the placeholder then renders as nothing.
           strResult = strResult.Replace("<%automaticupdateinfo%>", m_strInstallerStartInfo2Display);
           return strResult;
       }//method Render
      #endregion 
      #region private
       private void DisplayPageIdnWebShield(ObjectDictionary objUpdateColl,
                                            string strTempTemplate,
                                            string strTempTemplateRow,
                                            string strlang)
       {
           StringBuilder objTempParams1 = new StringBuilder();
           // Both builders are recreated so a new search replaces, rather than extends, the
           // previous list and form.
           m_objIdnWebShieldUpdateInfo = new StringBuilder();
           m_objIdnWebShieldUpdateForm = new StringBuilder();

           // The loop index counts all items, including skipped ones, so row shading alternates by
           // position in the full list, not among shown rows.
           for (int i = 0; i < objUpdateColl.Count(); i++)
           {
               UpdateItem objUpdate = (UpdateItem)objUpdateColl.Get(i);
               // Items that are not applicable produce no row and cannot set up an automatic
               // update.
               if (objUpdate.IsApplicable())
               {
                   StringTable objTemp = objUpdate.GetStringCollection();
                   string strColorClass = "tdinnereven";
                   // Turns an ISO-style timestamp's "T" separator into " / " for display, so
                   // "dateTtime" becomes "date / time".
                   string strActTime = objTemp.Get("lastchange").Replace("T", " / ");
                   string strActDesc = objTemp.Get("desc_en");
                   string strActUpDesc = objTemp.Get("updateinfo_en");
                   string strActVersion = objTemp.Get("version");
                   string strActType = objTemp.Get("apptype");
                   string strActLink = objTemp.Get("link");
                   string strActOs = objTemp.Get("os");
                   // English texts are the default; the localized pair is used only when the
                   // description key for the current language exists, and the update info is then
                   // read with the same suffix.
                   if (objTemp.Contains("desc_" + strlang))
                   {
                       strActDesc = objTemp.Get("desc_" + strlang);
                       strActUpDesc = objTemp.Get("updateinfo_" + strlang);
                   }//if

                   string strAutomaticUpdateProcessing = objTemp.Get("automaticupdateprocessing");
                   
                   // If several items offer automatic processing, the last one sets the link and
                   // installer name, while the form template is appended once for each.
                   if (strAutomaticUpdateProcessing != null && strAutomaticUpdateProcessing != "")
                   {
                       m_strInstallerStartInfo = strActUpDesc;
                       m_strAutomaticUpdateLink = strAutomaticUpdateProcessing;

                       // Dots are removed from both versions; with AppConstants.VERSION "1.2.3"
                       // and an item version "1.3.0" the file name becomes
                       // "InstallerIdnWebShieldFromV123ToV130.exe", prefixed by the installer
                       // folder.
                       string strVersion1 = AppConstants.VERSION.Replace(".", "");
                       string strVersion2 = strActVersion.Replace(".", "");

                       m_strInstallerName = INSTALLER_BASENAME + "FromV" + strVersion1 + "ToV" + strVersion2 + ".exe";

                       string strPath = GetInstallerPath();

                       m_strInstallerName = strPath + m_strInstallerName;

                       string strTempTemplate2 = RenderTemplate(m_strPathIdnWebShieldUpdateForm);
                       m_objIdnWebShieldUpdateForm.Append(strTempTemplate2);
                   }//if

                   string strName = objUpdate.GetUpdateName();
                   string strFullVersion = strActVersion + " " + strActOs + " " + strActType;
                   string strType = objTemp.Get("type");

                   // Odd indices get "tdoutereven" and even ones keep "tdinnereven"; for example
                   // items 0, 1, 2 shade inner, outer, inner.
                   if ((i % 2) > 0)
                   {
                       strColorClass = "tdoutereven";
                   }//if

                   objTempParams1.Append(strTempTemplateRow.Replace("<%tdouterclass%>", strColorClass)
                                                  .Replace("<%type%>", strType)
                                                  .Replace("<%name%>", strName)
                                                  .Replace("<%desc%>", strActDesc)
                                                  .Replace("<%timestamp%>", strActTime)
                                                  .Replace("<%version%>", strFullVersion)
                                                  .Replace("<%link%>", strActLink)
                                     );
               }//if
           }//for

           string strKnoppixLiveUpdateInfo = objTempParams1.ToString();

           // With no applicable item, the no-update template is shown in place of the rows.
           if (strKnoppixLiveUpdateInfo.Length == 0)
           {
               strKnoppixLiveUpdateInfo = RenderTemplate(m_strPathIdnWebShieldNoUpdateInfo);
           }//if
           // The rows, or the no-update text, are placed into the info template that Render later
           // inserts into the page.
           m_objIdnWebShieldUpdateInfo.Append(strTempTemplate.Replace("<%info_current_idnwebshield%>", strKnoppixLiveUpdateInfo));
       }//method DisplayPageIdnWebShield
       
       /// <summary>
       /// folder in which the downloaded installer is stored
       /// </summary>
       /// <returns>installer folder ending with a separator</returns>
       public String GetInstallerPath()
       {
           // Example: a base folder "app" with separator '\' gives "app\Installer\"; the separator
           // is added only if the base lacks a trailing one.
           string strPath = AppGlobals.FOLDERBASE_APP;
           if (strPath.EndsWith(AppGlobals.FOLDER_SEPARATOR.ToString()) == false)
           {
               strPath = strPath + AppGlobals.FOLDER_SEPARATOR;
           }//if
           strPath = strPath + "Installer" + AppGlobals.FOLDER_SEPARATOR;
           return strPath;
       }//method GetInstallerPath

       /// <summary>
       /// starts the installer
       /// </summary>
       /// <returns>result of the start</returns>
       public ResultBase InvokeInstaller(string strFileName)
       {
           ResultBase objResult = new SuccessResult();
           try
           {
               // With shell execution the operating system opens the file by its association; the
               // call returns after starting and does not wait for the installer to finish.
               ProcessStartInfo p = new ProcessStartInfo(strFileName);
               p.UseShellExecute = true;
               p.CreateNoWindow = false;
               Process.Start(p);
           }//try
           catch (System.Exception e)
           {
               // Any start failure, such as a missing file, is returned as an error instead of
               // being thrown to ProcessCommand.
               objResult = ErrorCatalog.GetError("CMtUpdateIdnWebShield.InvokeInstaller", e.Message);
           }//catch
           return objResult;
       }//method InvokeInstaller

       ///<summary>
       ///<para>Actkind/Name/Label:  LoadInstaller</para>
       ///<para>Description: downloads the installer and stores it</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public ResultBase LoadInstaller(string strLink)
       {
           ResultBase objResult = new SuccessResult();
           ErrorList objErrorColl = new ErrorList();
           try
           {
               UpdateConfig objAppInfo = UpdateConfig.GET_Instance();
               
               // The server address and port from UpdateConfig are passed to the HTTP client
               // together with the link for the request.
               int intServerPort = objAppInfo.GetServerPort();
               string strServerIp = objAppInfo.GetServerIp();

               HttpProxyClient objWebSpinner = new HttpProxyClient();
               // Datei wird herunter geladen und entsprechend im Filesystem gespeichert
               
               objWebSpinner.SendGet(strLink, strServerIp, intServerPort);
               HttpProxyClientState objResult2 = objWebSpinner.GetState();
               // Only a received response without a client error is decoded; otherwise the
               // client's error text becomes the result.
               if (objResult2.IsResponseReceived == true && objResult2.HasError == false)
               {
                   string strContent = objResult2.ContentBuilder.ToString();
                   string strTemp = "</installer>";
                   // The body must begin directly with the base64 text and contain "</installer>";
                   // without that tag IndexOf gives -1, Substring throws, and the catch below
                   // reports it.
                   strContent = strContent.Substring(0, strContent.IndexOf(strTemp));

                   // Text that is not valid base64 throws here and is likewise turned into an
                   // error by the catch.
                   byte[] byteTemp = Convert.FromBase64String(strContent);

                   FileAccess objFs = new FileAccess();
                   // The old file is deleted first, and the new bytes are written only if that
                   // deletion reports success, so a failed delete means nothing is written.
                   ResultBase objError2 = objFs.DeleteFile(m_strInstallerName);
                   if (objError2.IsValid())
                   {
                       objError2 = objFs.WriteBytes(m_strInstallerName, byteTemp);
                   }//if
                   if (!objError2.IsValid())
                   {
                       objErrorColl.Add(objError2.Error());
                   }//if
               }//
               else
               {
                   objErrorColl.Add(ErrorCatalog.GetError("CMtUpdateIdnWebShield.LoadInstaller", objResult2.ErrorBuilder.ToString()));
               }//else
           }//try
           catch (System.Exception e)
           {
               objErrorColl.Add(ErrorCatalog.GetError("CMtUpdateIdnWebShield.LoadInstaller", e.Message));
           }//catch
           // A single collected error still makes the result an ErrorList, which ProcessCommand
           // formats for the error template.
           if (objErrorColl.Count() > 0)
           {
               objResult = new ErrorList(objErrorColl);
           }//if
           return objResult;
       }//method LoadInstaller
       #endregion
   }//class CMtUpdateIdnWebShield
}//Namespace GarlaDor.Pages
