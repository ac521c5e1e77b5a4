using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
namespace GarlaDor.Http {
    /// <summary>
    /// Per-connection state for one client socket and its upstream server socket. Holds the byte
    /// counters, the blacklist check, the idle monitor and the server connect logic.
    /// </summary>
    public class ProxyConnection {
        public long ClientLastTicks                   = 0;
        public long ServerLastTicks                   = 0;

        public long LastActivityTicks                 = DateTime.Now.Ticks;
        public bool IsAborted                         = false;
        public bool IsHttpProxyEnabled                            = false;

        public bool IsHttpsProxyEnabled                  = false;

        public bool LastLookupSucceeded               = false;
        public bool IsPaused                          = false;
        public bool IsDraining                        = false;
        public bool IsSessionNew                      = false;

        public String PrimaryServerAddress            = "";
        public String SecondaryServerAddress          = "";

        public Int32 PrimaryServerPort                = 0;
        public Int32 SecondaryServerPort              = 0;
        public Int32 UrlFormatLevel                       = 0;
        public Int32 ConventionalPhishingWarningLevel                    = -1;

        public Int32 RequestLineLength              = 0;
        public Common.DnsName HostLabels             = null;
        public bool IsListening  = false;
        public Socket    ClientSocket   = null;
        public Socket    ServerSocket   = null;
        public Int32     ClientBufferSize            = 1024;
        public Int32     ServerBufferSize            = 1024*10;

        public byte [] m_objBufferClient = null;
        public byte [] m_objBufferServer = null;

        public byte [] m_objCurrentBufferCl = new byte[0];
        public byte [] m_objCurrentBufferSrv = new byte[0];

        public System.Text.StringBuilder ClientChunks  = new System.Text.StringBuilder();
        public System.Text.StringBuilder ServerChunks  = new System.Text.StringBuilder();
        public String RawRequest = String.Empty;
        public Services.ResettableEvent ConnectionMonitor = null;

        public Int32 ReceiveTimeoutMs = 30000;
        public Int32 SendTimeoutMs = 30000;

        public Int32 ConnectionLimit = 0;
        public bool IsServerReceiving = false;
        public bool IsClientReceiving = false;
        public bool IsNewTarget = true;

        public Int32 LocalPort = 0;
        public Int32 TargetPort = 80;
        public Int32 PreviousTargetPort = 80;
        public String RequestLine = "";
        public String HostName = "";
        public String OriginalUrl = "";
        public String AceHost = "";
        public String UnicodeHost = "";
        public String DomainName = "";
        public String TargetAddress = "";

        public String LocalAddress = "";
        public IPAddress m_objLocalServerIp = null;
        public IPAddress[] m_objResolvedAddressList = null;

        public Int32 WorkerCount = 1;

        public bool IsCachingEnabled = true;
        public bool IsSslRequest = false;
        public bool IsIdnHost = false;
        public bool IsBodyReceived = false;
        public bool IsKeepAliveRequest = false;
        public bool IsMonitoring = false;
        public bool IsServiceRequest = false;
        public bool HasHttpsKey = false;
        public bool HasHttpsBlacklistKey = false;
        public bool HasHttpsErrorKey = false;
        public bool IsMaintenanceRequest = false;

        public String LowerRequestText        = String.Empty;
        public String AuthPassword    = String.Empty;

        public bool   IsDefconOneActive        = true;
        public int    DefconLevel              = 1;
        public int    PriorityLevel            = 1;
        public bool   IsAddressChanged         = true;

        public Network.INetServerPool m_objParentWorkflowContext = null;
        public Dns.DnsRecord DnsAnswer = null;
        public bool IsDnsLookupDone = false;
        public bool IsVerbose = false;
        private Dns.DnsResolver m_objResolver = null;

        public byte [] m_arrBlacklistNotify = null;

        public bool HasBlacklistNotify = false;

        public bool    IsBlacklisted           = false;
        public bool    IsWorkerRunning         = false;

        public Services.ResettableEvent BlacklistGate = new Services.ResettableEvent(true);
        Thread         m_objBlacklistThread    = null;

