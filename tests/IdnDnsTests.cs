using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace IdnWebShield.Tests
{
	// IdnDns, the program's DNS server (main config key idndns, Config/IdnDns.xml), asked with dig; names from the stand-in root (stubs/dnsroot)
	public class IdnDnsTests
	{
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
			using (ProxyProcess proxy = new ProxyProcess())	// the config copy answers on a free UDP port
			{
				int port = proxy.DnsPort;
				Assert.Equal("NOERROR 127.0.0.12", Dig(port, "single.idnws"));
				Assert.Equal("NOERROR 127.0.0.10 127.0.0.11", Dig(port, "www.idnws"));
				Assert.Equal("NXDOMAIN", Dig(port, "nothere.idnws"));
				proxy.Command("stop", "server has been stopped");
				Assert.Equal("", Dig(port, "single.idnws"));
			}
		}
	}
}
