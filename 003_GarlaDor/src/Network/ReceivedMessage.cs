/*
 * Pairs a received byte buffer with the socket it belongs to.
 */
using System;
using System.Net.Sockets;


namespace GarlaDor.Network
{
	/// <summary>
	/// ReceivedMessage is an encapsulation of bytemessages from and to client
	/// </summary>
	public class ReceivedMessage
	{
		private Byte[] m_bMsg = null;
		private Socket m_objSocket;

		private ReceivedMessage()
		{
		}

		public byte[] Message
		{
			get{return this.m_bMsg;}
		}

		public Socket Socket
		{
			get{return this.m_objSocket;}
		}

		public ReceivedMessage(byte[] buffer, Socket os)
		{
			m_bMsg = buffer;
			m_objSocket = os;
		}

		public bool HasContent()
		{
			bool isAvailable = false;
			// Content needs a non-empty buffer and a socket, so the empty placeholder that
			// ReceivedMessageQueue.Dequeue returns for an empty queue reports false.
			if(m_bMsg != null && m_bMsg.Length > 0 && m_objSocket != null)
			{
				isAvailable = true;
			}
			return isAvailable;
		}

	}
}
