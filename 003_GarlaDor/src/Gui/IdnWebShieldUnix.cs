/*
 * Runs the HTTP proxy as a Unix-style service. OnStart looks for the XML config file first under a
 * folder passed as the first start argument, and otherwise under an application folder resolved by
 * AppGlobals.SET_FolderBase; in either case it moves the log file into that folder. Once a config
 * file is found, OnStart creates the proxy, loads the config, hands this instance to the proxy as
 * its output and starts it. OnStop stops the proxy and schedules a process exit. All logging goes
 * through Trace, so lines written before the folder is resolved land in the relative default log
 * file.
 */
using System;
using System.Text;
using System.IO;
using GarlaDor.Common;
using GarlaDor.Http;
using System.ServiceProcess;
using System.Diagnostics;



namespace GarlaDor.Gui
{
    public class IdnWebShieldUnix : ServiceBase, IMessageWriter
    {
        // Required designer variable.
        System.ComponentModel.IContainer components;

        /// <summary>
        /// Created in OnStart only when a config file was found; stays null otherwise, which OnStop
        /// checks before stopping anything.
        /// </summary>
        HttpProxyService m_oHttp = null;

        /// <summary>
        /// Full path of the located config file, set only after File.Exists confirmed it.
        /// </summary>
        private String m_strApplicationBase = "";

        IdnWebShieldMMCPro m_objMMC = null;

        /// <summary>
        /// Starts as a bare relative name; OnStart prefixes it with the resolved folder, e.g.
        /// "/opt/shield/" + "IdnWebShieldPro.log".
        /// </summary>
        private String m_strLogFile = "IdnWebShieldPro.log";

        public IdnWebShieldUnix()
        {
            InitializeComponent();
        }
 
        private void InitializeComponent()
        {    
            // 
            // IdnWebShieldUnix
            // 
            this.ServiceName = "IdnWebShieldPro";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Set things in motion so your service can do its work.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // The application-folder lookup below runs only while this is still false.
            bool isFound = false;
            try
            {
                    // Written before any folder is resolved, so it goes to the default log name
                    // relative to the working directory.
                    Trace("Start Service", m_strLogFile);

                    // Sets the process-wide Unix conventions before any path below is built with
                    // FOLDER_SEPARATOR.
                    AppGlobals.OS = AppGlobals.CONST_OS_UNIX;
                    AppGlobals.FOLDER_SEPARATOR = '/';

                    if (args.Length > 0)
                    {
                        // Example: "/opt/shield" gains a trailing "/", the log becomes
                        // "/opt/shield/IdnWebShieldPro.log", and the config path is that folder
                        // plus CONFIG_BASE, APP_KEY_PRO and ".xml".
                        String path = args[0];
                        if (Directory.Exists(path))
                        {
                            if (!path.EndsWith(AppGlobals.FOLDER_SEPARATOR.ToString()))
                                path += AppGlobals.FOLDER_SEPARATOR.ToString();
                            // The log moves into this folder even when the config file there turns
                            // out to be missing.
                            m_strLogFile = path + m_strLogFile;
                            path += ConfigConstants.CONFIG_BASE;                            
                            path += ConfigConstants.APP_KEY_PRO + ".xml";
                            if (System.IO.File.Exists(path))
                            {
                                isFound = true;
                                m_strApplicationBase = path;
                            }
                        }
                    }


                    if (!isFound)
                    {
                        // Fallback lookup; when it fails, its error text is logged and isFound
                        // stays false.
                        ResultBase oResult = AppGlobals.SET_FolderBase(ConfigConstants.APP_KEY_PRO);

                        if (oResult.IsValid())
                        {
                            String path = AppGlobals.FOLDERBASE_APP;

                            if (!path.EndsWith(AppGlobals.FOLDER_SEPARATOR.ToString()))
                                path += AppGlobals.FOLDER_SEPARATOR.ToString();
                            // GetFileName strips any folder the argument branch already prepended,
                            // so the log name is rebased onto the application folder instead of
                            // being doubled.
                            m_strLogFile = path + Path.GetFileName(m_strLogFile);
                            path += ConfigConstants.CONFIG_BASE;
                            path += ConfigConstants.APP_KEY_PRO + ".xml";
                            Trace("Config Base " + path, m_strLogFile);
                            if (System.IO.File.Exists(path))
                            {
                                isFound = true;
                                m_strApplicationBase = path;
                            }
                        }
                        else
                        {
                            Trace(oResult.Error().FormatAll(), m_strLogFile);
                        }
                    }


                    if (isFound)
                    {
                        // Publishes the final log path through AppGlobals before the proxy is
                        // created.
                        AppGlobals.LOG_FILE = m_strLogFile;
                        String strApplicationBase = this.m_strApplicationBase;
                        Trace("Load Proxy Server", m_strLogFile);
                        m_oHttp = HttpProxyService.NEW_HTTP_PROXY();
                        ResultBase oResult = m_oHttp.LoadConfig(m_strApplicationBase, strApplicationBase);
                        // Passes this instance as the proxy's IMessageWriter, so text the proxy
                        // sends to write ends up in the same log file.
                        m_oHttp.SetOutput(this);
                        // On a failed load the services are not started, and the error, config
                        // path and time go to both the console and the log.
                        if (!oResult.IsValid())
                        {
                            Console.WriteLine(oResult.Error().FormatAll() + ";" + Context("Config File:--s1--,time:--s2--", 
                                               strApplicationBase, GetDateTime(System.DateTime.Now)));
                            Trace(oResult.Error().FormatAll() + ";" + Context("Config File:--s1--,time:--s2--", 
                                               strApplicationBase, GetDateTime(System.DateTime.Now)), m_strLogFile);
                        }
                        else
                        {
                            // Runs only after a valid config load; the string from GetServerStatus
                            // is appended to the success log line.
                            m_oHttp.StartServices();
                            string strOk = m_oHttp.GetServerStatus();
                            Trace("IdnWebShield started with success! " + strOk + ";" + Context("Config File:--s1--,time:--s2--", strApplicationBase,
                                                   GetDateTime(System.DateTime.Now)), m_strLogFile);

                        }
                    }
                    else
                    {
                        // Reached when neither the argument folder nor the application folder held
                        // the config file.
                        Console.WriteLine("IdnWebShield cannot start at least on parameter is missing!");
                    }

            }
            catch (Exception e)
            {
                // Any exception during startup is logged and swallowed, so OnStart still returns
                // normally.
                Console.WriteLine("IdnWebShield cannot start due to an exception! " + e.Message);
                Trace("IdnWebShield cannot start due to an exception! " + e.Message, m_strLogFile);
            }
        }