        public byte [] m_arrBlacklistContent = null;
        public byte [] m_arrCurrentRequest   = null;

        public Int32   RequestCount            = 0;

        public String  RequestedUrl            = "";

        public Int32   TotalBytesInLow         = 0;
        public Int32   TotalBytesInHigh        = 1;
        public Int32   TotalBytesOutLow        = 0;
        public Int32   TotalBytesOutHigh       = 1;
        public Int32   ClientSentLow          = 0;
        public Int32   ClientSentHigh         = 1;
        public Int32   ClientReceivedLow           = 0;
        public Int32   ClientReceivedHigh          = 1;
        public bool    IsClosed                = false;

        public bool    WasServerReconnected    = false;
        public bool    IsServerConnected       = false;

        /// <summary>
        /// Hidden so that every instance gets its buffers and settings from the public constructor.
        /// </summary>
        private ProxyConnection()
        {
        }

        public ProxyConnection(int clientBufferSize, int serverBufferSize, int connectionLimit, int workerCount)
        {
            HostLabels = new Common.DnsName();
            ClientBufferSize = clientBufferSize;
            ServerBufferSize = serverBufferSize;
            ConnectionLimit = connectionLimit;
            WorkerCount = workerCount;

            // Buffers are allocated once at these sizes. The BeginReceive calls read up to the
            // full size into them.
            m_objBufferClient = new byte[ClientBufferSize];
            m_objBufferServer = new byte[ServerBufferSize];

            // Copied at construction, so later config changes do not reach an existing connection.
            DefconLevel = DynamicConfig.DynamicFlagsConfig.PHARMING_DEFCON;
            IsDefconOneActive = DynamicConfig.DynamicFlagsConfig.IS_PHARMING_DEFCON_1;
        }

        /// <summary>
        /// Clears only the per-request flags and refreshes the activity time. Counters, host data
        /// and blacklist results carry over.
        /// </summary>
        public void Reset()
        {
            try
            {
                IsSslRequest = false;
                IsIdnHost = false;
                IsServiceRequest = false;
                IsBodyReceived = false;
                IsMaintenanceRequest = false;

                LastActivityTicks = DateTime.Now.Ticks;
            }
            catch( Exception exp )
            {
            }
        }

        public void LoadBlacklistNotify()
        {
            try
            {
                DynamicConfig.DynamicFlagsConfig objRules     = DynamicConfig.DynamicFlagsConfig.GET_Instance();
                m_arrBlacklistNotify   = objRules.CloneBlacklistNotify();

                // A null clone leaves HasBlacklistNotify as it was; it is never cleared here.
                if ( m_arrBlacklistNotify != null )
                {
                    HasBlacklistNotify       = true;
                }
            }
            catch( Exception exp )
            {
            }
        }

        public Dns.DnsRecord ResolveHost( String host )
        {
            try
            {
                DnsAnswer               = QueryDnsAnswer( host );

                if ( m_objResolver != null && DnsAnswer != null )
                {
                    m_objResolver.CheckHostsFile();
                    // The resolved address is compared as text with the hosts-file value, and any
                    // difference raises IsAddressChanged. This method never clears the flag, which
                    // also starts true.
                    if ( m_objResolver.HasHostsEntry() && DnsAnswer != null )
                    {
                        try
                        {
                            IPAddress objIpAddress = new IPAddress( BitConverter.ToUInt32( DnsAnswer.m_btsRdata, 0 ) );
                            String    resolvedAddress = objIpAddress.ToString();

                            HostsController      objEntries = HostsController.GET_Instance();
                            String hostsAddress = objEntries.GetAccessHostValue( host );

                            if ( hostsAddress != resolvedAddress )
                            {
                                IsAddressChanged          = true;
                            }
                        }
                        catch( Exception exp )
                        {
                        }
                    }
                }
            }
            catch( Exception exp )
            {
            }
            return DnsAnswer;
        }

