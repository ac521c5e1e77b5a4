using System;
using System.Text;
using System.Net.Sockets;

using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Http;
using GarlaDor.Services;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;


namespace GarlaDor
{
    namespace Http
    {


        /// <summary>
        ///  Procedure for Http Proxy.
        /// </summary>
        public class HttpProxyWorkflow : ILifecycle, INetServerPool
        {

            public static HttpProxyWorkflow HTTP_PROXY_WFL = null;
            IServiceRunner m_oCtrlProc = null;
            bool m_running = false;
            private ErrorList m_errors = null;
            private int m_maxServers = 0;
            protected int m_pendingCount = 0;
            private int m_startedCount = 0;

            private System.Random m_objRandom = null;

            private string m_name = "IBosLwWorkflow.CWflHttpProxy";

            private INetServer m_objServerPrototype = null;


            protected ReceivedMessageQueue m_messageQueue = null;
            private SocketQueue m_socketQueue = null;
            private PortPool m_ports = null;
            private ServerCollection m_servers = null;


            private int m_traceLevel = 0;

            public HttpProxyWorkflow()
            {
                m_messageQueue = new ReceivedMessageQueue();
                m_socketQueue = new SocketQueue();
            }

            public static HttpProxyWorkflow NEW_HTTPPROXY_WFL()
            {
                HTTP_PROXY_WFL = new HttpProxyWorkflow();
                return HTTP_PROXY_WFL;

            }


            public static void SYNC_INTERRUPT_WFL()
            {
                if (HTTP_PROXY_WFL != null)
                {
                    lock (HTTP_PROXY_WFL)
                    {
                        HTTP_PROXY_WFL.StopControlProcess();

                    }

                }
            }

            public static void SYNC_START()
            {
                if (HTTP_PROXY_WFL != null)
                {
                    lock (HTTP_PROXY_WFL)
                    {
                        HTTP_PROXY_WFL.Start();

                    }

                }
            }

            public static void SYNC_STOP()
            {
                if (HTTP_PROXY_WFL != null)
                {
                    lock (HTTP_PROXY_WFL)
                    {
                        HTTP_PROXY_WFL.Stop();

                    }

                }
            }



            public ErrorList Error
            {
                get { return m_errors; }
            }


            public string GetStatus()
            {
                string result = "";
                if (m_oCtrlProc != null)
                {
                    result = m_name + ": " + m_oCtrlProc.GetName();
                }

                return result;
            }


            public bool HasErrors
            {
                get
                {
                    bool bRegErrors = false;
                    if (m_errors != null)
                    {
                        if (m_errors.Count() > 0)
                        {
                            bRegErrors = true;
                        }

                    }

                    return bRegErrors;
                }
            }


            public INetServerPool GetClone()
            {
                return new HttpProxyWorkflow();
            }


            public int GetNextPort()
            {
                int result = 0;
                if (m_ports != null)
                {
                    lock (m_ports)
                    {
                        result = m_ports.NextPort();

                    }
                }
                else
                {
                    result = GetGlobalPort();

                }
                return result;
            }

            int GetGlobalPort()
            {
                return PortPool.GET_GlobalPort();
            }


            public ushort GetRandomId()
            {
                ushort result = 1000;
                try
                {
                    if (m_objRandom != null)
                    {
                        result = (ushort)m_objRandom.Next(65536);

                    }
                }
                catch (Exception)
                {
                }

                return result;
            }



            /// <summary>
            /// Assign port range to WFL.
            /// </summary>
            public void AddServer(int index, INetServer objServerPrototype)
            {

                try
                {
                    m_objServerPrototype = objServerPrototype;

                    string wxTracing_Flag = m_objServerPrototype.GetProperty(AppConstants.TraceKey_TRACEING_Flag);
                    if (wxTracing_Flag != null)
                    {
                        if (wxTracing_Flag != "")
                        {
                            m_traceLevel = Int32.Parse(wxTracing_Flag);

                        }
                    }

                    if (m_ports == null)
                    {
                        int port = Int32.Parse(m_objServerPrototype.GetProperty("port"));
                        int portSpan = Int32.Parse(m_objServerPrototype.GetProperty("portspan"));

                        m_ports = new PortPool(port + (portSpan * index), portSpan);

                    }
                }
                catch (Exception)
                {
                }

            }