        protected override void OnStop()
        {
            // If OnStart never created the proxy, there is nothing to stop and no exit is
            // scheduled.
            if (m_oHttp != null)  
            {
                m_oHttp.StopServices();
                Trace("IdnHttpProxy has been stopped! " + GetDateTime(System.DateTime.Now), m_strLogFile);
                // The work item waits one second before Environment.Exit(0), so OnStop can return
                // first.
                try
                {
                    //stops the process
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate { System.Threading.Thread.Sleep(1000); Environment.Exit(0); });   // the proxy's pools run in foreground threads: ends the process once OnStop has returned and mono-service has removed its lock file
                }
                catch (Exception )
                {
                }
            }
        }

        #region Logging


        /// <summary>
        /// Values are not zero-padded, so minute 7 prints as "7" and millisecond 45 as "45"; the
        /// fields are separated by dots, a space, colons and another space.
        /// </summary>
        protected String GetDateTime(DateTime dt_)
        {
            StringBuilder strbError = new StringBuilder();
            strbError.Append(dt_.Day.ToString());
            strbError.Append(".");
            strbError.Append(dt_.Month.ToString());
            strbError.Append(".");
            strbError.Append(dt_.Year.ToString());
            strbError.Append(" ");
            strbError.Append(dt_.Hour.ToString());
            strbError.Append(":");
            strbError.Append(dt_.Minute.ToString());
            strbError.Append(":");
            strbError.Append(dt_.Second.ToString());
            strbError.Append(" ");
            strbError.Append(dt_.Millisecond.ToString());
            return strbError.ToString();
        }

        #region IMessageWriter Members

        /// <summary>
        /// Routes each message from the proxy to the current log file with a timestamp.
        /// </summary>
        public void write(string info_)
        {
            try
            {
                Trace(info_, m_strLogFile);

            }
            catch (Exception)
            {
            }
        }

        public void write_binary(byte[] info_, string fullPath)
        {
            
        }

        #endregion

        #region IMessageWriter Members


        public void write_binary(byte[] buf_)
        {
            
        }

        #endregion

        /// <summary>
        /// Replaces the "--s1--" and "--s2--" placeholders, adds the "CONTEXT: " prefix and a
        /// trailing space; e.g. "Config File:--s1--" with s1 "a.xml" gives "CONTEXT: Config
        /// File:a.xml ". If strOutput is null, the exception is swallowed and only the prefix and
        /// the space are returned.
        /// </summary>
        private String Context(String strOutput, String s1, String s2)
        {
            String strContext = "CONTEXT: ";
            try
            {
                strOutput = strOutput.Replace("--s1--", s1);
                strOutput = strOutput.Replace("--s2--", s2);
                strContext += strOutput;
            }
            catch (System.Exception)
            {
            }
            strContext += " ";
            return strContext;
        }

        /// <summary>
        /// Each call opens the file in Append mode, which creates it if absent, writes one
        /// "day-month-year hour:minute:second.millisecond&lt;TAB&gt;text" line and closes it; any
        /// I/O failure is swallowed, so logging never throws to the caller.
        /// </summary>
        private void Trace(String fileText, String logFile_)
        {
            try
            {

                using FileStream oOStreamLog = new FileStream(logFile_, FileMode.Append, FileAccess.Write);
                StreamWriter oStreamWriter = new StreamWriter(oOStreamLog);
                String date = "" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Year
                                    + " " + System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute + ":"
                                    + System.DateTime.Now.Second + "." + System.DateTime.Now.Millisecond;
                oStreamWriter.WriteLine(date + "\t" + fileText);
                // Closing the writer flushes the buffered line to the file stream before that
                // stream is closed.
                oStreamWriter.Close();
                oOStreamLog.Close();
            }
            catch (Exception)
            {
            }
        }


        #endregion
    }
}