        public Dns.DnsRecord QueryDnsAnswer( String host )
        {
            Dns.DnsRecord result = null;

            try
            {
                // Initialize resolve agent
                if ( m_objResolver == null )
                {
                    // Created once per connection and reused, so LocalAddress is read only at the
                    // first lookup.
                    m_objResolver = new Dns.DnsResolver( m_objParentWorkflowContext, LocalAddress );
                }
                m_objResolver.SetTimeout( 40 );

                // Resolve address
                result                = m_objResolver.Resolve( host );
                // If Resolve throws, LastLookupSucceeded keeps its previous value and null is
                // returned.
                LastLookupSucceeded   = m_objResolver.WasSuccessful();
            }
            catch( Exception exp )
            {
            }

            return result;
        }

        public void BeginBlacklistCheck( byte [] request )
        {
            try
            {
                // Without a host no worker runs and RequestCount is not incremented.
                if ( HostName != "" && HostName != null )
                {
                    m_arrCurrentRequest = request;
                    RequestCount++;
                    // The gate is reset before the thread starts, so IsRequestBlacklisted cannot
                    // pass on a signal left over from before.
                    BlacklistGate.Reset();

                    IsWorkerRunning               = true;
                    m_objBlacklistThread          = new Thread( new ThreadStart( CheckBlacklistRequest ) );
                    m_objBlacklistThread.Start();
                }
            }
            catch( Exception exp )
            {
            }
        }

        public bool IsRequestBlacklisted()
        {
            bool      result    = false;

            // Only the first check after BeginBlacklistCheck waits for the worker. Raising
            // RequestCount to 2 makes every later call return false at once. If no worker was ever
            // started, RequestCount stays 0 and nothing is awaited.
            if ( RequestCount == 1 && BlacklistGate.Wait() )
            {
                RequestCount   += 1;
                result          = IsBlacklisted;
            }
            return result;
        }

        public void CheckBlacklistRequest()
        {
            try
            {
                UrlBlacklist   objBlackHosts      = UrlBlacklist.CURRENT_BLACKLIST;
                BlacklistEntry objBlackList       = null;
                String url                        = "";

                // RequestLineLength must not exceed the length of RequestedUrl. Otherwise
                // Substring throws, the outer catch skips the lookup, and nothing is marked.
                if ( RequestLineLength > 0 )
                {
                    url = RequestedUrl.Substring( 0, RequestLineLength );
                }

                try
                {
                    Int32 start = url.IndexOf( " " );
                    Int32 end = url.ToLower().IndexOf( " http", start + 1 );
                    url = url.Substring( start, end - start ).Trim().ToLower();
                }
                catch( Exception exp )
                {
                }

                url = url.Replace( "http://", "" );
                // Overwrites the raw request text with the parsed URL, so a second run of this
                // check parses an already parsed value.
                RequestedUrl = url;

                if ( ( objBlackList = objBlackHosts.Contains( HostName, url, TargetAddress, IsSslRequest, this ) ) != null )
                {
                    if( Pages.BlacklistWarningPage.PAGE_BLACKLIST != null )
                    {
                        // For list types "7" and "9" with a captured request, the connection is
                        // marked only when DetectPhishingToolkit returns a session. A null session
                        // leaves IsBlacklisted false and builds no page.
                        if ( objBlackList.GetListType() == "7" || objBlackList.GetListType() == "9" )
                        {
                            if ( m_arrCurrentRequest != null )
                            {
                                // Throws if ClientSocket is null or has no remote endpoint; the
                                // outer catch then leaves the request unmarked.
                                String                 clientAddress    = ( ( IPEndPoint ) ClientSocket.RemoteEndPoint ).Address.ToString();
                                CollisionController    objController    = CollisionController.GET_Instance();
                                IdnCcdSession          objSession       = objController.DetectPhishingToolkit( HostName, TargetPort, url, clientAddress, LocalAddress, LocalPort, false );

                                if ( objSession != null )
                                {
                                    objSession.SetOriginalRequest( m_arrCurrentRequest, TargetAddress, TargetPort );
                                    IsBlacklisted           = true;

                                    String             page = Pages.BlacklistWarningPage.PAGE_BLACKLIST.BuildBlacklistPage( url, HostName, TargetAddress, objBlackList.LastChange, objBlackList.Descriptions );
                                    m_arrBlacklistContent        = objSession.BuildResponse( page, m_arrCurrentRequest );
                                }
                            }
                            else
                            {
                                IsBlacklisted       = true;
                                m_arrBlacklistContent = Pages.BlacklistWarningPage.PAGE_BLACKLIST.GenerateBlacklistWarning( url, HostName, TargetAddress, objBlackList.LastChange, objBlackList.Descriptions );
                            }
                        }
                        else
                        {
                            IsBlacklisted       = true;
                            m_arrBlacklistContent = Pages.BlacklistWarningPage.PAGE_BLACKLIST.GenerateBlacklistWarning( url, HostName, TargetAddress, objBlackList.LastChange, objBlackList.Descriptions );
                        }
                    }
                }
            }
            catch( Exception exp )
            {
            }

            // This runs after both catches, so the gate is released even when the check throws.
            // Without it, IsRequestBlacklisted would block.
            IsWorkerRunning   = false;
            BlacklistGate.Set();
        }

