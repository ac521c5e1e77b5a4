/*
 * Runs a console shell that controls an HTTP proxy service. Run sets Unix path globals and
 * registers this object as an update observer. It then finds the application base and config file,
 * either from the first argument or from the application key, and has a newly created
 * HttpProxyService load that config; only when loading succeeds does it call Start, which creates
 * the WorkerProcess tied to this instance. Open loops over start, stop and exit commands, waiting
 * up to timeoutMs for the proxy to report each change. Subscribe prints update-detection results,
 * and the lifecycle methods forward to the worker process that only Start creates.
 */
using System;
using System.Text;

using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Services;
using GarlaDor.Configuration;
using GarlaDor.Automation;

namespace GarlaDor.Gui
{
    /// <summary>
    /// One instance is both the lifecycle object handed to WorkerProcess in Start and the observer
    /// registered with AutomationController in Run, so the shell loop and the observer callback
    /// share its fields.
    /// </summary>
    public class IdnWebShieldConsole : ILifecycle, IUpdateObservable
    {
        /// <summary>
        /// Name under which the worker process is unregistered and queried; GetName also returns
        /// it.
        /// </summary>
        private string workflowName = "IBosLwWorkflow.IdnWebShieldPro";
        /// <summary>
        /// Null until Start runs. Shutdown, IsAttached, Detach and Attach dereference it unchecked,
        /// and Open does so through them, so these throw before Start; Stop, StopProcess and
        /// GetStateInfo check for null first.
        /// </summary>
        private IServiceRunner m_oCtrlProc = null;
        /// <summary>
        /// Keeps the Open command loop alive; the exit command and Shutdown clear it, and Open
        /// checks it again after each read.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// Assigned only in Run, and only when a config path was found; Open uses it for every
        /// start, stop and exit command.
        /// </summary>
        public HttpProxyService server = null;
        public static IdnWebShieldConsole m_oCurrentApp = null;
        //timeout in milliseconds e.g. 300 seconds or 5 minutes
        private int timeoutMs = 300000;
        /// <summary>
        /// Folder path ending in the separator, derived in Run and passed to LoadConfig together
        /// with the config file path.
        /// </summary>
        private string m_strApplicationBase = "";
        /// <summary>
        /// Key used to resolve the folder base, to build the default config file name, and in the
        /// usage hint.
        /// </summary>
        private string appKey = ConfigConstants.APP_KEY_MY;

        public IdnWebShieldConsole()
        {
        }

        public IdnWebShieldConsole(string[] args)
        {
        }

        /// <summary>
        /// Clears isRunning so the Open loop ends after its current pass, then resets the worker
        /// process if it reports healthy. Like one pass of the Open loop, it queries the worker
        /// before and after this work.
        /// </summary>
        public void Shutdown()
        {
            Detach();
            IsAttached();
            isRunning = false;
            if (m_oCtrlProc.IsHealthy())
            {
                m_oCtrlProc.Reset();
            }
            Attach();             
        }
        