            public void AddServerAt(int index, INetServer objServerPrototype, int maxServers)
            {
                if (objServerPrototype != null)
                {
                    m_maxServers = maxServers;

                    m_objServerPrototype = objServerPrototype;

                    // WFL ID
                    m_name = index.ToString() + "_" + m_name;


                    m_servers = new ServerCollection(m_name);


                    string wxTracing_Flag = m_objServerPrototype.GetProperty(AppConstants.TraceKey_TRACEING_Flag);
                    if (wxTracing_Flag != null)
                    {
                        if (wxTracing_Flag != "")
                        {
                            m_traceLevel = Int32.Parse(wxTracing_Flag);

                        }
                    }

                    if (m_ports == null)
                    {
                        int port = Int32.Parse(m_objServerPrototype.GetProperty("port"));

                        m_objRandom = new System.Random(port);

                        int portSpan = Int32.Parse(m_objServerPrototype.GetProperty("portspan"));

                        int firstPort = port + (portSpan * index);
                        int portCount = portSpan;
                        if (portSpan > 20)
                        {
                            portCount = portSpan - 20;
                        }
                        m_ports = new PortPool(firstPort, portCount);
                        PortPool.UPDATE_GlobalPorts(firstPort + portCount, 20);

                    }

                }

            }

            public void SetPortRange(int firstPort, int portCount)
            {
                m_ports = new PortPool(firstPort, portCount);

                PortPool.UPDATE_GlobalPorts(firstPort + portCount, 20);
            }


            public void BindSocket(ConnectedSocket objSocket)
            {
                if (objSocket != null)
                {
                    if (m_socketQueue != null)
                    {
                        lock (m_socketQueue)
                        {
                            m_socketQueue.Enqueue(objSocket);
                            m_pendingCount++;

                        }

                    }

                }
            }

            public ConnectedSocket GetSocket()
            {
                ConnectedSocket result = null;
                if (m_socketQueue != null)
                {
                    lock (m_socketQueue)
                    {
                        if (m_socketQueue.Length() > 0)
                        {
                            result = m_socketQueue.Dequeue();

                        }

                    }
                }

                return result;
            }


            public int Count()
            {
                int result = 0;
                if (m_socketQueue != null)
                {
                    lock (m_socketQueue)
                    {
                        if (m_socketQueue.Length() > 0)
                        {
                            result = m_socketQueue.Length();

                        }

                    }
                }

                return result;
            }

            public ProxyMessage ReceiveMessage()
            {
                return null;
            }

            public void SendMessage(ProxyMessage objMsg)
            {
            }


            public void Shutdown()
            {
                EnterControl();
                IsProcessActive();
                m_running = false;
                if (m_oCtrlProc.IsHealthy() == true)
                {
                    m_oCtrlProc.Reset();

                }
                ExitControl();

                if (m_servers != null)
                {
                    for (int i = 0; i < m_servers.Count(); i++)
                    {
                        INetServer objServer = m_servers.GetServer(i);

                        if (objServer != null)
                        {
                            objServer.Stop();
                        }
                    }
                }
            }
            public INetProtocol GetCurrentNetProtocol()
            {
                return m_objServerPrototype.GetNetProtocolClone();
            }
            public INetServer GetCurrentNetServer()
            {
                return m_objServerPrototype.GetClone();
            }

            public void Open()
            {

                try
                {
                    m_running = true;
                    
                    int maxThreadSleepTime = Int32.MaxValue;

                    while (m_running == true)
                    {
                        EnterControl();

                        if (m_pendingCount == 0)
                        {
                            m_oCtrlProc.Sleep(maxThreadSleepTime);
                        }

                        IsProcessActive();
                        if (m_running == true)
                        {
                            Trace(m_name,
                                " HTTP WORKFLOW START INIT SERVER MESSAGE COUNTER ",
                                m_pendingCount,
                                " THREADLIST: ",
                                m_servers.Count(),
                                AppConstants.TraceFileKey_WFL);

                            StartServer();

                        }

                        ExitControl();

                        

                    }
                }
                catch (Exception e)
                {
                    TraceError("ERROR zx995.zx28 ",
                        m_name,
                        e.Message,
                        AppConstants.TraceFileKey_GLOB_Lookup_Error,
                        AppConstants.TraceLevelKey_GLOB_Lookup_Error,
                        1);

                }
            }



            void StartServer()
            {

                StartNextServer();


            }

            public void StartNextServer()
            {

                if (m_objServerPrototype != null)
                {
                    INetServer wxInstance = m_objServerPrototype.GetClone();

                    wxInstance.SetServerPool(this);

                    string wxKey = m_servers.CreateUniqueKey(m_name);
                    wxInstance.SetName(wxKey);
                    

                    wxInstance.Start();

                    if (m_maxServers > 0)
                    {
                        m_servers.Add(wxKey, wxInstance);
                    }
                    m_startedCount++;
                    m_pendingCount--;


                }

            }


            public void SetLabel(string label)
            {


            }

            public string GetName()
            {
                return m_name;
            }


            /// <summary>
            /// Threadable Start method
            /// </summary>
            public void Start()
            {
                m_oCtrlProc = new WorkerProcess(this);
                m_oCtrlProc.Unregister(m_name);
                m_oCtrlProc.Start();
            }

            public void Stop()
            {
                if (m_oCtrlProc != null)
                {
                    if (m_oCtrlProc.IsPaused() == false)
                    {
                        m_oCtrlProc.Stop();
                        
                        Trace(
                            "----------------END HTTP WORKFLOW-----------" ,
                            m_name,
                            FormatTimestamp(DateTime.Now),
                            AppConstants.TraceFileKey_WFL);

                    }
                }

            }