        public bool CheckHostAccess( String host )
        {
            // Any failure, such as a missing client socket, yields false.
            bool result  = false;
            try
            {
                String                  clientAddress = ( ( IPEndPoint ) ClientSocket.RemoteEndPoint ).Address.ToString();
                CollisionController     objController = CollisionController.GET_Instance();
                result                       = objController.IsTrusted( host, LocalAddress, clientAddress );
            }
            catch( Exception exp )
            {
            }
            return result;
        }

        public byte [] GetBlacklistEntry( String hostName, String url, String targetAddress, bool IsSSl )
        {
            try
            {
                UrlBlacklist   objBlackHosts      = UrlBlacklist.CURRENT_BLACKLIST;
                BlacklistEntry objBlackList       = null;

                // HostName is overwritten and earlier content cleared first, so a miss returns
                // null rather than a page from a previous lookup.
                HostName                        = hostName;
                m_arrBlacklistContent           = null;

                if ( ( objBlackList = objBlackHosts.Contains( hostName, url, targetAddress, IsSSl, this ) ) != null )
                {
                    if( Pages.BlacklistWarningPage.PAGE_BLACKLIST != null )
                    {
                        m_arrBlacklistContent = Pages.BlacklistWarningPage.PAGE_BLACKLIST.GenerateBlacklistWarning( url, HostName, targetAddress, objBlackList.LastChange, objBlackList.Descriptions );
                    }
                }
            }
            catch( Exception exp )
            {
            }
            return m_arrBlacklistContent;
        }

        public void AddBytesIn( int count )
        {
            // When the next add would reach Int32.MaxValue, Low restarts at 0 and High counts the
            // rollover, so Low holds only what was added since then. Example: Low 2,147,483,000
            // plus 1,000. The limit minus count is 2,147,482,647, so Low becomes 1,000 and High
            // goes up by one. High starts at 1.
            if ( TotalBytesInLow >= ( Int32.MaxValue - count ) )
            {
                TotalBytesInLow   = 0;
                TotalBytesInHigh++;
            }
            TotalBytesInLow += count;
        }

        public void AddBytesOut( Int32 count )
        {
            if ( TotalBytesOutLow >= ( Int32.MaxValue - count ) )
            {
                TotalBytesOutLow   = 0;
                TotalBytesOutHigh++;
            }

            // Only outbound traffic refreshes the activity time, and only while the monitor runs.
            // Inbound bytes do not extend the idle timeout.
            if ( IsMonitoring )
            {
                LastActivityTicks   = DateTime.Now.Ticks;
            }

            TotalBytesOutLow   += count;
        }

        public void AddClientSent( Int32 count )
        {
            if ( ClientSentLow >= ( Int32.MaxValue - count ) )
            {
                ClientSentLow   = 0;
                ClientSentHigh++;
            }
            ClientSentLow += count;
        }

        public void AddClientReceived( Int32 count )
        {
            if ( ClientReceivedLow >= ( Int32.MaxValue - count ) )
            {
                ClientReceivedLow   = 0;
                ClientReceivedHigh++;
            }
            ClientReceivedLow += count;
        }

