using System;
using System.Text;

using System.Net.Sockets;


using GarlaDor.Common;
using GarlaDor.Http;


namespace GarlaDor.Http
{
	/// <summary>
	///  IdnQueue
	/// </summary>
	public class TrafficCounter
	{
		private string m_sLblEntity      = "";
		private string m_sRmtEntity      = "";
		private int    m_nLblSendCounter = 0;
		private int    m_nRmtSendCounter = 0;
		private int    m_nLblReceiveCounter  = 0;
		private int    m_nRmtReceiveCounter = 0;
		private int    m_nLblConnID       = 0;
		private int    m_nRmtConnID       = 0;
		private int    m_nLblZeroReadCounter = 0;
		private int    m_nRmtZeroReadCounter = 0;
		private int    m_nLblConnMaxPacket= 0;	
		private int    m_nLblZeroReadLimit        = 0;
		private int    m_nRmtZeroReadLimit        = 0;

		private bool   m_bZeroReadCounterIsCalculatedByAddition=true;

		public TrafficCounter(string sLblQueue, int nLblConnID, string sRmtQueue, int nRmtConnID, int nLblConnMaxPacket, bool zeroReadCounterIncludesBothEnds)
		{
			m_nLblConnID = nLblConnID;
			m_nRmtConnID = nRmtConnID;
			m_sLblEntity = sLblQueue;
			m_sRmtEntity = sRmtQueue;
			m_nLblConnMaxPacket  = nLblConnMaxPacket;
			m_bZeroReadCounterIsCalculatedByAddition=zeroReadCounterIncludesBothEnds;
		}

		public TrafficCounter(string sLblQueue, int nLblConnID, string sRmtQueue, int nRmtConnID, int nLblZeroReadLimit, int nRmtZeroReadLimit)
		{
			m_nLblConnID = nLblConnID;
			m_nRmtConnID = nRmtConnID;
			m_sLblEntity = sLblQueue;
			m_sRmtEntity = sRmtQueue;
			m_nLblZeroReadLimit  = nLblZeroReadLimit;
			m_nRmtZeroReadLimit = nRmtZeroReadLimit;
		}

		/// <summary>
		/// adjusts the send counters
		/// </summary>
		/// <param name="nConnID"></param>
		public void Send(int nConnID)
		{
			if (m_nLblConnID == nConnID)
			{
				m_nLblSendCounter++;
				return;
			}

			if (m_nRmtConnID == nConnID)
			{
				m_nRmtSendCounter++;
			}
		}

		/// <summary>
		/// returns a description of the queue
		/// </summary>
		/// <returns></returns>
		public string BuildReport()
		{
			StringBuilder sb = new StringBuilder();
			
			try
			{
				sb.Append("\n"+m_sLblEntity+" sent: "+m_nLblSendCounter+
					" rec: "+m_nLblReceiveCounter+" rec zero: "+m_nLblZeroReadCounter);
				
				sb.Append("\n"+m_sRmtEntity+" sent: "+m_nRmtSendCounter+
					" rec: "+m_nRmtReceiveCounter+" rec zero: "+m_nRmtZeroReadCounter);
			}
			catch (Exception)
			{
			}
			return sb.ToString();
		}

		public void Receive(int nConnID)
		{
			if (m_nLblConnID == nConnID)
			{
				m_nLblReceiveCounter++;
				return;
			}

			if (m_nRmtConnID == nConnID)
			{
				m_nRmtReceiveCounter++;
			}

		}

		public void IncrementZeroReads(int nConnID)
		{
			if (m_nLblConnID == nConnID)
			{
				m_nLblZeroReadCounter++;
				return;
			}

			if (m_nRmtConnID == nConnID)
			{
				m_nRmtZeroReadCounter++;
			}
		}

		public void ResetZeroReads(int nConnID)
		{
			if (m_nLblConnID == nConnID)
			{
				m_nLblZeroReadCounter = 0;
				return;
			}

			if (m_nRmtConnID == nConnID)
			{
				m_nRmtZeroReadCounter = 0;
			}
		}

		public void ResetCounters()
		{
			m_nLblZeroReadCounter=0;
			m_nRmtZeroReadCounter=0;
			m_nLblSendCounter=0;
			m_nRmtSendCounter=0;
			m_nLblReceiveCounter=0;
			m_nRmtReceiveCounter=0;
		}

		/// <summary>
		/// checks and so that all pairs of packets are seen by comm entity
		/// </summary>
		/// <returns></returns>
		public bool IsZeroReadLimitReachedFor(int nConnID)
		{
			bool bRet = false;

			if ((m_nLblReceiveCounter>0)&&
				(m_nRmtReceiveCounter>0)&&
				(m_nLblSendCounter>0)&&
				(m_nRmtSendCounter>0))
			{
				if (m_nLblConnID == nConnID)
				{
					if (m_nLblZeroReadLimit < m_nLblZeroReadCounter)
					{
						bRet = true;
					}
				}
				else if (m_nRmtConnID == nConnID)
				{
					if (m_nRmtZeroReadLimit < m_nRmtZeroReadCounter)
					{
						bRet = true;
					}
				}
			}
			return bRet;
		}

		public bool IsZeroReadLimitReached()
		{
			bool bRet = false;

			if ((m_nLblReceiveCounter>0)&&
				(m_nRmtReceiveCounter>0)&&
				(m_nLblSendCounter>0)&&
				(m_nRmtSendCounter>0)&&
				(m_nLblConnMaxPacket>0))
			{
				//both are ending
				if (m_bZeroReadCounterIsCalculatedByAddition==true)
				{
					if (m_nLblConnMaxPacket < (m_nLblZeroReadCounter+m_nRmtZeroReadCounter))
					{
						bRet = true;
					}
				}
				//only one encpoint connects.. the other one sends still answers.. so right volume only in one direction
				else
				{
					if ((m_nLblConnMaxPacket < m_nLblZeroReadCounter)&&(m_nLblConnMaxPacket < m_nRmtZeroReadCounter))
					{
						bRet = true;
					}
				}
			}
			return bRet;
		}

		private TrafficCounter()
		{
		}
	}
}
