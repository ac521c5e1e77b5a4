using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace IdnWebShield.Tests
{
	// the console program (GarlaDor.exe) with the shipped configuration; names resolved from the stand-in root (stubs/dnsroot)
	public class ProxyTests
	{
		[Fact]
		public void ShellAnswersEachCommand()
		{
			using (ProxyProcess proxy = new ProxyProcess(null, false))
			{
				proxy.Command("", "FAILURE: no command inserted!!");
				proxy.Command("restart", "FAILURE: inserted command is not supported!!");
				proxy.Command("stop", "There is no server currently running!");
				proxy.Command("start", "... server has been started");
				proxy.Command("start", "Server is already running!");
				proxy.Command("stop", "... server has been stopped");
				proxy.Command("exit", "The application has been finished.");
				Assert.True(proxy.WaitForExit(20000));
				Assert.Equal(0, proxy.ExitCode);
			}

			// without an argument it looks for its config folder
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarlaDor.exe") + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardInput = true;
			info.WorkingDirectory = Path.GetTempPath();
			Process bare = Process.Start(info);
			bare.StandardInput.Close();
			System.Threading.Tasks.Task<string> said = bare.StandardOutput.ReadToEndAsync();
			bool exited = bare.WaitForExit(60000);
			if (!exited) bare.Kill();
			Assert.True(exited);
			Assert.Contains("Error could not detect application config base!", said.Result);
		}

		[Fact]
		public void ShellPrintsTheNewVersionsTheUpdateServerLists()
		{
			using (StandIn server = new StandIn("updateserver/server.py", "127.0.0.81"))
			using (ProxyProcess proxy = new ProxyProcess(dir => UpdatePageTests.Through(dir, server.Address, server.Port), false))
			{
				for (int i = 0; i < 300 && !proxy.Output.Contains("UPDATE INFO END"); i++) Thread.Sleep(100);
				Assert.Contains("/* 1 new updates have been found", proxy.Output);
				Assert.Contains("IdnWebShield 1.1.0 for the console on unix", proxy.Output);
				Assert.Contains("GET http://127.0.0.80/update/list.xml 200", server.Output);
			}
		}

		[Fact]
		public void PlainHttpIsRelayedWithTheOwnResolverAtDefconOneAndTheSystemsAbove()
		{
			// the DNS cache traced into a file in a folder of its own
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/DnsCacheCtrl.xml",
				File.ReadAllText(dir + "Config/DnsCacheCtrl.xml").Replace("\"tracefile\" value=\"\"", "\"tracefile\" value=\"" + dir + "trace/cache\""))))
			{
				string get = proxy.Get("http://single.idnws:" + origin.Port + "/page?x=1");
				Assert.StartsWith("HTTP/1.0 200 OK", get);
				Assert.Contains("origin saw: GET /page?x=1 HTTP/1.1 body=", get);
				string trace = "";
				for (int i = 0; i < 20 && trace.IndexOf("HOSTNAME: single.idnws", StringComparison.Ordinal) < 0; i++, Thread.Sleep(250))
					try { trace = File.ReadAllText(proxy.Base + "trace/cache.txt"); } catch (IOException) { }
				Assert.Contains("HOSTNAME: single.idnws", trace);
				string post = proxy.Request("POST http://single.idnws:" + origin.Port + "/form HTTP/1.1\r\nHost: single.idnws:" + origin.Port
					+ "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 7\r\nConnection: close\r\n\r\nname=ab");
				Assert.Contains("origin saw: POST /form HTTP/1.1 body=name=ab", post);
			}
			using (OriginServer origin = new OriginServer("127.0.0.1"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/DynamicFlags.xml",
				File.ReadAllText(dir + "Config/DynamicFlags.xml").Replace("\"defcon\" value=\"1\"", "\"defcon\" value=\"4\""))))
			{
				Assert.Contains("origin saw: GET /os HTTP/1.1", proxy.Get("http://localhost:" + origin.Port + "/os"));
				// the system's resolver does not know the stand-in root's names
				Assert.StartsWith("HTTP/1.0 404 Not Found", proxy.Get("http://single.idnws:" + origin.Port + "/"));
			}
			// a connection kept for the next request: an image of another host whose server refuses gets the 500 page, it is
			// not sent to the next address of the host asked before (www.idnws: 127.0.0.10 and .11)
			using (OriginServer first = new OriginServer("127.0.0.10", 0, true))
			using (OriginServer second = new OriginServer("127.0.0.11", first.Port, true))
			using (ProxyProcess proxy = new ProxyProcess())
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, proxy.Port);
				client.ReceiveTimeout = 30000;
				NetworkStream stream = client.GetStream();
				byte[] page = Encoding.ASCII.GetBytes("GET http://www.idnws:" + first.Port + "/page HTTP/1.1\r\nHost: www.idnws:" + first.Port + "\r\n\r\n");
				stream.Write(page, 0, page.Length);
				string answer = "";
				for (int b = 0; !answer.EndsWith("body=") && (b = stream.ReadByte()) >= 0; ) answer += (char)b;
				Assert.Contains("origin saw: GET /page HTTP/1.1", answer);
				byte[] image = Encoding.ASCII.GetBytes(ProxyProcess.GetRequest("http://localhost:" + first.Port + "/pic.jpg"));
				stream.Write(image, 0, image.Length);
				Assert.StartsWith("HTTP/1.0 500 Internal Server Error", ProxyProcess.ReadAll(stream));
			}
		}

		[Fact]
		public void ConnectTunnelCarriesBytesBothWays()
		{
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string answer = Tunnel(proxy.Port, "single.idnws:" + origin.Port, "GET /tunnelled HTTP/1.0\r\n\r\n");
				Assert.StartsWith("HTTP/1.0 200 Connection Established", answer);
				Assert.Contains("origin saw: GET /tunnelled HTTP/1.0", answer);
			}
		}

		// a CONNECT through the proxy; once it is established, the inner request through the tunnel: both answers
		internal static string Tunnel(int proxyPort, string hostPort, string inner)
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, proxyPort);
				client.ReceiveTimeout = 30000;
				NetworkStream stream = client.GetStream();
				byte[] connect = Encoding.ASCII.GetBytes("CONNECT " + hostPort + " HTTP/1.1\r\nHost: " + hostPort + "\r\n\r\n");
				stream.Write(connect, 0, connect.Length);
				string established = "";
				for (int b = 0; !established.EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0; ) established += (char)b;
				if (!established.StartsWith("HTTP/1.0 200")) return established + ProxyProcess.ReadAll(stream);
				byte[] data = Encoding.ASCII.GetBytes(inner);
				stream.Write(data, 0, data.Length);
				return established + ProxyProcess.ReadAll(stream);
			}
		}

		[Fact]
		public void UnknownNameGets404AndRefusedConnection500()
		{
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string notFound = proxy.Get("http://nothere.idnws/x");
				Assert.StartsWith("HTTP/1.0 404 Not Found", notFound);
				Assert.Contains("http://nothere.idnws/x", notFound);
				string refused = proxy.Get("http://single.idnws:" + ProxyProcess.FreePort() + "/");
				Assert.StartsWith("HTTP/1.0 500 Internal Server Error", refused);
				// HTTPS: the tunnel is answered with a redirect whose key the proxy turns into the page
				string redirect = proxy.Request("CONNECT nothere.idnws:443 HTTP/1.1\r\n\r\n");
				string location = redirect.Substring(redirect.IndexOf("Location: ") + 10).Trim();
				Assert.StartsWith("http://www.linkcheck-service.example?httpserrorkey=", location);
				string page = proxy.Request("GET " + location + " HTTP/1.1\r\n\r\n");
				Assert.StartsWith("HTTP/1.0 404 Not Found", page);
				Assert.Contains("connect nothere.idnws:443", page);
			}
		}

		[Fact]
		public void ChangedResponseConfigIsPickedUpWhileRunning()
		{
			using (ProxyProcess proxy = new ProxyProcess())
			{
				File.WriteAllText(proxy.Base + "Config/templates/gone.txt", "reloaded <%recource%>");
				Thread.Sleep(1100);
				proxy.Edit("Config/ProxyResponses.xml", "templates/404.txt", "templates/gone.txt");
				string page = "";
				for (int i = 0; i < 30 && !page.Contains("reloaded"); i++)
				{
					Thread.Sleep(500);
					page = proxy.Get("http://nothere.idnws/y");
				}
				Assert.Contains("reloaded get http://nothere.idnws/y", page);

				// the main config names another response config: the whole config is read again
				File.WriteAllText(proxy.Base + "Config/templates/main.txt", "main config reloaded <%recource%>");
				File.WriteAllText(proxy.Base + "Config/OtherResponses.xml", File.ReadAllText(proxy.Base + "Config/ProxyResponses.xml").Replace("templates/gone.txt", "templates/main.txt"));
				proxy.Edit("Config/WelteDexWebShield.xml", "Config/ProxyResponses.xml", "Config/OtherResponses.xml");
				for (int i = 0; i < 30 && !page.Contains("main config reloaded"); i++)
				{
					Thread.Sleep(500);
					page = proxy.Get("http://nothere.idnws/z");
				}
				Assert.Contains("main config reloaded get http://nothere.idnws/z", page);

				// a reload that fails (no automation config) leaves the proxy answering; one that throws (a number that is none)
				// does not end the watch: the mended file is read
				Thread.Sleep(1100);
				proxy.Edit("Config/WelteDexWebShield.xml", "Config/update/Automation.xml", "Config/update/None.xml");
				Thread.Sleep(5000);
				Assert.Contains("main config reloaded get http://nothere.idnws/v", proxy.Get("http://nothere.idnws/v"));
				proxy.Edit("Config/WelteDexWebShield.xml", "value=\"2000\"", "value=\"2 s\"");
				Thread.Sleep(5000);
				File.WriteAllText(proxy.Base + "Config/WelteDexWebShield.xml", File.ReadAllText(proxy.Base + "Config/WelteDexWebShield.xml")
					.Replace("2 s", "2000").Replace("None.xml", "Automation.xml").Replace("OtherResponses", "ProxyResponses"));
				for (int i = 0; i < 30 && (page.Contains("main config") || !page.Contains("nothere.idnws/u")); i++)
				{
					Thread.Sleep(500);
					try { page = proxy.Get("http://nothere.idnws/u"); } catch (SocketException) { }
				}
				Assert.Contains("reloaded get http://nothere.idnws/u", page);
				Assert.DoesNotContain("main config", page);
			}
		}
	}
}
