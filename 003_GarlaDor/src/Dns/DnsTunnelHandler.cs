using System;
using System.Net;
using System.Net.Sockets;

using GarlaDor.Common;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Dns
{
	/// <summary>
	/// UDP side of a lookup: sends the query of the current node to its name server, re-sends it,
	/// takes the response and moves the DnsRequestHandler on until the name is resolved or cannot be.
	/// </summary>
	public class DnsTunnelHandler
	{
		public DnsTunnelHandler()
		{
		}

		public DnsMessage BuildAddressQuery(DnsRequestHandler objHandler)
		{
			DnsNode objNode = objHandler.CurrentNode;
			return new DnsMessage(objHandler.GetId(), objNode.GetHostName2Resolve(), objNode.m_nTargetType2Resolve);
		}

		public void SendToServer(DnsRequestHandler objHandler, DnsMessage objQuery)
		{
			DnsNode objZone = objHandler.CurrentNode.Parent;
			if (!objHandler.CurrentNode.HasIpAddress() && objZone != null && objZone.Parent != null
				&& objHandler.CurrentNode.NsAuthority.FindRdataSuffix(objZone.m_arrHostName2Resolve) >= 0)
			{
				// the zone's name server lies inside it and lost its address (a zone kept beyond its TTL): ask the parent for the zone again, as a fresh lookup does
				objZone.NsAuthority = objZone.Parent.NsAuthority;
				objHandler.CurrentNode = objZone;
				objHandler.SetServerEndPoint();
				objQuery = BuildAddressQuery(objHandler);
			}
			objHandler.m_arrCurrentRequest = objQuery.GetBytes();
			Send(objHandler, objHandler.m_arrCurrentRequest);
		}

		// the last query once more, to the server end point set now; not immediate: the answer timed out
		public void ResendToServer(bool bImmediate, DnsRequestHandler objHandler)
		{
			lock (objHandler)
			{
				if (!bImmediate)
				{
					objHandler.AddTimeoutCount(1);
				}
				if (objHandler.m_arrCurrentRequest != null && !objHandler.closed)
				{
					Send(objHandler, objHandler.m_arrCurrentRequest);
				}
			}
		}

		private void Send(DnsRequestHandler objHandler, byte[] btsRequest)
		{
			Socket objSocket = objHandler.ServerSocket;
			objSocket.SendTo(btsRequest, objHandler.m_objEpServerSide);
			objHandler.AddSentCount(1);
			Receive(objHandler, objSocket);
		}

		private void Receive(DnsRequestHandler objHandler, Socket objSocket)
		{
			EndPoint objEp = new IPEndPoint(IPAddress.Any, 0);
			objSocket.BeginReceiveFrom(objHandler.m_objBufferServer, 0, objHandler.m_objBufferServer.Length, SocketFlags.None, ref objEp,
				new AsyncCallback(OnServerResponse), new object[] { objHandler, objSocket });
		}

		private void OnServerResponse(IAsyncResult objResult)
		{
			object[] arrState = (object[])objResult.AsyncState;
			DnsRequestHandler objHandler = (DnsRequestHandler)arrState[0];
			Socket objSocket = (Socket)arrState[1];
			try
			{
				EndPoint objEp = new IPEndPoint(IPAddress.Any, 0);
				int nLength = objSocket.EndReceiveFrom(objResult, ref objEp);
				lock (objHandler)
				{
					if (objHandler.closed || objSocket != objHandler.ServerSocket)
					{
						return;
					}
					objHandler.AddReceivedCount(1);
					DnsMessage objResponse = new DnsMessage(objHandler.m_objBufferServer, nLength);
					objHandler.m_objEpClientSide = objEp;
					if (!objResponse.IsResponse() || objResponse.m_nId != objHandler.m_nCurrentDnsId
						|| (DynamicFlagsConfig.CHECK_4_AUTH_DNS_RESPONSE_IP && !objHandler.SameAddress()))
					{
						// not the answer to this query: wait on
						objHandler.AddErrorCount(1);
						Receive(objHandler, objSocket);
						return;
					}
					ApplyResponse(objHandler, objResponse);
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception e)
			{
				// a message that cannot be read: the retry loop of the handler sends again
				objHandler.AddErrorCount(1);
				Logger.LOG_Exception(e, objHandler);
			}
		}

		private void ApplyResponse(DnsRequestHandler objHandler, DnsMessage objResponse)
		{
			objHandler.Query = objResponse;
			DnsNode objAsked = objHandler.CurrentNode;
			DnsRecord objAskedAuthority = objAsked.NsAuthority;
			bool blGoOn = objResponse.GetRcode() != DnsMessage.RCODE_NXDOMAIN;
			try
			{
				// no such name, not a part of the host (the address of a name server): on with the next name server
				if (blGoOn ? !objHandler.MoveToMatch() : DnsRecord.FindSuffix(objHandler.HostToResolve.GetByteStream(), objAsked.m_arrHostName2Resolve) < 0)
				{
					blGoOn = objHandler.MoveToParent();
				}
				if (blGoOn)
				{
					objHandler.NavigateNext();
				}
			}
			catch (Exception e)
			{
				Logger.LOG_Exception(e, objHandler);
				blGoOn = false;
			}
			// resolved, aborted, or the answer brought nothing new (no such data): done
			if (blGoOn && !objHandler.CurrentNode.Resolved && !objHandler.Cache.IsAborted()
				&& (objHandler.CurrentNode != objAsked || objHandler.CurrentNode.NsAuthority != objAskedAuthority))
			{
				objHandler.ResolveAndReply();
			}
			else
			{
				Finish(objHandler);
			}
		}

		private void Finish(DnsRequestHandler objHandler)
		{
			objHandler.Running = false;
			objHandler.Waiter.Set();
			objHandler.ReleaseResources();
		}
	}
}
