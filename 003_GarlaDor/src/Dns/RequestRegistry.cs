using System;
using System.Collections;
using GarlaDor.Network;

namespace GarlaDor.Dns
{
	/// <summary>
	/// The client queries of the IdnDns server with their states. ServerConfigReader adds them and wakes the lookup
	/// workflow (DnsLookupWorkflow, started with the first query), which takes one, oldest first, each time it is woken.
	/// </summary>
	public class RequestRegistry
	{
		private static ArrayList REQUESTS = new ArrayList();
		private static DnsLookupWorkflow LOOKUP_WFL = null;

		// adds a query ready for its lookup
		public static void SYNC_ADD_REQUEST(DnsRequest objRequest)
		{
			lock (REQUESTS)
			{
				objRequest.ProtocolState = DnsProtocolState.DnsReadyLookup;
				objRequest.Processing = ProcessingState.Waiting;
				REQUESTS.Add(objRequest);
			}
		}

		// starts the lookup workflow with the first query, wakes it for the next ones
		public static void SYNC_WAKE_LOOKUP(string strConfigName, INetServer objLookupServer)
		{
			lock (REQUESTS)
			{
				if (LOOKUP_WFL == null)
				{
					LOOKUP_WFL = new DnsLookupWorkflow(strConfigName, objLookupServer);
					LOOKUP_WFL.Start();
				}
				else
				{
					LOOKUP_WFL.Yield();
				}
			}
		}

		public static bool SYNC_IS_WAITING(DnsRequest objRequest)
		{
			lock (REQUESTS)
			{
				return objRequest.ProtocolState == DnsProtocolState.DnsReadyLookup && objRequest.Processing == ProcessingState.Waiting;
			}
		}

		// the oldest query waiting for its lookup, now processing; an empty request if there is none
		public static DnsRequest SYNC_GET_REQUEST_4_LOOKUP()
		{
			DnsRequest objResult = null;
			lock (REQUESTS)
			{
				for (int i = 0; i < REQUESTS.Count && objResult == null; i++)
				{
					DnsRequest objRequest = (DnsRequest)REQUESTS[i];
					if (objRequest.ProtocolState == DnsProtocolState.DnsReadyLookup && objRequest.Processing == ProcessingState.Waiting)
					{
						objRequest.Processing = ProcessingState.Processing;
						objResult = objRequest;
					}
				}
			}
			if (objResult == null)
			{
				objResult = new DnsRequest();
			}
			return objResult;
		}

		public static void SYNC_REQUEST_STATE(DnsRequest objRequest, DnsProtocolState eState, ProcessingState eProcessing)
		{
			lock (REQUESTS)
			{
				objRequest.ProtocolState = eState;
				objRequest.Processing = eProcessing;
			}
		}

		public static void SYNC_REQUEST_STATE(DnsRequest objRequest, DnsProtocolState eState)
		{
			lock (REQUESTS)
			{
				objRequest.ProtocolState = eState;
			}
		}

		public static void SYNC_REMOVE(DnsRequest objRequest)
		{
			lock (REQUESTS)
			{
				REQUESTS.Remove(objRequest);
			}
		}
	}
}