            public string GetStateInfo()
            {
                string result = "no state info available";
                if (m_oCtrlProc != null)
                {
                    result = m_oCtrlProc.GetName();

                }

                return result;
            }

            public bool IsProcessActive()
            {
                return m_oCtrlProc.IsRegistered(m_name);
            }

            public void StopControlProcess()
            {
                if (m_oCtrlProc != null)
                {
                    if (m_oCtrlProc.IsHealthy() == true)
                    {
                        m_oCtrlProc.Reset();

                    }
                }
            }

            public bool EnterControl()
            {
                return m_oCtrlProc.IsAllowed(m_name);
            }

            public bool ExitControl()
            {
                return m_oCtrlProc.IsBlocked(m_name);
            }


            void Trace(
                string text1,
                string text2,
                string text3,
                string traceFile

                )
            {
                try
                {
                    if (m_traceLevel > 0)
                    {
                        StringBuilder objStr = new StringBuilder();
                        objStr.Append("\n");
                        objStr.Append(text1);
                        objStr.Append(text2);
                        objStr.Append(text3);

                        TraceRouter.TRACE(traceFile, objStr.ToString());
                    }

                }
                catch (Exception)
                {
                }
            }




            void Trace(
                string text1,
                string text2,
                string text3,
                string text4,
                string traceFile
                )
            {
                try
                {
                    if (m_traceLevel > 0)
                    {
                        StringBuilder objStr = new StringBuilder();
                        objStr.Append("\n");
                        objStr.Append(text1);
                        objStr.Append(text2);
                        objStr.Append(text3);
                        objStr.Append(text4);


                        TraceRouter.TRACE(traceFile, objStr.ToString());
                    }

                }
                catch (Exception)
                {
                }
            }

            void Trace(
                string text1,
                string text2,
                string text3,
                string text4,
                int n1,
                string traceFile
                )
            {
                try
                {
                    if (m_traceLevel > 0)
                    {
                        StringBuilder objStr = new StringBuilder();
                        objStr.Append("\n");
                        objStr.Append(text1);
                        objStr.Append(text2);
                        objStr.Append(text3);
                        objStr.Append(text4);
                        objStr.Append(n1.ToString());


                        TraceRouter.TRACE(traceFile, objStr.ToString());
                    }

                }
                catch (Exception)
                {
                }
            }

            void Trace(
               string text1,
               string text2,
               int n1,
               string text3,
               int n2,
               string traceFile
               )
            {
                try
                {
                    if (m_traceLevel > 0)
                    {
                        StringBuilder objStr = new StringBuilder();
                        objStr.Append("\n");
                        objStr.Append(text1);
                        objStr.Append(text2);
                        objStr.Append(n1.ToString());
                        objStr.Append(text3);
                        objStr.Append(n2.ToString());

                        TraceRouter.TRACE(traceFile, objStr.ToString());
                    }

                }
                catch (Exception)
                {
                }
            }


            void Trace(
               string text1,
               string text2,
               string text3,
               string text4,
               string text5,
               string traceFile
               )
            {
                try
                {
                    if (m_traceLevel > 0)
                    {
                        StringBuilder objStr = new StringBuilder();
                        objStr.Append("\n");
                        objStr.Append(text1);
                        objStr.Append(text2);
                        objStr.Append(text3);
                        objStr.Append(text4);
                        objStr.Append(text5);

                        TraceRouter.TRACE(traceFile, objStr.ToString());
                    }

                }
                catch (Exception)
                {
                }
            }

            void TraceError(
                string text1,
                string text2,
                string text3,
                string traceFile,
                string traceLevelKey,
                int severity
                )
            {
                try
                {
                    StringBuilder objStr = new StringBuilder();
                    objStr.Append("\n");
                    objStr.Append(text1);
                    objStr.Append(text2);
                    objStr.Append(text3);


                    TraceRouter.TRACE(traceFile, traceLevelKey, objStr.ToString(), severity);
                }
                catch (Exception)
                {
                }
            }

            string FormatTimestamp(DateTime dt_)
            {
                string result = "";
                if (m_traceLevel > 0)
                {
                    StringBuilder wxText = new StringBuilder();

                    wxText.Append(dt_.Day.ToString());
                    wxText.Append(".");
                    wxText.Append(dt_.Month.ToString());
                    wxText.Append(".");
                    wxText.Append(dt_.Year.ToString());
                    wxText.Append(" ");
                    wxText.Append(dt_.Hour.ToString());
                    wxText.Append(":");
                    wxText.Append(dt_.Minute.ToString());
                    wxText.Append(":");
                    wxText.Append(dt_.Second.ToString());
                    wxText.Append(" ");
                    wxText.Append(dt_.Millisecond.ToString());
                    result = wxText.ToString();

                }
                return result;
            }

        }
    }
}
