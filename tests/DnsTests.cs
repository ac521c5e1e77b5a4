using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GarlaDor.Dns;
using GarlaDor.DynamicConfig;
using GarlaDor.Http;
using Xunit;

namespace IdnWebShield.Tests
{
	// The program's own iterative resolver against the stand-in root stubs/dnsroot (nsd on 127.53.0.1 and 127.53.0.2,
	// started by .ci/run or stubs/dnsroot/start.sh): root.zone delegates idnws. and idnttl. to 127.53.0.2.
	public class DnsTests
	{
		const string StandInRoot = "16790911";	// 127.53.0.1 as new IPAddress(long) takes it
		const string DeadRoot = "151008639";	// 127.53.0.9, nothing listens there

		// the root list as the program sets it: dynamic flag rootserver
		static void UseRoot(string rootServers)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<dynamicflags><dynamicflag name=\"flags\"><properties><property key=\"rootserver\" value=\""
				+ rootServers + "\"/></properties></dynamicflag></dynamicflags>");
			Assert.True(DynamicFlagsConfig.GET_Instance().LoadDynamicFlags(file).IsValid());
			File.Delete(file);
		}

		static string[] Addresses(DnsRecord record)
		{
			List<string> list = new List<string>();
			for (; record != null && record.m_nType == record.m_nDnsTypeA; record = record.NextRecord)
			{
				list.Add(new IPAddress(BitConverter.ToUInt32(record.m_btsRdata, 0)).ToString());
			}
			list.Sort();
			return list.ToArray();
		}

		[Fact]
		public void ResolverFollowsReferralsCanonicalNamesAndOtherNameServers()
		{
			UseRoot(StandInRoot);
			DnsCache.DNS_CACHE = null;
			DnsResolver resolver = new DnsResolver(null, "");	// as ProxyConnection makes it
			resolver.SetTimeout(10);

			Assert.Equal(new[] { "127.0.0.10", "127.0.0.11" }, Addresses(resolver.Resolve("www.idnws")));
			Assert.True(resolver.WasSuccessful());
			Assert.Equal(new[] { "127.0.0.12" }, Addresses(resolver.Resolve("alias.idnws")));
			// canonical name outside the zone: the lookup starts again from the root
			Assert.Equal(new[] { "127.53.0.1" }, Addresses(resolver.Resolve("ext.idnws")));

			// delegation without glue: the name server's address is looked up first
			Assert.Equal(new[] { "127.0.0.30" }, Addresses(resolver.Resolve("www.idnx")));
			// one of the two name servers never answers: the lookup moves on to the other one
			Assert.Equal(new[] { "127.0.0.40" }, Addresses(resolver.Resolve("www.idnd")));
			// the first name server has no address (its lookup ends in NXDOMAIN): the lookup moves on to the other one
			Assert.Equal(new[] { "127.0.0.50" }, Addresses(resolver.Resolve("www.idnsub")));

			Assert.Null(resolver.Resolve("nothere.idnws"));
			Assert.False(resolver.WasSuccessful());
			Assert.Null(resolver.Resolve("www.nosuchtld"));
			Assert.False(resolver.WasSuccessful());
		}

		[Fact]
		public void CacheAnswersWithoutTheRootUntilTheRecordsExpire()
		{
			// the shipped cache control (its purge interval lets a TTL of 1 s run out in time), with a trace file
			string dir = InstallerTests.TempDir();
			string ctrl = Path.Combine(dir, "DnsCacheCtrl.xml");
			File.WriteAllText(ctrl, File.ReadAllText(Path.Combine(Repo.Root, "003_GarlaDor", "Config", "DnsCacheCtrl.xml"))
				.Replace("key=\"tracefile\" value=\"\"", "key=\"tracefile\" value=\"" + Path.Combine(dir, "cache") + "\""));
			UseRoot(StandInRoot);
			DnsCache cache = DnsCache.NEW_DNS_CACHE_OBJ();
			DnsCacheControl control = new DnsCacheControl();
			try
			{
				Assert.True(control.Initialize(ctrl).IsValid());
				cache.Start();
				control.Start();
				DnsResolver resolver = new DnsResolver(new HttpProxyWorkflow(), "127.0.0.1");	// as LinkCheckPage makes it
				resolver.SetTimeout(3);
				Assert.Equal(new[] { "127.0.0.10", "127.0.0.11" }, Addresses(resolver.Resolve("www.idnws")));
				Assert.Equal(new[] { "127.0.0.20" }, Addresses(resolver.Resolve("www.idnttl")));	// TTL 1 s, delegation too

				UseRoot(DeadRoot);
				Assert.Equal(new[] { "127.0.0.10", "127.0.0.11" }, Addresses(resolver.Resolve("www.idnws")));
				Assert.True(resolver.WasSuccessful());

				for (int i = 0; i < 20 && resolver.Resolve("www.idnttl") != null; i++) Thread.Sleep(500);
				Assert.Null(resolver.Resolve("www.idnttl"));
				Assert.False(resolver.WasSuccessful());
				Assert.Equal(new[] { "127.0.0.10", "127.0.0.11" }, Addresses(resolver.Resolve("www.idnws")));
				// the cache tree dumped into the trace file at each interval
				string trace = "";
				for (int i = 0; i < 40 && trace.IndexOf("HOSTNAME: www.idnws", StringComparison.Ordinal) < 0; i++, Thread.Sleep(250))
					try { trace = File.ReadAllText(Path.Combine(dir, "cache.txt")); } catch (IOException) { }
				Assert.Contains("HOSTNAME: www.idnws", trace);

				UseRoot(StandInRoot);
				Assert.Equal(new[] { "127.0.0.20" }, Addresses(resolver.Resolve("www.idnttl")));

				// lifetime 2 s, a new cache: the top-level zone outlives its TTL (DnsNode.ExpireMatching), the expired address of its
				// name server is dropped; the lookup asks the root again for the zone's name servers
				File.WriteAllText(ctrl, File.ReadAllText(ctrl).Replace("<property key=\"interval\"", "<property key=\"lifetime\" value=\"2\"/><property key=\"interval\""));
				Assert.True(new DnsCacheControl().Initialize(ctrl).IsValid());
				DnsCache.SYNC_STOP();
				DnsCache.NEW_DNS_CACHE_OBJ().Start();
				Assert.Equal(new[] { "127.0.0.20" }, Addresses(resolver.Resolve("www.idnttl")));
				Thread.Sleep(3000);
				Assert.Equal(new[] { "127.0.0.20" }, Addresses(resolver.Resolve("www.idnttl")));
				Thread.Sleep(3000);
				UseRoot(DeadRoot);
				Assert.Null(resolver.Resolve("www.idnttl"));
			}
			finally
			{
				control.Stop();
				DnsCache.SYNC_STOP();
				DnsCache.DNS_CACHE = null;
				DnsCache.PURGE_INTERVAL = 60000;
				DnsCache.CACHE_LIFETIME = 0;
				UseRoot(StandInRoot);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void IdnLabelsConvertBothWays()
		{
			IdnConverter converter = new IdnConverter();
			byte[] label = Encoding.UTF8.GetBytes("\u0430pple");	// Cyrillic а
			byte[] requested = converter.process_requested_lable(0, label, (uint)label.Length);
			Assert.Equal("xn--pple-43d", Encoding.ASCII.GetString(converter.process_idn(requested)));
			Assert.Equal("\u0430pple", Encoding.Unicode.GetString(converter.process_ace(Encoding.ASCII.GetBytes("pple-43d"))));
			Assert.Equal("apple", Encoding.ASCII.GetString(converter.process_idn(Encoding.ASCII.GetBytes("apple"))));
			byte[] upper = Encoding.UTF8.GetBytes("B\u00dcCHER");
			Assert.Equal("b\u00fccher", converter.GetLabelString(converter.process_requested_lable(0, upper, (uint)upper.Length)));
		}

		[Fact]
		public void ResolverComparesWithTheHostsFile()
		{
			string dir = Path.Combine(Path.GetTempPath(), "idnws-hosts-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string hosts = Path.Combine(dir, "hosts");
			File.WriteAllText(hosts, "# test hosts file\n127.0.0.12\tsingle.idnws\n127.0.0.99 alias.idnws\n");
			string ctrl = Path.Combine(dir, "HostsCtrl.xml");
			File.WriteAllText(ctrl, "<hostsconfig><hosts name=\"h\"><properties><property key=\"source\" value=\"" + hosts
				+ "\"/></properties></hosts></hostsconfig>");
			HostsController old = HostsController.Hosts_CTRL;
			HostsController controller = new HostsController();
			HostsController.Hosts_CTRL = controller;
			try
			{
				Assert.True(controller.Initialize(ctrl).IsValid());
				controller.Start();
				for (int i = 0; i < 50 && !controller.ContainsAccessHost("single.idnws"); i++) Thread.Sleep(100);

				UseRoot(StandInRoot);
				DnsCache.DNS_CACHE = null;
				DnsResolver resolver = new DnsResolver(null, "");
				resolver.SetTimeout(5);
				// what ProxyConnection.ResolveHost compares: the hosts file's address against the first A record
				foreach (string[] c in new[] { new[] { "single.idnws", "True", "False" }, new[] { "alias.idnws", "True", "True" }, new[] { "www.idnws", "False", "False" } })
				{
					DnsRecord answer = resolver.Resolve(c[0]);
					Assert.True(resolver.WasSuccessful());
					resolver.CheckHostsFile();
					Assert.Equal(c[1], resolver.HasHostsEntry().ToString());
					string resolved = new IPAddress(BitConverter.ToUInt32(answer.m_btsRdata, 0)).ToString();
					Assert.Equal(c[2], (resolver.HasHostsEntry() && controller.GetAccessHostValue(c[0]) != resolved).ToString());
				}
			}
			finally
			{
				controller.Stop();
				HostsController.Hosts_CTRL = old;
				Directory.Delete(dir, true);
			}
		}
	}
}
