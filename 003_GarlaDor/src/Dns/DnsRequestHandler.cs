using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Services;

namespace GarlaDor.Dns
{
    public class DnsRequestHandler:ITextSink
    {
        public System.Net.Sockets.Socket ClientSocket=null;
         public System.Net.Sockets.Socket ServerSocket = null;
        
        public long requestStartTicks;
		public long responseTicks;
		public long totalTicks;

        public int ClientBufferSize = 512;
        public int ServerBufferSize = 512;
        public byte [] m_objBufferClient = null;
        public byte[] m_objBufferServer = null;
        public byte[] m_objCurrentBufferCl = new byte[0];
        public byte[] m_objCurrentBufferSrv = new byte[0];
        public  ushort m_nTargetType2Resolve;
        public  DnsMessage Query = null;
        public StringBuilder ClientBuilder = new StringBuilder();
        public StringBuilder ServerBuilder = new StringBuilder();
        
        public DnsName HostToResolve = null;
        public string ResolvedName = string.Empty;
        public bool Active=false;

        public ResettableEvent Worker=null;
		public System.Net.EndPoint m_objEpClientSide= null;
		public System.Net.EndPoint m_objEpServerSide= null;
        public int receivedCount = 0;
        public int Port = 0;
        public int NameserverPort = 53;
        public string ClientAddress = "";
        public string LocalAddress = "";

        public int SentCountBase = 1;
        public int SentCountLow = 0;
        public int SentCountHigh = 1;
        public int ReceivedCountLow = 0;
        public int ReceivedCountHigh = 1;
        public int ErrorCountLow = 0;
        public int ErrorCountHigh = 1;
        public int TimeoutCountLow = 0;
        public int TimeoutCountHigh = 1;
        public bool closed = false;
        public bool ResponseReceived = false;
        public bool RequestSent = false;

        public DnsTree Cache = null;
        public DnsNode CurrentNode = null;
        public ushort m_nCurrentDnsId = 1000;

        public ResettableEvent Waiter = new ResettableEvent(true);
		private Thread resolveThread = null;
		public bool Running = false;
        public bool Resolving = false;

        public byte[] m_arrCurrentRequest = null;
        public INetServerPool m_objWflContext = null;
        public DnsTunnelHandler Responder = null;
        private int clientPort = 10000;  //CLIENT PORT

        public DnsRequestHandler()
        {
            
        }

		public DnsRequestHandler(int clientBufferSize, int serverBufferSize)
        {
			ClientBufferSize = clientBufferSize;
			ServerBufferSize = serverBufferSize;
			m_objBufferClient = new byte[ClientBufferSize];
			m_objBufferServer = new byte[ServerBufferSize];
        }

		public DnsTree GetCache()
		{
            return Cache;
        }

        public bool NavigateNext()
		{
			bool result = true;
			DnsNode objNewMapping =  CurrentNode;
			while(objNewMapping != null && objNewMapping.CanExpand() == true)
			{
				objNewMapping = objNewMapping.ResolveTarget();
			}
			if(objNewMapping == null)
			{
				result = false;
			}
			else
			{
				CurrentNode = objNewMapping;
			}
			return result;
		}

