using System;
using System.Net.Sockets;

using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Http;
using GarlaDor.Services;
using GarlaDor.DynamicConfig;
namespace GarlaDor
{
    namespace Http
    {

        public class ProxyStub
        {
            public ProxyStub()
            {
            }
        }

        public class ClientConnection
        {
            public DnsRecord DnsRecord = null;
            public Socket Socket = null;
            public string RemoteHost = "";

            public int RemotePort = 043;
            public int BufferCapacity = 8 * 1024;
            public int ReceiveTimeoutMs = 10000;
            public int PollCount = 500;

            public byte[] m_objBuffer = null;
            public byte[] m_objResponseBuffer = new byte[] { };
            public ResettableEvent Controller = null;


            public void ReleaseController()
            {
                try
                {
                    Controller.Set();
                }
                catch (Exception)
                {

                }
            }

        }

    }

}
