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
			DnsMessage objQuery = new DnsMessage(objHandler.GetId(), objNode.GetHostName2Resolve(), objNode.m_nTargetType2Resolve);
			objHandler.m_arrCurrentRequest = objQuery.GetBytes();
			return objQuery;
		}

		public void SendToServer(DnsRequestHandler objHandler, DnsMessage objQuery)
		{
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

		// answer for the client of the DNS server (server mode: ClientSocket, m_objEpClientSide and the client's query in m_objCurrentBufferCl)
		public void SendToClient(DnsRequestHandler objHandler)
		{
			byte[] btsQuery = objHandler.m_objCurrentBufferCl;
			int nEnd = 12;
			while (btsQuery[nEnd] != 0)
			{
				nEnd += btsQuery[nEnd] + 1;
			}
			nEnd += 5;
			ushort nType = (ushort)((btsQuery[nEnd - 4] << 8) | btsQuery[nEnd - 3]);
			BinaryBuilder objAnswers = new BinaryBuilder();
			int nCount = 0;
			int nRcode = 2;
			DnsNode objNode = objHandler.CurrentNode;
			if (objNode != null && objNode.Resolved)
			{
				nRcode = 0;
				for (DnsRecord objRR = objNode.ResolvedTarget; objRR != null && nCount < 32; objRR = objRR.zx365)
				{
					if (objRR.m_nType == nType)
					{
						byte[] btsData = (objRR.zx1564 == null) ? objRR.m_btsRdata : Terminate(objRR.zx1564.GetByteStream());
						objAnswers.Append(new byte[] { 0xC0, 12, (byte)(nType >> 8), (byte)nType, 0, 1,
							(byte)(objRR.m_nTTL >> 24), (byte)(objRR.m_nTTL >> 16), (byte)(objRR.m_nTTL >> 8), (byte)objRR.m_nTTL,
							(byte)(btsData.Length >> 8), (byte)btsData.Length });
						objAnswers.Append(btsData);
						nCount++;
					}
				}
			}
			else if (objHandler.Query != null && objHandler.Query.GetRcode() == DnsMessage.RCODE_NXDOMAIN)
			{
				nRcode = DnsMessage.RCODE_NXDOMAIN;
			}
			byte[] btsHeader = new byte[nEnd];
			Array.Copy(btsQuery, 0, btsHeader, 0, nEnd);
			btsHeader[2] = (byte)(0x80 | (btsQuery[2] & 0x79));
			btsHeader[3] = (byte)(0x80 | nRcode);
			btsHeader[4] = 0;
			btsHeader[5] = 1;
			btsHeader[6] = (byte)(nCount >> 8);
			btsHeader[7] = (byte)nCount;
			Array.Clear(btsHeader, 8, 4);
			BinaryBuilder objReply = new BinaryBuilder();
			objReply.Append(btsHeader);
			objReply.Append(objAnswers.ToBytes());
			objHandler.ClientSocket.SendTo(objReply.ToBytes(), objHandler.m_objEpClientSide);
		}

		private void Send(DnsRequestHandler objHandler, byte[] btsRequest)
		{
			Socket objSocket = objHandler.ServerSocket;
			objSocket.SendTo(btsRequest, objHandler.m_objEpServerSide);
			objHandler.RequestSent = true;
			objHandler.ResponseReceived = false;
			objHandler.requestStartTicks = DateTime.Now.Ticks;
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
					objHandler.responseTicks = DateTime.Now.Ticks;
					objHandler.AddReceivedCount(1);
					DnsMessage objResponse = new DnsMessage(objHandler.m_objBufferServer, nLength);
					if (!objResponse.IsResponse() || objResponse.m_nId != objHandler.m_nCurrentDnsId
						|| (DynamicFlagsConfig.CHECK_4_AUTH_DNS_RESPONSE_IP
							&& !((IPEndPoint)objEp).Address.Equals(((IPEndPoint)objHandler.m_objEpServerSide).Address)))
					{
						// not the answer to this query: wait on
						objHandler.AddErrorCount(1);
						Receive(objHandler, objSocket);
						return;
					}
					objHandler.ResponseReceived = true;
					objHandler.totalTicks += objHandler.responseTicks - objHandler.requestStartTicks;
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
				if (blGoOn && !objHandler.MoveToMatch())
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
			objHandler.Resolving = false;
			objHandler.Waiter.Set();
			try
			{
				if (objHandler.ClientSocket != null && objHandler.m_objEpClientSide != null)
				{
					SendToClient(objHandler);
				}
			}
			catch (Exception e)
			{
				Logger.LOG_Exception(e, objHandler);
			}
			objHandler.ReleaseResources();
		}

		private static byte[] Terminate(byte[] btsName)
		{
			byte[] btsRet = new byte[btsName.Length + 1];
			Array.Copy(btsName, btsRet, btsName.Length);
			return btsRet;
		}
	}
}
