using System;
using System.Net.Sockets;
using System.Net;
using GarlaDor.Common;
using System.IO;
using GarlaDor.Network;

namespace GarlaDor.Http
{
    /// <summary>
    /// Control object by some clients, it contain all
    /// relevant context info about the client.
    /// </summary>
    public class HttpProxyClientState
    {
        public System.Net.Sockets.Socket Socket = null;
        public string RemoteAddress = "";
        public int RemotePort = 80;
        public string LocalAddress = "";
        public byte[] m_objCurrentBufferCl = new byte[0];
        public int BufferSize = 1024;
        public string HostName = "";
        public byte[] m_objBuffer;
        public int BytesTransferred = 0;
        public int CycleCount = 1;
        public bool HasError = false;
        public bool IsResponseReceived = false;
        public System.Text.StringBuilder ContentBuilder, ErrorBuilder, TraceBuilder;
        public Stream m_objStreamResponse;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <returns>none</returns>
        public HttpProxyClientState()
        {
            m_objBuffer = new byte[BufferSize];
            ContentBuilder = new System.Text.StringBuilder();
            ErrorBuilder = new System.Text.StringBuilder();
            TraceBuilder = new System.Text.StringBuilder();
            m_objStreamResponse = null;
        }
        /// <summary>
        /// Start receiving data by asynchrone call of callback function.
        /// </summary>
        /// <returns>none</returns>
        public void BeginReceive(System.AsyncCallback callbackFcn)
        {
            Socket.BeginReceive(m_objBuffer, 0, BufferSize,
                SocketFlags.None, new System.AsyncCallback(callbackFcn.Invoke), this);
        }
        /// <summary>
        /// Update client state and connect with target
        /// </summary>
        public bool Connect()
        {
            bool lbFlag = false;
            int port = GarlaDor.Network.PortPool.GET_GlobalPort();
            try
            {
                bool lbTemp = false;
                int retry = 0;
                Socket = CreateSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Socket.Blocking = true;
                while (lbTemp == false && retry < 10)
                {
                    try
                    {
                        retry++;
                        IPEndPoint objLocalEP = new IPEndPoint(IPAddress.Parse(LocalAddress), port);
                        Socket.Bind(objLocalEP);
                        lbTemp = true;
                    }
                    catch (Exception)
                    {
                        lbTemp = false;
                        port = GarlaDor.Network.PortPool.GET_GlobalPort();
                    }
                }
                if (lbTemp == true)
                {
                    IPAddress hostAdd = IPAddress.Parse(RemoteAddress);
                    IPEndPoint remoteEP = new IPEndPoint(hostAdd, RemotePort);
                    Socket.Connect(remoteEP);
                    lbFlag = true;
                }
            }
            catch (Exception)
            {
                lbFlag = false;
            }
            return lbFlag;
        }       
        private System.Net.Sockets.Socket CreateSocket(AddressFamily addressFamily, SocketType st, ProtocolType pt)
        {
            return new System.Net.Sockets.Socket(addressFamily, st, pt);
        }
        /// <summary>
        /// Close all client related resources
        /// object instance.
        /// </summary>
        /// <returns>none</returns>
        public void CloseSocket()
        {
            try
            {
                if (Socket != null)
                {
                    try
                    {
                        Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        Socket.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Adds to the count of transferred bytes
        /// </summary>
        /// <returns>none</returns>
        public void AddBytesTransferred(int count)
        {
            if (BytesTransferred >= int.MaxValue - count)
            {
                BytesTransferred = 0;
                CycleCount++;
            }
            BytesTransferred += count;
        }
    }
}
