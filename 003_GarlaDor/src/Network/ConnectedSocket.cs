/*
 * Pairs an accepted socket with an integer tag and with its creation time in DateTime ticks, so
 * the socket's age can be computed from GetCreatedTicks.
 */
using System;
using System.Net.Sockets;

namespace GarlaDor.Network
{
	public class ConnectedSocket
	{
		private Socket m_objSocket;
		private long m_lTime = 0; // creation time
		private int m_iLock = 0;

		private ConnectedSocket()
		{
			this.m_lTime = DateTime.Now.Ticks;
		}

		public ConnectedSocket(Socket objSocket, int i_Lock)
		{
			this.m_lTime = DateTime.Now.Ticks;
			this.m_objSocket = objSocket;
			this.m_iLock = i_Lock;
		}

		public long GetCreatedTicks()
		{
			return this.m_lTime;
		}

		public int GetTag()
		{
			return this.m_iLock;
		}

		public Socket Socket
		{
			get{return this.m_objSocket;}
		}
	}
}
