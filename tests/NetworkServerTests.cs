using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GarlaDor;
using GarlaDor.Common;
using GarlaDor.Dns;
using GarlaDor.Http;
using GarlaDor.Network;
using Xunit;

namespace IdnWebShield.Tests
{
	// The servers, pools and protocols as ServerManager/DnsProxy create them from a server config.
	public class NetworkServerTests
	{
		static string Entry(string name, string ip, int port, int portspan)
		{
			return "<serverconfig name=\"" + name + "\"><properties>"
				+ (ip != null ? "<property key=\"ip\" value=\"" + ip + "\"/>" : "")
				+ "<property key=\"port\" value=\"" + port + "\"/>"
				+ (portspan > 0 ? "<property key=\"portspan\" value=\"" + portspan + "\"/>" : "")
				+ "</properties></serverconfig>\n";
		}

		static string WriteFile(string text)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + text);
			return file;
		}

		[Fact]
		public void ListenerHandsEachConnectionToTheNextPoolWhoseProtocolRelaysIt()
		{
			TcpListener origin = new TcpListener(IPAddress.Loopback, 0);
			origin.Start();
			int originPort = ((IPEndPoint)origin.LocalEndpoint).Port;
			int proxyPort = ProxyProcess.FreePort();
			int localPorts = 10000 + new Random().Next(20000);
			string file = WriteFile("<server>\n" + Entry("ServerHttpListener", "127.0.0.1", proxyPort, 0)
				+ Entry("ServerHttpLookup", null, localPorts, 30) + "</server>\n");
			ServerManager savedManager = ServerManager.BOS_SERVER_OBJ;
			ServerQueue savedQueue = ServerQueue.SERVER_QUEUE_OBJ;
			ServerManager manager = ServerManager.NEW_BOSSERVER_OBJ();
			try
			{
				Assert.True(manager.LoadTcpServer(file, new ServerConfigLoader()).IsValid());
				ServerQueue.NEW_SERVER_QUEUE().Initialize(2, manager.GetServer("ServerHttpLookup"), new HttpProxyWorkflow(), 0);
				manager.StartMatching("ServerHttpListener");

				Assert.Equal("running", AppGlobals.SERVICE_STATE);
				Assert.Equal(proxyPort, AppGlobals.SERVICE_PORT);

				// pool i binds the outbound connections to its own ports: localPorts + 30 * i ...
				for (int i = 0; i < 2; i++)
				{
					using (TcpClient browser = new TcpClient("127.0.0.1", proxyPort))
					{
						browser.ReceiveTimeout = 10000;
						byte[] request = Encoding.ASCII.GetBytes("GET http://127.0.0.1:" + originPort + "/page" + i + " HTTP/1.0\r\nHost: 127.0.0.1:" + originPort + "\r\n\r\n");
						browser.GetStream().Write(request, 0, request.Length);

						Assert.True(origin.Server.Poll(10000000, SelectMode.SelectRead), "no connection reached the origin server");
						using (Socket server = origin.AcceptSocket())
						{
							server.ReceiveTimeout = 10000;
							byte[] buffer = new byte[4096];
							int n = server.Receive(buffer);
							Assert.Contains("/page" + i, Encoding.ASCII.GetString(buffer, 0, n));
							Assert.InRange(((IPEndPoint)server.RemoteEndPoint).Port, localPorts + 30 * i, localPorts + 30 * i + 9);
							server.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 5\r\n\r\nhello"));
							server.Shutdown(SocketShutdown.Both);
						}
						string response = new StreamReader(browser.GetStream(), Encoding.ASCII).ReadToEnd();
						Assert.StartsWith("HTTP/1.0 200 OK", response);
						Assert.EndsWith("hello", response);
					}
				}
				Assert.Contains("listening 127.0.0.1:" + proxyPort, manager.DescribeServers());
			}
			finally
			{
				manager.StopAll();
				origin.Stop();
				File.Delete(file);
				ServerManager.BOS_SERVER_OBJ = savedManager;
				ServerQueue.SERVER_QUEUE_OBJ = savedQueue;
			}
		}

		static byte[] Query(ushort id, string host, ushort type)
		{
			MemoryStream query = new MemoryStream();
			query.Write(new byte[] { (byte)(id >> 8), (byte)id, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 12);
			foreach (string label in host.Split('.'))
			{
				query.WriteByte((byte)label.Length);
				query.Write(Encoding.ASCII.GetBytes(label), 0, label.Length);
			}
			query.Write(new byte[] { 0, (byte)(type >> 8), (byte)type, 0, 1 }, 0, 5);
			return query.ToArray();
		}

		[Fact]
		public void DatagramBecomesADnsRequestThatTheLookupWorkflowAnswers()
		{
			int dnsPort = ProxyProcess.FreeUdpPort();
			int localPorts = 10000 + new Random().Next(20000);
			string serverFile = WriteFile("<server>\n" + Entry("ServerDnsListener", "127.0.0.1", dnsPort, 0)
				+ Entry("ServerDnsLookup", null, localPorts, 30) + "</server>\n");
			string proxyFile = WriteFile("<idndns><idndnsconfig name=\"IdnDns\"><properties><property key=\"serverconfig\" value=\""
				+ serverFile + "\"/><property key=\"inports\" value=\"2\"/></properties></idndnsconfig></idndns>\n");
			ServerQueue savedQueue = ServerQueue.DATAGRAM_QUEUE_OBJ;
			RequestIdPool savedIds = RequestIdPool.REQUEST_ID_POOL;
			DnsProxy proxy = DnsProxy.NEW_IDNDNS_PROXY();
			try
			{
				Assert.True(proxy.Initialize(proxyFile).IsValid());
				proxy.StartListener();
				using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				{
					client.Client.ReceiveTimeout = 10000;
					IPEndPoint server = new IPEndPoint(IPAddress.Loopback, dnsPort);
					IPEndPoint from = null;

					// a question the own resolver does not look up (AAAA): its id and question come back, NOTIMP
					byte[] query = Query(0x1234, "www.example.test", 28);
					client.Send(query, query.Length, server);
					byte[] answer = client.Receive(ref from);
					Assert.Equal(new byte[] { 0x12, 0x34, 0x81, 0x84, 0, 1, 0, 0, 0, 0, 0, 0 }, Sub(answer, 0, 12));
					Assert.Equal(Sub(query, 12, query.Length - 12), Sub(answer, 12, answer.Length - 12));

					// a datagram that is no query: its id comes back with FORMERR
					query = new byte[] { 0xAB, 0xCD, 1, 0, 0, 1 };
					client.Send(query, query.Length, server);
					answer = client.Receive(ref from);
					Assert.Equal(new byte[] { 0xAB, 0xCD, 0x81, 0x81, 0, 0, 0, 0, 0, 0, 0, 0 }, answer);
				}
			}
			finally
			{
				proxy.StopListener();
				File.Delete(serverFile);
				File.Delete(proxyFile);
				ServerQueue.DATAGRAM_QUEUE_OBJ = savedQueue;
				RequestIdPool.REQUEST_ID_POOL = savedIds;
			}
		}

		static byte[] Sub(byte[] data, int start, int length)
		{
			byte[] part = new byte[length];
			Array.Copy(data, start, part, 0, length);
			return part;
		}
	}
}