        public bool SameAddress()
		{
			bool result = true;
            try
            {
                if (m_objEpClientSide != null && m_objEpServerSide != null)
                {
                    byte [] arrClientSide = ((System.Net.IPEndPoint)m_objEpClientSide).Address.GetAddressBytes();
                    byte[] arrServerSide = ((System.Net.IPEndPoint)m_objEpServerSide).Address.GetAddressBytes();
                    if (arrClientSide.Length == arrServerSide.Length)
                    {
                        for (int i = 0; i < arrClientSide.Length && result != false; i++)
                        {
                            if (arrClientSide[i] != arrServerSide[i])
                            {
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }

                }
            }
            catch (System.Exception e)
            {
                Logger.LOG_Exception(e, this);
            }
			return result;
		}

        public bool MoveToParent()
		{
			bool result = true;

			DnsNode objNewMapping = CurrentNode.NextAuthority();
			if(objNewMapping == null)
			{
				result = false;
			}
			else
			{
				CurrentNode = objNewMapping;
			}
			return result;
		}

        public bool MoveToMatch()
		{
			bool result = true;

			DnsNode objNewMapping = CurrentNode.ApplyMessage(Query);
			if(objNewMapping == null)
			{
				result = false;
			}
			else
			{
				CurrentNode = objNewMapping;
			}
			return result;
		}

        public bool SwitchNameserver()
		{
			bool result = true;

			DnsNode objNewMapping = CurrentNode.ResolveAuthorityIp();
			if(objNewMapping == null)
			{
				result = false;
			}
			else
			{
				CurrentNode = objNewMapping;
			}
			return result;
		}

        public ushort GetId()
        {
            m_nCurrentDnsId = (ushort)clientPort;
            try
            {
                m_nCurrentDnsId = m_objWflContext.GetRandomId();

            }
            catch (System.Exception e)
            {
                Logger.LOG_Exception(e, this);
            }
            return m_nCurrentDnsId;
        }

        /// <summary>
        /// setup delete timer
        /// </summary>
        public void StartResolving()
		{
            Running = true;
            Resolving = false;
            Waiter.Reset();
			resolveThread = new Thread(ResolveLoop);
			resolveThread.Start();
		}

        public void ResolveAndReply()
		{
            try
            {
                Resolving = true;
                //mapping
                bool blValid = CurrentNode.AdvanceNameserver();
                if (!blValid)
                {
                    Running = false;
                    throw new System.Exception("no nameserver available");
                }
                CloseSockets();
                BindServerSocket();

                //wait for response
                if (CurrentNode.HasIpAddress() == true)
                {
                    SetServerEndPoint();
                    DnsMessage request =
                        Responder.BuildAddressQuery(this);
                    Responder.SendToServer(this, request);//send request and close
                }
                else
                {
                    //no cached entry, no open connection
                    Running = false; //no delete timer
                    blValid = SwitchNameserver(); //eistence
                    if (!blValid)
                    {
                        throw new System.Exception("no nameserver available");
                    }
                    //no cache entry just send request mapping to parent
                    DnsMessage request = Responder.BuildAddressQuery(this);
                    Responder.SendToServer(this, request);
                }
            }
            catch (System.Exception e)
            {
                Logger.LOG_Exception(e, ClientAddress, "", "");
                ReleaseResources();
            }

		}

		public void ResolveLoop()
        {
            try
            {
                if (Running)
                {
                    while (Running)
                    {
                        Waiter.Wait(4000);
                        if (Running)
                        {
                            Resolving = true;
                            //mapping
                            bool blValid = CurrentNode.AdvanceNameserver();
                            if (!blValid)
                            {
                                Running = false;
                                throw new System.Exception("no nameserver available");
                            }
                            CloseSockets();
                            BindServerSocket();

                            //wait for response
                            if (CurrentNode.HasIpAddress() == true)
                            {
                                SetServerEndPoint();
                                Responder.ResendToServer(false,this);
                            }
                            else
                            {
                                //no cached entry, no post back
                                Running = false; //no loop
                                blValid = SwitchNameserver(); //eistence
                                if (!blValid)
                                {
                                    throw new System.Exception("no nameserver available");
                                }
                                //no cache entry, try to connnect again
                                DnsMessage request = Responder.BuildAddressQuery(this);
                                Responder.SendToServer(this, request);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.LOG_Exception(e, this);
                ReleaseResources();
            }

		}

        public void LogResolveState(string message)
        {
            try
            {
                //logging
                StringBuilder lvstrbLog = new StringBuilder();
                lvstrbLog.Append(message);
                if (CurrentNode != null)
                {
                    if (CurrentNode.m_arrHostName2Resolve != null)
                    {
                        lvstrbLog.Append("\tHOSTNAME: " + System.Text.Encoding.ASCII.GetString(CurrentNode.m_arrHostName2Resolve));
                    }
                    if (CurrentNode.NsAuthority != null)
                    {
                        lvstrbLog.Append("\tNS AUTH: " + CurrentNode.NsAuthority.ToTraceString());
                        if (CurrentNode.NsAuthority.m_objAddress != null)
                        {
                            lvstrbLog.Append("\tNS IP ADDR: " + CurrentNode.NsAuthority.m_objAddress.ToTraceString());
                        }
                    }
                    else
                    {
                        lvstrbLog.Append("\tNAMESERVER: " + CurrentNode.GetNameserver().ToString());
                    }
                }
                lvstrbLog.Append("\tPORT: ");
                lvstrbLog.Append(Port.ToString());
            }
            catch (Exception) { }
        }

        public void ResolveNow()
        {
            try
            {               
                //mapping
                bool blValid = CurrentNode.AdvanceNameserver();
                if (!blValid)
                {
                    throw new System.Exception("no nameserver available");
                }
               SetServerEndPoint();                
               Responder.ResendToServer(true,this);
            }
            catch (System.Exception e)
            {
                Logger.LOG_Exception(e, this);
                ReleaseResources();
            }
        }

        public void SetServerEndPoint()
		{
			if(CurrentNode != null)
			{
				//nameserver update
				System.Net.IPAddress objServer = CurrentNode.GetNameserver();
				m_objEpServerSide = new IPEndPoint(objServer, NameserverPort);
			}
		}

        public void LoadFromCache(DnsTree objDnsCacheTree, DnsTree parentCacheTree, DnsName objHostName2Resolve)
		{
			if(Cache == null)
			{
				Cache = new DnsTree();
			}			
			CurrentNode = 
                Cache.StartLookup(objHostName2Resolve, m_nTargetType2Resolve,objDnsCacheTree);
		}

		public void AddSentCount(int count)
		{
			if(SentCountLow >= (int.MaxValue-count))
			{
				SentCountLow = 0;
				SentCountHigh++;
			}
			SentCountLow+=count;
		}

        public void AddReceivedCount(int count)
		{
			if(ReceivedCountLow >= (int.MaxValue-count))
			{
				ReceivedCountLow = 0;
				ReceivedCountHigh++;
			}
			ReceivedCountLow+=count;
		}

		public void AddErrorCount(int count)
		{
			if(ErrorCountLow >= (int.MaxValue-count))
			{
				ErrorCountLow = 0;
				ErrorCountHigh++;
			}
			ErrorCountLow+=count;
		}

        public void AddTimeoutCount(int count)
		{
			if(TimeoutCountLow >= (int.MaxValue-count))
			{
				TimeoutCountLow = 0;
				TimeoutCountHigh++;
			}
			TimeoutCountLow+=count;
		}

        public void ReleaseResources()
		{
			if(closed == false)
			{
				closed = true;
				try
				{
					Worker.Set();
				}
				catch(Exception) { }
			}
		}

        public bool BindServerSocket()
		{
            bool blFinish = false;
            try
            {
                int nTrials = 0;
				ServerSocket = CreateSocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				ServerSocket.Blocking = true;
                while (!blFinish && nTrials < 10)
                {
                    clientPort = m_objWflContext.GetNextPort();
                    try
                    {
                        nTrials++;
                        IPEndPoint ep = new IPEndPoint(IPAddress.Parse(LocalAddress), clientPort);
                        ServerSocket.Bind(ep);
                        blFinish = true;
                    }
                    catch (System.Exception e) 
                    {
                        Logger.LOG_Exception(e, this);
                        blFinish = false;
                    }
                }
            }
            catch (System.Exception e) 
            {
                Logger.LOG_Exception(e, this);
                blFinish = false;
            }
			return blFinish;
		}

		public void WriteLine(string message)
		{
			try
			{
                CurrentNode.WriteLine(message);
			}
			catch(Exception) { }
		}

        public void CloseSockets()
		{		
			try
			{
				if(ServerSocket != null)
				{
					try
					{
						ServerSocket.Close();
					}
                    catch (System.Exception e) 
                    {
                        Logger.LOG_Exception(e, this);
                    }
				}
			}
            catch (System.Exception) { }
			try
			{
				if(ClientSocket != null)
				{
					if(ClientSocket.Connected == true)
					{
						try 
						{
							ClientSocket.Close();
						}
                        catch (System.Exception e) 
                        {
                            Logger.LOG_Exception(e, this);
                        }
					}
				}
			}
			catch(Exception) { }
		}

        private Socket CreateSocket(AddressFamily af, SocketType st, ProtocolType pt)
        {
            return new Socket(af, st, pt);
        }
    }
}