        public void RunConnectionMonitor()
        {
            try
            {
                if ( !IsClosed )
                {
                    IsMonitoring       = true;
                    // Blocks the calling thread until the connection closes. A null
                    // ConnectionMonitor throws here, and the outer catch returns with IsClosed
                    // unchanged.
                    ConnectionMonitor.Wait( DynamicConfig.DynamicFlagsConfig.HttpTimeoutInit );
                    
                    long now       = DateTime.Now.Ticks;
                    // Two minutes in ticks: 2 × 60 × 10,000,000 = 1,200,000,000.
                    long timeout   = DateTime.Now.AddMinutes ( 2 ).Ticks - now ;
                    
                    // Ends once the connection has been idle for two minutes or IsClosed is set.
                    // now is sampled before each wait, so the idle time checked is the one at the
                    // start of the last interval.
                    while ( now - LastActivityTicks < timeout && !IsClosed )
                    {
                        now   = DateTime.Now.Ticks;
                        try
                        {
                            // Reset before waiting, so each wait lasts a full interval unless
                            // StopMonitor signals during it.
                            ConnectionMonitor.Reset();
                            ConnectionMonitor.Wait( DynamicConfig.DynamicFlagsConfig.HttpTimeoutIntervall );
                        }
                        catch ( Exception exp )
                        {
                            IsClosed   = true;
                        }
                    }
                    IsClosed = true;
                }
            }
            catch ( Exception exp )
            {
            }
        }

        public void StopMonitor()
        {
            try
            {
                if ( !IsClosed )
                {
                    // IsClosed is set before the signal, so the woken monitor loop sees it and
                    // exits. A second call does nothing.
                    IsClosed = true;
                    ConnectionMonitor.Set();
                }
            }
            catch ( Exception exp )
            {
            }
        }

        /// <summary>
        /// Each shutdown and close has its own try, so one failure does not skip the rest.
        /// </summary>
        public void CloseAllSockets()
        {
            if ( ServerSocket != null )
            {
                try
                {
                    ServerSocket.Shutdown( SocketShutdown.Both );
                }
                catch( Exception exp )
                {
                }
                try
                {
                    ServerSocket.Close();
                }
                catch( Exception exp )
                {
                }
            }

            if ( ClientSocket != null )
            {
                try
                {
                    ClientSocket.Shutdown( SocketShutdown.Both );
                }
                catch( Exception exp )
                {
                }
                try
                {
                    ClientSocket.Close();
                }
                catch( Exception exp )
                {
                }
            }

            try
            {
                if ( m_objBlacklistThread != null )
                {
                    // The gate is released before the worker is stopped, so a caller waiting in
                    // IsRequestBlacklisted is not left blocked.
                    BlacklistGate.Set();
                    IsWorkerRunning  = false;
                    
                    if( m_objBlacklistThread.ThreadState == ThreadState.Running || m_objBlacklistThread.ThreadState == ThreadState.WaitSleepJoin || m_objBlacklistThread.ThreadState == ThreadState.Unstarted )
                    {
                        m_objBlacklistThread.Abort();
                    }
                }
            }
            catch( Exception exp )
            {
            }
        }

        public void CloseServerSocket()
        {
            if ( ServerSocket != null )
            {
                try
                {
                    ServerSocket.Shutdown( SocketShutdown.Both );
                }
                catch( Exception exp )
                {
                }
                try
                {
                    ServerSocket.Close();
                }
                catch( Exception exp )
                {
                }
            }
        }

        public void BeginReceiveClient( AsyncCallback callbackFcn )
        {
            try
            {
                if ( !IsClientReceiving )
                {
                    // The flag is set before BeginReceive and is never cleared in this class. So
                    // only one receive can be outstanding, and the completion handler has to clear
                    // the flag before the next one. The connection itself is the async state
                    // object.
                    IsClientReceiving = true;
                    ClientSocket.BeginReceive ( m_objBufferClient, 0, ClientBufferSize, SocketFlags.None, new AsyncCallback( callbackFcn.Invoke ), this );
                }
            }
            catch ( Exception exp )
            {
                // A failed start winds the connection down through the monitor; the receiving flag
                // stays set.
                StopMonitor();
            }
        }