        public void Open()
        {
            try
            {
                // Set before the banner so the loop runs even if Shutdown cleared the flag
                // earlier.
                isRunning = true;
                System.Console.WriteLine("/************************************************************************");
                System.Console.WriteLine("/* IdnWebShield your protection shield in the world wide web.");
                System.Console.WriteLine("/*");
                System.Console.WriteLine("/* all rights reserved Jane Doe [Example Software]");
                System.Console.WriteLine("/************************************************************************");
                while (isRunning)
                {
                    System.Console.WriteLine("/*");
                    System.Console.WriteLine("/* please enter one of the following commands and press enter:");
                    System.Console.WriteLine("/* start         will start IdnWebShield proxy server");
                    System.Console.WriteLine("/* stop          will stop IdnWebShield proxy server");
                    System.Console.WriteLine("/* exit          stops the server and exists the program");
                    System.Console.WriteLine("/*");
                    System.Console.WriteLine("/************************************************************************");
                    System.Console.WriteLine("/*");
                    System.Console.Write("/* command: ");
                    string strCommand = System.Console.ReadLine();
                    // Queries the worker process before each command; if Start has not created it,
                    // this throws and the outer catch ends the shell.
                    Detach();
                    IsAttached();
                    // Re-checked after the blocking read, so a command typed after Shutdown
                    // cleared the flag is dropped and the loop ends.
                    if (isRunning)
                    {
                        // ReadLine returns null once the input stream is closed; both null and an
                        // empty line count as no command.
                        if (strCommand == null || strCommand == "")
                        {
                            System.Console.WriteLine("/*");
                            System.Console.WriteLine("/* FAILURE: no command inserted!!");
                            System.Console.WriteLine("/*");
                        }
                        //command start
                        else if (strCommand == "start")
                        {
                            // Start is attempted only while the service reports it is not started;
                            // otherwise the shell just says it is running.
                            if(server.IsStarted() == false)
                            {
                                // Reset before the event is handed to StartServices, so the Wait
                                // below returns true only when the event is set again within
                                // timeoutMs.
                                ResettableEvent objNotifier = new ResettableEvent(true);
                                objNotifier.Reset();
                                System.Console.WriteLine("/*");
                                System.Console.WriteLine("/* starting the server ...");
                                server.StartServices(objNotifier);
                                //wait until server is started
                                bool blnsustained = objNotifier.Wait(timeoutMs);
                                if (blnsustained == true)
                                {
                                    System.Console.WriteLine("/* ... server has been started");
                                }
                                else
                                {
                                    // Marks the service as not started after a timeout, so a later
                                    // start command tries again instead of answering that the
                                    // server is already running.
                                    server.SetStarted(false);
                                    System.Console.WriteLine("/* FAILURE timeout occured on starting the server");
                                    System.Console.WriteLine("/* FAILURE the server could not be stopped");
                                }
                                System.Console.WriteLine("/*");
                            }
                            else
                            {
                                System.Console.WriteLine("/*");
                                System.Console.WriteLine("/* Server is already running!");
                                System.Console.WriteLine("/*");
                            }
                        }//end command start
                        //command stop
                        else if (strCommand == "stop")
                        {
                            server.GetServerStatus();
                            // Stop is attempted only while the service reports it is started;
                            // otherwise the shell says no server is running.
                            if (server.IsStarted() == true)
                            {
                                // Same handshake as for start: reset, pass the event to
                                // StopServices, then wait up to timeoutMs for it to be set.
                                ResettableEvent objNotifier = new ResettableEvent(true);
                                objNotifier.Reset();
                                System.Console.WriteLine("/*");
                                System.Console.WriteLine("/* stopping the server ...");
                                server.StopServices(objNotifier);
                                //wait until server is stopped
                                bool blnsustained = objNotifier.Wait(timeoutMs);
                                if (blnsustained == true)
                                {
                                    System.Console.WriteLine("/* ... server has been stopped");
                                }
                                else
                                {
                                    System.Console.WriteLine("/* FAILURE timeout occured on stopping the server");
                                    System.Console.WriteLine("/* FAILURE the server could not be stopped");
                                }
                                System.Console.WriteLine("/*");
                            }
                            else
                            {
                                System.Console.WriteLine("/*");
                                System.Console.WriteLine("/* There is no server currently running!");
                                System.Console.WriteLine("/*");
                            }
                        }//end command stop
                        //command exit
                        else if (strCommand == "exit")
                        {
                            //stop the server
                            server.GetServerStatus();
                            // Exit first stops a running server, using the same reset-and-wait
                            // handshake as the stop command.
                            if (server.IsStarted() == true)
                            {
                                ResettableEvent objNotifier = new ResettableEvent(true);
                                objNotifier.Reset();
                                System.Console.WriteLine("/*");
                                System.Console.WriteLine("/* stopping the server ...");
                                server.StopServices(objNotifier);
                                //wait until server is stopped
                                bool blnsustained = objNotifier.Wait(timeoutMs);
                                if (blnsustained == true)
                                {
                                    System.Console.WriteLine("/* ... server has been stopped");
                                }
                                else
                                {
                                    System.Console.WriteLine("/* FAILURE timeout occured on stopping the server");
                                    System.Console.WriteLine("/* FAILURE the server could not be stopped");
                                    System.Console.WriteLine("/* all dependent process threads will be termiated now");
                                    //kill the process and all the threads
                                    try
                                    {
                                        // On a stop timeout, the program does not leave stuck
                                        // threads behind: Kill ends the current process at once,
                                        // so the farewell text and Environment.Exit below are not
                                        // reached. If either call throws, the error is ignored and
                                        // the normal exit path continues.
                                        System.Diagnostics.Process.GetCurrentProcess().Close();
                                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                                    }
                                    catch (Exception)
                                    {
                                        //nothing to do here
                                    }
                                }
                            }
                            //stop the command shell
                            isRunning = false;
                            // The loop condition now fails, so the farewell is printed and the
                            // process exits.
                            System.Console.WriteLine("/*");
                        }//end command exit
                        //command not supported
                        else
                        {
                            System.Console.WriteLine("/*");
                            System.Console.WriteLine("/* FAILURE: inserted command is not supported!!");
                            System.Console.WriteLine("/*");
                        }
                    }
                    // Queries the worker process again after each command, including empty or
                    // unsupported ones.
                    Attach();
                }

                System.Console.WriteLine("/************************************************************************");
                System.Console.WriteLine("/*");
                System.Console.WriteLine("/* Thank you for using IdnWebShield your protection shield in the world wide web.");
                System.Console.WriteLine("/* The application has been finished.");
                System.Console.WriteLine("/*");
                System.Console.WriteLine("/* all rights reserved Jane Doe [Example Software]");
                System.Console.WriteLine("/************************************************************************");
                // the proxy's pools run in foreground threads: the program ends with its shell
                System.Environment.Exit(0);
            }
            catch (Exception e)
            {
                // Any exception from the loop, such as a null server or worker process, ends the
                // shell: the message is printed with a timestamp and Open returns without calling
                // Environment.Exit.
                this.WriteOutput(e.Message);
            }
        }

