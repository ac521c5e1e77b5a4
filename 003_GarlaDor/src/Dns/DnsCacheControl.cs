using System;

using GarlaDor.Common;
using GarlaDor.Services;
using GarlaDor.Configuration;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Control of the DNS cache, configured by the dnscachectrl file: cache life time and purge interval
	/// for DnsCache, and an optional trace file that its worker writes the cache tree into at each interval.
	/// </summary>
	public class DnsCacheControl : IXmlDataSetLoader, ILifecycle
	{
		public static DnsCacheControl DNS_CACHE_CTRL = null;

		IServiceRunner m_oCtrlProc = null;
		bool m_running = false;
		private string m_name = "IBosLwWorkflow.CDnsCacheCtrl";
		private StringTable m_config = null;
		private string m_traceFile = "";

		public DnsCacheControl()
		{
			m_config = new StringTable();
		}

		public static DnsCacheControl GET_Instance()
		{
			if (DNS_CACHE_CTRL == null)
			{
				DNS_CACHE_CTRL = new DnsCacheControl();
			}
			return DNS_CACHE_CTRL;
		}

		public ResultBase Initialize(string configFile)
		{
			ResultBase oError = new SuccessResult();
			if (m_running == false)
			{
				oError = ParseXml(configFile, BuildConfigSchema());
				if (oError.IsValid() == true)
				{
					try
					{
						string strValue = m_config.Get("lifetime");
						if (strValue != null && strValue.Trim() != "")
						{
							DnsCache.CACHE_LIFETIME = Int32.Parse(strValue.Trim());
						}
						strValue = m_config.Get("interval");
						if (strValue != null && strValue.Trim() != "")
						{
							DnsCache.PURGE_INTERVAL = Int32.Parse(strValue.Trim());
						}
						strValue = m_config.Get("tracefile");
						m_traceFile = (strValue == null) ? "" : strValue.Trim();
					}
					catch (Exception e)
					{
						oError = ErrorCatalog.GetError("CDnsCacheCtrl.Initialize", e.Message + " " + configFile);
					}
				}
			}
			return oError;
		}

		public void Start()
		{
			m_oCtrlProc = new WorkerProcess(this);
			m_oCtrlProc.Unregister(m_name);
			m_oCtrlProc.Start();
		}

		public void Stop()
		{
			if (m_oCtrlProc != null)
			{
				if (m_oCtrlProc.IsPaused() == false)
				{
					m_oCtrlProc.Stop();
				}
			}
		}

		public void Open()
		{
			try
			{
				m_running = true;
				while (m_running == true)
				{
					EnterControl();
					IsProcessActive();
					if (m_running == true && m_traceFile != "")
					{
						TraceCache();
					}
					ExitControl();
					m_oCtrlProc.Sleep(DnsCache.PURGE_INTERVAL);
				}
			}
			catch (Exception)
			{
			}
		}

		public void Shutdown()
		{
			EnterControl();
			IsProcessActive();
			m_running = false;
			if (m_oCtrlProc.IsHealthy() == true)
			{
				m_oCtrlProc.Reset();
			}
			ExitControl();
		}

		public string GetName()
		{
			return m_name;
		}

		// node counts, then every node of the cache tree
		private void TraceCache()
		{
			DnsTree objTree = DnsCache.SYNC_GET_TREE();
			if (objTree != null)
			{
				DnsNode objRoot = objTree.GetRoot();
				TraceFileWriter.traceline("DNS CACHE " + DateTime.Now.ToString() + " NODES: " + objRoot.CountDescendants().ToString()
					+ " UNEXPIRED: " + objRoot.CountUnexpired().ToString(), m_traceFile);
				objRoot.TraceTree(m_traceFile);
			}
		}

		private bool IsProcessActive()
		{
			return m_oCtrlProc.IsRegistered(m_name);
		}

		private bool EnterControl()
		{
			return m_oCtrlProc.IsAllowed(m_name);
		}

		private bool ExitControl()
		{
			return m_oCtrlProc.IsBlocked(m_name);
		}

		public XmlParser BuildConfigSchema()
		{
			XmlParser result = new XmlParser();
			result.AddBaseNode("dnscacheconfig");
			result.AddPrimaryKey("dnscache", "name");
			result.AddKeyValueNode("properties", "property");
			return result;
		}

		public ResultBase ParseXmlString(string xmlSource, IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXmlString(xmlSource, this);
		}

		public ResultBase ParseXml(string xmlSource, IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXml(xmlSource, this);
		}

		public void LoadFile(string name, StringTable oStrColl)
		{
			m_name = name;
			m_config = oStrColl;
		}
	}
}