        public void BeginReceiveServer( AsyncCallback callbackFcn )
        {
            try
            {
                if ( !IsServerReceiving )
                {
                    // Same single-outstanding-receive rule as the client side, using the server
                    // buffer.
                    IsServerReceiving = true;
                    ServerSocket.BeginReceive ( m_objBufferServer, 0, ServerBufferSize, SocketFlags.None, new AsyncCallback( callbackFcn.Invoke ), this );
                }
            }
            catch ( Exception exp )
            {
                StopMonitor();
            }
        }

        public bool ConnectServerBound( Network.INetServerPool serverPool )
        {
            bool                        connected   = false;
            int                         port        = 0;
            try
            {
                bool                        bound       = false;
                int                         attempts    = 0;

                try
                {
                    // A reconnect closes the previous server socket and records it in
                    // WasServerReconnected.
                    if ( IsServerConnected )
                    {
                        WasServerReconnected               = true;
                        ServerSocket.Shutdown( SocketShutdown.Both );
                        ServerSocket.Close();
                    }
                }
                catch( Exception exp )
                {
                }

                ServerSocket    = CreateSocket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

                // Blocking mode makes Connect below wait for the outcome.
                ServerSocket.Blocking = true;
                // Each attempt takes a fresh port from the pool, whether or not it binds. After 10
                // failed binds nothing is connected and false is returned. A null
                // m_objLocalServerIp makes every attempt fail.
                while( !bound && attempts < 10 )
                {
                    port     = serverPool.GetNextPort();

                    try
                    {
                        attempts++;
                        IPEndPoint      localEndPoint = new IPEndPoint( m_objLocalServerIp, port );

                        ServerSocket.Bind( localEndPoint );
                        bound      = true;
                    }
                    catch( Exception exp )
                    {
                        bound      = false;
                    }
                }

                if ( bound )
                {
                    // PrimaryServerAddress must be a literal IP address. Parse throws on a host
                    // name or an empty string, and the method returns false.
                    IPAddress               serverAddress   = IPAddress.Parse( PrimaryServerAddress );
                    IPEndPoint              serverEndPoint  = new IPEndPoint( serverAddress, PrimaryServerPort );

                    ServerSocket.Connect( serverEndPoint );
                    IsServerConnected   = true;
                    connected           = true;
                }
            }
            catch( Exception exp )
            {
                connected           = false;
            }

            return connected;
        }

        public bool ConnectSecondaryServer( Network.INetServerPool serverPool )
        {
            bool connected    = false;
            int port          = 0;
            try
            {
                bool bound     = false;
                int  attempts  = 0;

                if ( IsServerConnected )
                {
                    WasServerReconnected       = true;
                    CloseServerSocket();
                }

                ServerSocket    = CreateSocket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

                ServerSocket.Blocking = true;

                while( !bound && attempts < 10 )
                {
                    port     = serverPool.GetNextPort();

                    try
                    {
                        attempts++;
                        IPEndPoint      localEndPoint = new IPEndPoint( m_objLocalServerIp, port );

                        ServerSocket.Bind( localEndPoint );
                        bound      = true;
                    }
                    catch( Exception exp )
                    {
                        bound      = false;
                    }
                }

                if ( bound )
                {
                    // SecondaryServerAddress must be a literal IP address, as for the primary.
                    IPAddress  serverAddress   = IPAddress.Parse( SecondaryServerAddress );
                    IPEndPoint serverEndPoint  = new IPEndPoint( serverAddress, SecondaryServerPort );

                    ServerSocket.Connect( serverEndPoint );
                    IsServerConnected   = true;
                    connected   = true;
                }
            }
            catch( Exception exp )
            {
                connected = false;
            }

            return connected;
        }