        /// <summary>
        /// Observer callback: it prints the result of a new-version check and ignores notifications
        /// carrying any other command. Any exception while reading or printing the values is
        /// swallowed.
        /// </summary>
        public void Subscribe(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback)
        {
            // Acts only when the notification contains the command key and that command is the
            // new-version detection value.
            if (objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey))
            {
                string strCommand = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);
                if (strCommand == AutomationConstants.AUT_OBSERVER_ValueKey_DetectNewVersion)
                {
                    try
                    {
                        string strStatus = "";
                        string strUpdateInfo = "";
                        string strUpdateFlag = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_FLAG);

                        //no new updates found
                        if (strUpdateFlag == AutomationConstants.AUT_OBSERVER_ValueKey_NOUPD_FOUND)
                        {
                            strStatus = "no new updates found";
                        }
                        else if (strUpdateFlag == AutomationConstants.AUT_OBSERVER_ValueKey_UPD_ERROR)
                        {
                            // On a detection error, the info text is printed along with the error
                            // status.
                            strStatus = "errors have occured on detecting new updates";
                            strUpdateInfo = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_INFOS);
                        }
                        else
                        {
                            // Any flag other than the no-update and error values counts as found
                            // updates; for example, a count of 3 prints "3 new updates have been
                            // found" followed by the info block.
                            strUpdateInfo = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_INFOS);
                            strStatus = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_COUNT) + " new updates have been found";
                        }

                        if (strStatus.Length > 0)
                        {
                            System.Console.WriteLine("/* " + strStatus);
                        }

                        // The info block stays empty in the no-update case, so only the status
                        // line is printed there.
                        if (strUpdateInfo.Length > 0)
                        {
                            System.Console.WriteLine("/* UPDATE INFO BEGIN\n\n" + strUpdateInfo);
                            System.Console.WriteLine("/* UPDATE INFO END");
                        }
                    }
                    catch (Exception)
                    {
                        //do not do anything here
                    }
                }
            }
      

            // Cleared on every notification, whatever command it carried and even if printing
            // failed.
            m_IsDetectingNewUpdate = false;
        }

        #region "ILifecycle implementation code"

        public string GetName()
        {
            return workflowName;
        }
        
        /// <summary>
        /// Creates the worker process around this instance and removes any registration under
        /// workflowName before starting it. Run calls this only after the config loaded
        /// successfully.
        /// </summary>
        public void Start()
        {
            
            m_oCtrlProc = new WorkerProcess(this);
            m_oCtrlProc.Unregister(this.workflowName);
            m_oCtrlProc.Start();

        }

        /// <summary>
        /// Forwards the stop only when a worker exists and does not report itself paused; otherwise
        /// it does nothing.
        /// </summary>
        public void Stop()
        {
            if (m_oCtrlProc != null)
            {
                if (m_oCtrlProc.IsPaused() == false)
                {
                    m_oCtrlProc.Stop();
                }
            }
        }

        /// <summary>
        /// Returns the worker process's name, or the fallback text when Start has not run.
        /// </summary>
        public string GetStateInfo()
        {
            string strInfo = "no state info available";
            if (m_oCtrlProc != null)
            {
                strInfo = m_oCtrlProc.GetName();
            }
            return strInfo;
        }

        /// <summary>
        /// Returns whether the worker process reports workflowName as registered; it throws if
        /// Start has not run.
        /// </summary>
        public bool IsAttached()
        {
            return m_oCtrlProc.IsRegistered(workflowName);
        }

        /// <summary>
        /// Performs the same health-checked reset as Shutdown, but tolerates a missing worker and
        /// leaves the command loop running.
        /// </summary>
        public void StopProcess()
        {
            if (m_oCtrlProc != null)
            {
                if (m_oCtrlProc.IsHealthy())
                {
                    m_oCtrlProc.Reset();
                }
            }
        }

        /// <summary>
        /// Returns the worker process's IsAllowed answer for workflowName.
        /// </summary>
        public bool Detach()
        {
            return this.m_oCtrlProc.IsAllowed(this.workflowName);
        }

        /// <summary>
        /// Returns the worker process's IsBlocked answer for workflowName.
        /// </summary>
        public bool Attach()
        {
            return this.m_oCtrlProc.IsBlocked(workflowName);
        }
        
        #endregion

        //DIALOG INSTANCES
        private AutomationController automationDialog = null;

        private bool m_IsDetectingNewUpdate = false;

        /// <summary>
        /// Setup entry point; any exception is swallowed without output, which can leave server or
        /// the worker process unset.
        /// </summary>
        public void Run(string[] args)
        {
            try
            {
                // Fixes the path separator used for splitting and building every path below.
                AppGlobals.OS = AppGlobals.CONST_OS_UNIX;
                AppGlobals.FOLDER_SEPARATOR = '/';
                // Registers this instance so Subscribe receives update-detection notifications.
                AutomationController.ADD_AutObserver(this);

                //process console parameter list
                // with config file path or only name etc.
                if (args.Length >= 1)
                {
                    string resultPath = args[0];
                    // The base drops the last two segments, the file and its folder. For example,
                    // "/opt/shield/config/app.xml" splits into 5 parts, the loop joins the first
                    // 3, and the base becomes "/opt/shield/". A path of fewer than 3 segments,
                    // such as "config/app.xml", gives an empty base.
                    string[] aPath = resultPath.Split(AppGlobals.FOLDER_SEPARATOR);
                    string strAppBase = "";
                    for (int i = 0; i < aPath.Length - 2; i++)
                    {
                        strAppBase = strAppBase + aPath[i] + AppGlobals.FOLDER_SEPARATOR;
                    }
                    this.m_strApplicationBase = strAppBase;
                    server = HttpProxyService.NEW_HTTP_PROXY();
                    this.WriteOutput("Application base: " + m_strApplicationBase);
                    // The argument path is passed unchanged as the config file, together with the
                    // derived base.
                    ResultBase objResult = server.LoadConfig(m_strApplicationBase, resultPath);
                    // On a load failure, only the formatted error is printed and Start is not
                    // called, so no worker process exists.
                    if (objResult.IsValid() == false)
                    {
                        this.WriteOutput(objResult.Error().FormatAll());
                    }
                    else
                    {
                        this.WriteOutput("Starting schell for live command processing.");
                        this.Start();
                    }
                }
                else
                {
                    // Without arguments, the folder base comes from the application key instead of
                    // the command line.
                    ResultBase objResult = AppGlobals.SET_FolderBase(appKey);
                    if (objResult.IsValid() == true)
                    {
                        this.m_strApplicationBase = AppGlobals.FOLDERBASE_APP;
                        // Adds a trailing slash so the config file name can be appended directly.
                        if (this.m_strApplicationBase.EndsWith("/") == false)
                        {
                            this.m_strApplicationBase += "/";
                        }
                        // Default config location: base, then the config subpath constant, then
                        // the key with an ".xml" extension.
                        string strConfigPath = m_strApplicationBase + ConfigConstants.CONFIG_BASE + appKey + ".xml";
                        // If the default file is missing, server stays null and a usage line
                        // naming the expected file is printed.
                        if (System.IO.File.Exists(strConfigPath))
                        {
                            server = HttpProxyService.NEW_HTTP_PROXY();
                            this.WriteOutput("Application base: " + m_strApplicationBase);
                            ResultBase objResult1 = server.LoadConfig(m_strApplicationBase, strConfigPath);
                            if (objResult1.IsValid() == false)
                            {
                                this.WriteOutput(objResult1.Error().FormatAll());
                            }
                            else
                            {
                                this.WriteOutput("Starting schell for live command processing.");
                                this.Start();
                            }
                        }
                        else
                        {
                            this.WriteOutput("Error could not detect application config base!");
                            this.WriteOutput("Please call: " + appKey + " <path to config file " + appKey + ".xml>");
                        }                        
                    }
                    else
                    {
                        this.WriteOutput("Error could not detect application config base!" + objResult.Error().FormatAll());
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Prefixes each message with a local timestamp; any console write error is ignored.
        /// </summary>
        public void WriteOutput(string message)
        {
            try
            {
                System.Console.WriteLine(
                    FormatTimestamp(System.DateTime.Now) +
                    ": " + message);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fields are not zero-padded. For example, day 5 and month 3 give "5.3." before the year,
        /// and hour 9, minute 7, second 3 and millisecond 45 give "9:7:3 45", so the string width
        /// varies.
        /// </summary>
        private string FormatTimestamp(DateTime dt_)
        {
            StringBuilder sb_ = new StringBuilder();
            sb_.Append(dt_.Day.ToString());
            sb_.Append(".");
            sb_.Append(dt_.Month.ToString());
            sb_.Append(".");
            sb_.Append(dt_.Year.ToString());
            sb_.Append(" ");
            sb_.Append(dt_.Hour.ToString());
            sb_.Append(":");
            sb_.Append(dt_.Minute.ToString());
            sb_.Append(":");
            sb_.Append(dt_.Second.ToString());
            sb_.Append(" ");
            sb_.Append(dt_.Millisecond.ToString());
            return sb_.ToString();
        }
    }
}
