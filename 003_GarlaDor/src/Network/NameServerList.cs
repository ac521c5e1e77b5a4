using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceProcess;

namespace GarlaDor.Network
{
	/// <summary>
	/// This class provides a list of nameserver(s) to communicate with to DNS-QUERY thread.
	/// Function Count() returns total number of nameservers provided.
	/// Function GetActiveServer() returns the IP of the active nameserver.
	/// </summary>
	public class NameServerList
	{
		public NameServerList()
		{
			// The seed is the current millisecond, so only 1000 different sequences are possible,
			// and two instances seeded in the same millisecond produce the same picks.
			m_objRandom = new Random(DateTime.Now.Millisecond);
		}

		private bool m_bRandom=false;
		private int m_iRandomDnsSpan = 4;
		private int m_iDnsCount = 0;
		private int m_iActiveNS=0;
		private int m_iCount=0;
		public IPAddress[] m_objDnsList=null;
		private Random m_objRandom=null;
		
		public static  NameServerList NAMESERVER_INFO=null;

		/// <summary>
		/// Requires NAMESERVER_INFO to be set already, otherwise the call throws.
		/// </summary>
		public static void SET_DNS_RANDOM(bool setRandom, int randomDnsSpan)
		{
			NameServerList.NAMESERVER_INFO.m_bRandom = setRandom;
			NameServerList.NAMESERVER_INFO.m_iRandomDnsSpan = randomDnsSpan;
		}

		public static bool GET_DNS_RANDOM()
		{
			return NameServerList.NAMESERVER_INFO.m_bRandom;
		}

		/// <summary>
		/// The shared instance is replaced only by a non-null list that has already been sized, so
		/// that Count() &gt; 0. Otherwise the current one stays.
		/// </summary>
		public static void SET_Instance(NameServerList objNewNameserverInfo)
		{
			if(null != objNewNameserverInfo)
			{
				if(objNewNameserverInfo.Count() > 0)
				{
					NameServerList.NAMESERVER_INFO = objNewNameserverInfo;
				}
			}
		}
		public static NameServerList GET_Instance()
		{
			if(null == NameServerList.NAMESERVER_INFO)
			{
				NameServerList.NAMESERVER_INFO = new NameServerList();
			}
			return NameServerList.NAMESERVER_INFO;
		}

		public static void SYNC_ADD_NS_INFO(string ip, bool isActive)
		{
			// add a nameserver to nameserver list
			if(null != NameServerList.NAMESERVER_INFO)
			{
				lock(NameServerList.NAMESERVER_INFO)
				{
					NameServerList.NAMESERVER_INFO.Add(ip, isActive);
				}
			}
		}

		/// <summary>
		/// Reads without taking the lock that Add and failover take.
		/// </summary>
		public static IPAddress SYNC_GET_ACTIVENS()
		{
			// return current active nameserver to query
			IPAddress ip = null;
			if(null != NameServerList.NAMESERVER_INFO)
			{
				ip = NameServerList.NAMESERVER_INFO.GetActiveServer();
			}
			return ip;
		}

		public static void SYNC_FAILED_ACTIVENS()
		{
			if(null != NameServerList.NAMESERVER_INFO)
			{
				lock(NameServerList.NAMESERVER_INFO)
				{
					NameServerList.NAMESERVER_INFO.AdvanceActiveServer();
				}
			}
		}

		public static int COUNT_NS()
		{
			int count = 0;
			if(null != NameServerList.NAMESERVER_INFO)
			{
				count = NameServerList.NAMESERVER_INFO.Count();
			}
			return count;
		}

		
		/// <summary>
		/// Resize must be called first. Slots are filled in order, and once the last slot is
		/// reached the counter stays there, so a size 2 list given three adds keeps the third
		/// address in slot 1. When several entries are flagged active, the last one flagged wins.
		/// </summary>
		public void Add(string ip, bool isActive)
		{
			// add a nameserver to nameserver list
			this.m_objDnsList[m_iDnsCount] = IPAddress.Parse(ip);
			if(isActive)
			{
				this.m_iActiveNS = this.m_iDnsCount;
			}
			// remain last nameserver
			if(m_iDnsCount+1 >= m_objDnsList.Length)
				return;
			// next nameserver
			m_iDnsCount++;
			return;
		}

		/// <summary>
		/// In order mode the index wraps after the last slot, so 3 slots go 0, 1, 2, 0. In random
		/// mode the index comes from 0 to m_iRandomDnsSpan-1, independent of the list length.
		/// </summary>
		public void AdvanceActiveServer()
		{
			if(this.m_bRandom)
			{
				this.m_iActiveNS = NextRandomIndex();
			}
			else
			{
				if(this.m_iActiveNS+1 < this.m_objDnsList.Length)
				{
					// switch to next nameserver
					this.m_iActiveNS++;
				}
				else
				{
					// go back to first nameserver
					this.m_iActiveNS = 0;
				}
			}			
			return;
		}

		/// <summary>
		/// Discards all entries. The active index is kept as it was.
		/// </summary>
		public void Resize(int Size)
		{
			// reset and initalize memory for nameserver list
			// provide size of memory
			this.m_iDnsCount = 0;
			this.m_iCount = Size;
			this.m_objDnsList = new IPAddress[Size];
		}

		/// <summary>
		/// Counts allocated slots, not the servers actually added.
		/// </summary>
		public int Count()
		{
			// get number of nameservers
			return this.m_objDnsList.Length;
		}

		public IPAddress GetActiveServer()
		{
			// return IP-Address of active nameserver
			return this.m_objDnsList[this.m_iActiveNS];
		}

		/// <summary>
		/// Random.Next(n) returns 0..n-1. A negative span makes Next throw, and the catch then
		/// yields 0.
		/// </summary>
		public int NextRandomIndex()
		{
			int iRandom = 0;
			try
			{
				if(null != this.m_objRandom)
				{
					iRandom = (ushort)this.m_objRandom.Next(this.m_iRandomDnsSpan);
				}
			}
			catch(Exception)
			{
			}
			return iRandom;
		}
	}
}