        public bool ConnectServerByAddress( GarlaDor.Network.INetServerPool serverPool )
        {
            bool           connected   = false;
            Int32          port        = 0;

            try
            {
                bool       bound       = false;
                Int32      attempts    = 0;

                try
                {
                    if ( IsServerConnected )
                    {
                        WasServerReconnected       = true;
                        ServerSocket.Shutdown( SocketShutdown.Both );
                        ServerSocket.Close();
                    }
                }
                catch( Exception exp )
                {
                }

                ServerSocket    = CreateSocket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

                ServerSocket.Blocking = true;
                while( !bound && attempts < 10 )
                {
                    port     = serverPool.GetNextPort();

                    try
                    {
                        attempts++;
                        IPEndPoint      localEndPoint = new IPEndPoint( m_objLocalServerIp, port );

                        ServerSocket.Bind( localEndPoint );
                        bound      = true;
                    }
                    catch( Exception exp )
                    {
                        bound      = false;
                    }
                }

                if ( bound )
                {
                    // Here IsServerConnected follows the result, so a failed attempt clears it.
                    connected           =   ConnectTargetAddress();
                    IsServerConnected   = connected;
                }
            }
            catch( Exception exp )
            {
                connected           = false;
            }

            return connected;
        }

        /// <summary>
        /// Tries TargetAddress and, after each failure, moves on to the next candidate until one
        /// connects or none is left. DnsAnswer takes precedence over m_objResolvedAddressList.
        /// TargetAddress, and DnsAnswer when it is used, end up naming the last address tried.
        /// </summary>
        private bool ConnectTargetAddress()
        {
            bool done = false;
            bool connected = false;

            while( !done )
            {
                // IPAddress.Parse sits outside the try, so a TargetAddress that is not a literal
                // address throws out of this method and the caller returns false.
                IPAddress  targetIp       = IPAddress.Parse( TargetAddress );
                IPEndPoint targetEndPoint = new IPEndPoint( targetIp, TargetPort );

                try
                {
                    ServerSocket.Connect( targetEndPoint );
                }
                catch( Exception exp )
                {
                }
                // Success is judged by Connected, not by whether Connect threw.
                done = ServerSocket.Connected;

                if ( !done )
                {
                    if ( DnsAnswer != null )
                    {
                        // The chain is entered at NextRecord, so the current DnsAnswer is taken to
                        // be the address just tried. The walk stops at the first record that is
                        // not type A, even if A records follow it.
                        if ( DnsAnswer.NextRecord != null )
                        {
                            if ( DnsAnswer.NextRecord.m_nType == DnsAnswer.m_nDnsTypeA )
                            {
                                DnsAnswer   = DnsAnswer.NextRecord;
                                IPAddress objNewIp   = new IPAddress( BitConverter.ToUInt32( DnsAnswer.m_btsRdata, 0 ) );

                                TargetAddress   = objNewIp.ToString();
                            }
                            else
                            {
                                done            = true;
                                connected       = false;
                            }
                        }
                        else
                        {
                            done            = true;
                            connected       = false;
                        }
                    }
                    else if ( m_objResolvedAddressList != null )
                    {
                        bool nextFound      = false;
                        bool currentFound   = false;

                        // Finds the entry equal to TargetAddress and takes the one after it. If
                        // TargetAddress is absent or is the last entry, the loop ends unconnected.
                        // With duplicates, the first match decides.
                        for ( int index = 0; index < m_objResolvedAddressList.Length && !nextFound; index++ )
                        {
                            if ( !currentFound )
                            {
                                IPAddress currentIp  = m_objResolvedAddressList[index];
                                String currentText = currentIp.ToString();

                                if ( currentText == TargetAddress )
                                {
                                    currentFound = true;
                                }
                            }
                            else
                            {
                                IPAddress nextIp = m_objResolvedAddressList[index];

                                TargetAddress = nextIp.ToString();

                                nextFound = true;
                            }
                        }

                        if ( !nextFound )
                        {
                            done = true;
                            connected = false;
                        }
                    }
                    else
                    {
                        done        = true;
                        connected   = false;
                    }
                }
                else
                {
                    connected = true;
                }
            }

            return connected;
        }
        
        private Socket CreateSocket( AddressFamily family, SocketType st, ProtocolType pt )
        {
            return new Socket( family, st, pt );
        }
    }
}
