/*
 * Sets up and controls the DNS proxy through one static instance that NEW_IDNDNS_PROXY creates and
 * SYNC_INTERRUPT_SERVER locks. Initialize passes the configuration through an XML parser built by
 * CreateConfigBuilder, and reads its settings from the property table that LoadFile stores. It
 * then builds its parts in stages: trace settings and ports, the UDP server manager, the inbound
 * server queue, the message queue and request list, the name server list, and the request id pool.
 * Each stage runs only while the result so far is valid. The listener methods act only once both
 * the server manager and the server queue exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Timers;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Services;
using GarlaDor.Configuration;
using Timer=System.Threading.Timer;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Summary description for DnsProxy.
	/// </summary>
	public class DnsProxy : IXmlDataSetLoader
	{
		public static DnsProxy NEW_IDNDNS_PROXY()
		{
			// Each call replaces the static instance, so later interrupts go to the newest proxy.
			IDNDNS_PROXY_OBJ = new DnsProxy();
			return IDNDNS_PROXY_OBJ;
		}

		public static void SYNC_INTERRUPT_SERVER(string sServerName)
		{
			if (IDNDNS_PROXY_OBJ != null)
			{
				if (sServerName != null )
				{
					// Locking the shared instance serialises interrupts coming from several
					// threads.
					lock(IDNDNS_PROXY_OBJ)
					{
						IDNDNS_PROXY_OBJ.Interrupt(sServerName);
					}
				}
			}
		}
		
		public void Interrupt(string sServerName)
		{
			if (m_oServerManager != null)
			{
				if (sServerName != null )
				{
					m_oServerManager.ResetMatchingServers(sServerName);
				}
			}
		}

		//Startup a service.
		public ResultBase Initialize(string sCommandLine)
		{
			ResultBase objErrLst = new SuccessResult();
			//#1 Parse command line
			objErrLst = ParseXml(sCommandLine, CreateConfigBuilder());

			if (objErrLst.IsValid() == true)
			{
				// A missing or empty trace flag or trace level leaves the default of 0.
				string sStr = m_oProperties.Get(LookupConstants.TraceKey_TRACEING_Flag);

				if (sStr != null)
				{
					if (sStr != "")
					{
						m_nTraceFlag = int.Parse(sStr);
					}
				}

				sStr = m_oProperties.Get(LookupConstants.TraceLevelKey_Global);
				if (sStr != null)
				{
					if (sStr != "")
					{
						m_nTraceLevel = int.Parse(sStr);
					}
				}

				//#2 Create the request list
				m_oRequestList = RequestTimeoutList.NEW_REQUEST_LIST(m_nTraceFlag);

				//#3 Create Server Socket
				string sInports = m_oProperties.Get("inports");
				// Without an "inports" value the queue uses the default of 5.
				if (sInports != "" && sInports != null)
				{
					m_nInPorts = int.Parse(sInports);
				}

				m_oServerManager = new ServerManager();
				string sConfigFile = m_oProperties.Get("serverconfig");
				// This replaces the result, so a failed server load skips every later stage, even
				// though the ports and trace settings were already read.
				objErrLst = m_oServerManager.LoadUdpServer(sConfigFile, new ServerConfigReader());

				sInports = m_oProperties.Get("maxinboundports");
				if (sInports != "" && sInports != null)
				{
					// Without "maxinboundports" the default of 100 is kept.
					m_nMaxInboundPorts = int.Parse(sInports);
				}
			}

			if (objErrLst.IsValid() == true)
			{
				// The server named "ServerDnsLookup" in the loaded config is handed to the inbound
				// queue along with both port counts.
				INetServer lookup = m_oServerManager.GetServer("ServerDnsLookup");
				m_oServerQueue = ServerQueue.NEW_DATAGRAM_QUEUE();
				m_oServerQueue.Initialize(m_nInPorts, lookup, new LookupHandler(), m_nMaxInboundPorts);
			}

			if (objErrLst.IsValid() == true)
			{
				m_oMessageQueue = MessageQueue.NEW_MESSAGE_QUEUE();
				m_oRequestList = RequestTimeoutList.NEW_REQUEST_LIST(m_nTraceFlag);
			}

			if (objErrLst.IsValid() == true)
			{
				NameServerList.GET_Instance();
				// Only the first key containing "dnsserver" in table order is added with true; for
				// keys "dnsserver1" and "dnsserver2", the first gets true and the second false.
				bool isNsFlgSet = false;
				for (int i = 0; i < m_oProperties.Count(); i++)
				{
					string key = m_oProperties.GetKeyAt(i);
					string value = m_oProperties.Get(i);
					if (key.IndexOf("dnsserver") >= 0)
					{
						if (isNsFlgSet == false)
						{
							NameServerList.SYNC_ADD_NS_INFO(value, true);
							isNsFlgSet = true;
						}
						else
						{
							NameServerList.SYNC_ADD_NS_INFO(value, false);
						}
					}
				}
			}

			if (objErrLst.IsValid() == true)
			{
				// The id pool from which DnsLookupWorkflow draws lookup ids is created last, only
				// after every earlier stage succeeds.
				RequestIdPool.NEW_REQUEST_ID_POOL();
			}

			return objErrLst;
		}

		public string GetStatus()
		{
			string sResult = "";
			
			if ( m_oServerManager != null)
			{
				// Gives the server description followed by the queue status, or an empty string
				// before Initialize has built either.
				sResult = m_oServerManager.DescribeServers();
			}
				
			if (m_oServerQueue != null)
			{
				sResult += m_oServerQueue.GetStatus();
			}

			return sResult;
		}

		public void StartListener()
		{
			if (m_oServerManager != null)
			{
				if ( m_oServerQueue != null)
				{
					// Only servers matching "ServerDnsListener" are started, and only after
					// Initialize has created both the manager and the queue.
					m_oServerManager.StartMatching("ServerDnsListener");
				}
			}
		}

		public void StopListener()
		{
			if (m_oServerManager != null)
			{
				if ( m_oServerQueue != null)
				{
					// Unlike StartListener, this stops every managed server, not only the
					// listener.
					m_oServerManager.StopAll();
				}
			}
		}

		// PARSE COMMAND LINE AND
		// SET DEFAULTS     
		public ResultBase ParseXmlString(string sXml, IXmlDataSetLoader objXml2Ds)
		{
			return null;
		}
		public ResultBase ParseXml(string sCommandLine, IXmlDataSetLoader objXml2Ds)
		{
			return objXml2Ds.ParseXml(sCommandLine, this);
		}

		//Init variables
		public void LoadFile(string sConfigName, StringTable oStrColl)
		{
			m_sConfigName = sConfigName;
			m_oProperties = oStrColl;
		}

		//Create xml2ds parse rule
		public static XmlParser CreateConfigBuilder()
		{
			XmlParser objParser = new XmlParser();

			// The parser's rules are the base node "idndns", the key "name" on "idndnsconfig", and
			// key/value pairs from "property" nodes under "properties".
			objParser.AddBaseNode("idndns");
			objParser.AddPrimaryKey("idndnsconfig", "name");
			objParser.AddKeyValueNode("properties","property");

			return objParser;
		}

		//#parameter member
		private StringTable m_oProperties = null;
		private ServerManager m_oServerManager = null;
		private string m_sConfigName= "";

		//-- Trace flag
		private int m_nTraceFlag = 0;
		//-- Trace level
		private int m_nTraceLevel = 0;
		//-- Lookup handler
		private LookupHandler m_oLookupHandler = null;
		//-- MessageQueue
		private MessageQueue m_oMessageQueue = null;
		//User Request List
		private RequestTimeoutList m_oRequestList = null;
		//-- Inbound server queue
		private ServerQueue m_oServerQueue = null;
		/// <summary>
		/// These defaults hold unless the "inports" and "maxinboundports" properties are set.
		/// </summary>
		private int m_nInPorts = 5;
		private int m_nMaxInboundPorts = 100;
		public static DnsProxy IDNDNS_PROXY_OBJ = null;
	}
}//namespace
