using System;
using System.Net;
using System.Net.Sockets;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Services;

namespace GarlaDor.Dns
{
	/// <summary>
	/// One query a client sent to the IdnDns server: Prepare reads its question, LookupRequest resolves an
	/// A question with the own resolver (DnsResolver) on a thread of its own and answers the client,
	/// ErrorRequest answers with an error code. Both give the lookup id back and leave the RequestRegistry.
	/// </summary>
	public class DnsRequest : ILifecycle
	{
		public const ushort DnsTypeA = 1;
		public const ushort DnsClassIn = 1;
		public const ushort RcodeServerFailure = 2;
		public const ushort RcodeNameError = 3;
		public const ushort RcodeNotImplemented = 4;

		public ushort LookupId = 0;
		public DnsProtocolState ProtocolState = DnsProtocolState.BeforeLookup;
		public ProcessingState Processing = ProcessingState.Waiting;

		public string HostName = "";
		// client and query: the key of the request in the RequestTimeoutList
		public string Message = "";
		public ushort QueryType = 0;
		public ushort QueryClass = 0;

		private byte[] m_arrQuery = new byte[0];
		private int m_nQuestionEnd = 0;
		private Socket m_objSocket = null;
		private EndPoint m_objClient = null;
		private INetServerPool m_objServerPool = null;
		private string m_strLocalAddress = "";
		private ErrorList m_objErrors = null;

		// an empty request: Prepare marks it faulty, ErrorRequest only gives its id back
		public DnsRequest()
		{
		}

		public DnsRequest(byte[] arrQuery, Socket objSocket, EndPoint objClient, INetServerPool objServerPool, string strLocalAddress)
		{
			m_arrQuery = arrQuery;
			m_objSocket = objSocket;
			m_objClient = objClient;
			m_objServerPool = objServerPool;
			m_strLocalAddress = strLocalAddress;
			Message = objClient.ToString() + " " + BitConverter.ToString(arrQuery);
		}

		public bool HasErrors
		{
			get
			{
				return m_objErrors != null && m_objErrors.Count() > 0;
			}
		}

		// reads header and question: a standard query with one question
		public void Prepare()
		{
			try
			{
				DnsMessage objQuery = new DnsMessage(m_arrQuery, m_arrQuery.Length);
				if ((objQuery.m_nFlags & 0xF800) != 0 || m_arrQuery[4] != 0 || m_arrQuery[5] != 1)
				{
					throw new Exception("not a standard query with one question");
				}
				// the question's name uncompressed, at most 255 bytes, then type and class
				byte[] arrName = objQuery.m_objQuestion.GetByteStream();
				m_nQuestionEnd = 12 + arrName.Length + 5;
				if (arrName.Length > 254 || m_nQuestionEnd > m_arrQuery.Length || m_arrQuery[m_nQuestionEnd - 5] != 0)
				{
					throw new Exception("bad question");
				}
				HostName = DnsRecord.LabelsToString(arrName).TrimEnd('.');
				QueryType = objQuery.m_nQuestionType;
				QueryClass = (ushort)((m_arrQuery[m_nQuestionEnd - 2] << 8) | m_arrQuery[m_nQuestionEnd - 1]);
			}
			catch (Exception e)
			{
				m_nQuestionEnd = 0;
				AddError(ErrorCatalog.GetError("ClsProtocolMsg.Load", e.Message));
			}
		}

		// resolves and answers on a thread of its own
		public void LookupRequest()
		{
			IServiceRunner oCtrlProc = new WorkerProcess(this);
			oCtrlProc.Start();
		}

		public void ErrorRequest(ushort rcode)
		{
			SendResponse(rcode, null);
			Finish();
		}

		public void Open()
		{
			ushort rcode = 0;
			DnsRecord objAnswer = null;
			try
			{
				if (QueryType == DnsTypeA && QueryClass == DnsClassIn)
				{
					DnsResolver objResolver = new DnsResolver(m_objServerPool, m_strLocalAddress);
					objAnswer = objResolver.Resolve(HostName);
					if (!objResolver.WasSuccessful() || objAnswer == null)
					{
						objAnswer = null;
						rcode = objResolver.IsNameError() ? RcodeNameError : RcodeServerFailure;
					}
				}
				else
				{
					// the own resolver looks up addresses (A, IN) only
					rcode = RcodeNotImplemented;
				}
			}
			catch (Exception e)
			{
				AddError(ErrorCatalog.GetError("CLookupProcess.StartWorkflow", e.Message + "; " + HostName));
				objAnswer = null;
				rcode = RcodeServerFailure;
			}
			SendResponse(rcode, objAnswer);
			Finish();
		}

		public void Shutdown()
		{
		}

		public string GetName()
		{
			return "IBosLwWorkflow.CResponseProcess." + LookupId.ToString();
		}

		// header (id of the query, QR, RD of the query, RA, rcode), the question, the A records as answers
		private void SendResponse(ushort rcode, DnsRecord objAnswer)
		{
			try
			{
				if (m_objSocket == null || m_objClient == null || m_arrQuery.Length < 2)
				{
					return;
				}
				BinaryBuilder objAnswers = new BinaryBuilder();
				int nAnswers = 0;
				for (DnsRecord objRecord = objAnswer; objRecord != null; objRecord = objRecord.NextRecord)
				{
					if (objRecord.m_nType == DnsTypeA && objRecord.m_btsRdata != null && objRecord.m_btsRdata.Length == 4)
					{
						uint nTtl = objRecord.m_nTTL;
						objAnswers.Append(new byte[] { 0xC0, 0x0C, 0, (byte)DnsTypeA, 0, (byte)DnsClassIn,
							(byte)(nTtl >> 24), (byte)(nTtl >> 16), (byte)(nTtl >> 8), (byte)nTtl, 0, 4 });
						objAnswers.Append(objRecord.m_btsRdata);
						nAnswers++;
					}
				}
				int nQuestions = m_nQuestionEnd > 0 ? 1 : 0;
				byte bRd = m_arrQuery.Length > 2 ? (byte)(m_arrQuery[2] & 0x01) : (byte)0;
				BinaryBuilder objResponse = new BinaryBuilder();
				objResponse.Append(new byte[] { m_arrQuery[0], m_arrQuery[1], (byte)(0x80 | bRd), (byte)(0x80 | (rcode & 0x0F)),
					0, (byte)nQuestions, (byte)(nAnswers >> 8), (byte)nAnswers, 0, 0, 0, 0 });
				if (nQuestions > 0)
				{
					byte[] arrQuestion = new byte[m_nQuestionEnd - 12];
					Array.Copy(m_arrQuery, 12, arrQuestion, 0, arrQuestion.Length);
					objResponse.Append(arrQuestion);
					objResponse.Append(objAnswers.ToBytes());
				}
				byte[] arrResponse = objResponse.ToBytes();
				m_objSocket.SendTo(arrResponse, 0, arrResponse.Length, SocketFlags.None, m_objClient);
			}
			catch (Exception e)
			{
				AddError(ErrorCatalog.GetError("CBosUdpServer.Send", e.Message + "; " + HostName));
			}
		}

		// gives the lookup id back and leaves the registry
		private void Finish()
		{
			RequestIdPool.SYNC_RESET_ID(LookupId);
			RequestRegistry.SYNC_REMOVE(this);
			RequestTimeoutList.SYNC_REMOVE(Message);
		}

		private void AddError(ErrorList objErr)
		{
			if (m_objErrors != null)
			{
				m_objErrors.Add(objErr);
			}
			else
			{
				m_objErrors = new ErrorList(objErr);
			}
		}
	}
}
