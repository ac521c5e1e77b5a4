using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using GarlaDor;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;
using GarlaDor.Http;
using Xunit;

namespace IdnWebShield.Tests
{
	// IdnDns, the program's DNS server (main config key idndns, Config/IdnDns.xml), asked with dig; names from the stand-in root (stubs/dnsroot)
	public class IdnDnsTests
	{
		static int FreeUdpPort()
		{
			using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				return ((IPEndPoint)client.Client.LocalEndPoint).Port;
			}
		}

		// the config copy answers on a free UDP port
		static void UsePort(string configBase, int port)
		{
			string file = configBase + "Config/IdnDnsServer.xml";
			File.WriteAllText(file, File.ReadAllText(file).Replace("value=\"5300\"", "value=\"" + port + "\""));
		}

		// the status of dig's answer and its addresses, sorted ("" without an answer)
		static string Dig(int port, string name)
		{
			ProcessStartInfo info = new ProcessStartInfo("dig", "@127.0.0.1 -p " + port + " +time=5 +tries=1 +noall +comments +answer " + name);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process dig = Process.Start(info);
			string output = dig.StandardOutput.ReadToEnd();
			dig.WaitForExit();
			List<string> said = new List<string>();
			foreach (Match m in Regex.Matches(output, @"\sIN\s+A\s+(\S+)")) said.Add(m.Groups[1].Value);
			said.Sort();
			said.Insert(0, Regex.Match(output, @"status: (\w+)").Groups[1].Value);
			return string.Join(" ", said).Trim();
		}

		[Fact]
		public void DigGetsTheAddressesOfTheStandInZonesAndNxdomainForAMissingName()
		{
			int port = FreeUdpPort();
			using (ProxyProcess proxy = new ProxyProcess(b => UsePort(b, port)))
			{
				Assert.Equal("NOERROR 127.0.0.12", Dig(port, "single.idnws"));
				Assert.Equal("NOERROR 127.0.0.10 127.0.0.11", Dig(port, "www.idnws"));
				Assert.Equal("NXDOMAIN", Dig(port, "nothere.idnws"));
				proxy.Command("stop", "server has been stopped");
				Assert.Equal("", Dig(port, "single.idnws"));
			}
		}

		// the service loaded from the shipped config in this process, so that the root can be made unreachable meanwhile
		[Fact]
		public void SecondLookupIsAnsweredFromTheCacheUntilItsTtlHasRunOut()
		{
			string configBase = Path.Combine(Path.GetTempPath(), "idnws-" + Guid.NewGuid().ToString("N")) + "/";
			ProxyProcess.Copy(Path.Combine(Repo.Root, "003_GarlaDor", "Config"), configBase + "Config");
			File.WriteAllText(configBase + "Config/Server.xml", File.ReadAllText(configBase + "Config/Server.xml").Replace("\"8080\"", "\"" + ProxyProcess.FreePort() + "\""));
			File.WriteAllText(configBase + "Config/DnsCacheCtrl.xml", File.ReadAllText(configBase + "Config/DnsCacheCtrl.xml").Replace("key=\"tracefile\" value=\"\"", "key=\"tracefile\" value=\"Config/cache\""));
			int port = FreeUdpPort();
			UsePort(configBase, port);
			HttpProxyService service = new HttpProxyService();
			AppGlobals.FOLDER_SEPARATOR = '/';	// as the console sets it
			try
			{
				Assert.True(service.LoadConfig(configBase, configBase + "Config/WelteDexWebShield.xml").IsValid());
				service.StartServices();
				Assert.Contains("ServerDnsListener: listening 127.0.0.1:" + port, service.GetServerStatus());
				Assert.Equal("NOERROR 127.0.0.10 127.0.0.11", Dig(port, "www.idnws"));
				Assert.Equal("NOERROR 127.0.0.20", Dig(port, "www.idnttl"));	// TTL 1 s, its delegation too

				DynamicFlagsConfig.GET_Instance().UpdateRootServer("151008639");	// 127.53.0.9: the root does not answer
				Assert.Equal("NOERROR 127.0.0.10 127.0.0.11", Dig(port, "www.idnws"));	// from the cache
				Thread.Sleep(2500);
				Assert.Equal("", Dig(port, "www.idnttl"));	// expired: asked again, no answer without the root
				Assert.Contains("HOSTNAME: www.idnws", File.ReadAllText(configBase + "Config/cache.txt"));
			}
			finally
			{
				service.StopServices();
				DynamicFlagsConfig.GET_Instance().UpdateRootServer("16790911");
				AppGlobals.FOLDER_SEPARATOR = '\\';
				RelativePathResolver.FOLDER_BASE = "";
				RelativePathResolver.FOLDER_FILTER_PREFIX = "";
				Directory.Delete(configBase, true);
			}
		}
	}
}
