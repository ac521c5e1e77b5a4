using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IdnWebShield.Tests
{
	// GarlaDor.exe as a user starts it: a copy of the shipped Config folder (under a dotted folder) (the proxy on a free port), the console's shell on stdin
	sealed class ProxyProcess : IDisposable
	{
		public readonly string Base;
		public readonly int Port;
		public readonly int DnsPort;	// UDP port of the IdnDns server (Config/IdnDnsServer.xml)
		readonly Process m_process;
		readonly StringBuilder m_output = new StringBuilder();

		public ProxyProcess(Action<string> prepare = null, bool start = true)
		{
			Base = Path.Combine(Path.GetTempPath(), "idn.ws-" + Guid.NewGuid().ToString("N")) + "/";	// a dot in the install folder's path
			Copy(Path.Combine(Repo.Root, "003_GarlaDor", "Config"), Base + "Config");
			Port = FreePort();
			Edit("Config/Server.xml", "value=\"8080\"", "value=\"" + Port + "\"");
			Edit("Config/Server.xml", "value=\"20000\"", "value=\"" + (22000 + new Random().Next(30) * 1000) + "\"");
			DnsPort = FreeUdpPort();
			Edit("Config/IdnDnsServer.xml", "value=\"5300\"", "value=\"" + DnsPort + "\"");
			if (prepare != null) prepare(Base);
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarlaDor.exe") + "\" " + Base + "Config/WelteDexWebShield.xml");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = Base;
			m_process = Process.Start(info);
			m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_output) m_output.Append(e.Data).Append('\n'); };
			m_process.BeginOutputReadLine();
			if (!start) return;
			try { Command("start", "server has been started"); }
			catch (Exception) { Dispose(); throw; }
		}

		public static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		public void Edit(string file, string from, string to)
		{
			File.WriteAllText(Base + file, File.ReadAllText(Base + file).Replace(from, to));
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static int FreeUdpPort()
		{
			using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) return ((IPEndPoint)client.Client.LocalEndPoint).Port;
		}

		public string Output { get { lock (m_output) return m_output.ToString(); } }

		// sends a shell command, waits for the text it should print, gives back what was printed since
		public string Command(string command, string expect)
		{
			int from = Output.Length;
			m_process.StandardInput.WriteLine(command);
			m_process.StandardInput.Flush();
			for (int i = 0; i < 600 && Output.IndexOf(expect, from, StringComparison.Ordinal) < 0; i++) Thread.Sleep(100);
			string said = Output.Substring(from);
			if (said.IndexOf(expect, StringComparison.Ordinal) < 0) throw new Exception("no '" + expect + "' after '" + command + "':\n" + Output);
			return said;
		}

		public bool WaitForExit(int ms) { return m_process.WaitForExit(ms); }
		public int ExitCode { get { return m_process.ExitCode; } }

		// one request through the proxy, the answer up to the end of the connection
		public string Request(string raw)
		{
			return Send(Port, raw);
		}

		public string Get(string url)
		{
			return Request(GetRequest(url));
		}

		public static string GetRequest(string url)
		{
			return "GET " + url + " HTTP/1.1\r\nHost: " + new Uri(url).Authority + "\r\nConnection: close\r\n\r\n";
		}

		public static string Send(int port, string raw, string ip = "127.0.0.1")
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Parse(ip), port);
				client.ReceiveTimeout = 30000;
				NetworkStream stream = client.GetStream();
				byte[] data = Encoding.UTF8.GetBytes(raw);
				stream.Write(data, 0, data.Length);
				return ReadAll(stream);
			}
		}

		public static string ReadAll(Stream stream)
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[8192];
			int n;
			try { while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) all.Write(buffer, 0, n); }
			catch (IOException) { }
			return Encoding.UTF8.GetString(all.ToArray());
		}

		public void Dispose()
		{
			try
			{
				if (!m_process.HasExited)
				{
					m_process.StandardInput.WriteLine("exit");
					m_process.StandardInput.Flush();
					if (!m_process.WaitForExit(30000)) m_process.Kill();
				}
				m_process.WaitForExit(10000);
			}
			catch (Exception) { }
			try { Directory.Delete(Base, true); }
			catch (Exception) { }
		}
	}

	// an origin server: answers each request with what it saw (keepAlive: HTTP/1.1 with a length, the connection kept for the next)
	sealed class OriginServer : IDisposable
	{
		public readonly int Port;
		readonly TcpListener m_listener;
		readonly bool m_keepAlive;

		public OriginServer(string ip, int port = 0, bool keepAlive = false)
		{
			m_keepAlive = keepAlive;
			m_listener = new TcpListener(IPAddress.Parse(ip), port);
			m_listener.Start();
			Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
			new Thread(Serve) { IsBackground = true }.Start();
		}

		void Serve()
		{
			try
			{
				while (true)
				{
					TcpClient client = m_listener.AcceptTcpClient();
					new Thread(() => Answer(client, m_keepAlive)) { IsBackground = true }.Start();
				}
			}
			catch (Exception) { }
		}

		static void Answer(TcpClient client, bool keepAlive)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				do
				{
					string head = "";
					while (!head.EndsWith("\r\n\r\n"))
					{
						int b = stream.ReadByte();
						if (b < 0) return;
						head += (char)b;
					}
					int length = 0;
					foreach (string line in head.Split('\n'))
						if (line.ToLower().StartsWith("content-length:")) length = int.Parse(line.Substring(15).Trim());
					byte[] body = new byte[length];
					for (int read = 0; read < length; ) read += stream.Read(body, read, length - read);
					string text = "origin saw: " + head.Substring(0, head.IndexOf('\r')) + " body=" + Encoding.UTF8.GetString(body);
					byte[] answer = Encoding.UTF8.GetBytes((keepAlive ? "HTTP/1.1 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(text) : "HTTP/1.0 200 OK\r\nConnection: close")
						+ "\r\nContent-Type: text/plain\r\n\r\n" + text);
					stream.Write(answer, 0, answer.Length);
				} while (keepAlive);
			}
		}

		public void Dispose() { m_listener.Stop(); }
	}
}
