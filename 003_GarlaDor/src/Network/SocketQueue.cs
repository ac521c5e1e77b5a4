/*
 * Buffers accepted sockets, wrapped as ConnectedSocket, in a FIFO queue that is optionally
 * bounded. A static shared instance is created or replaced by NEW_SOCKET_QUEUE, and the SYNC
 * methods lock it around each call. Unlike ReceivedMessageQueue, an empty queue yields null.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace GarlaDor.Network
{
	public class SocketQueue
	{
		private Queue m_oQueue;
		private int max_size = 0;

		public SocketQueue()
		{
			// no size specified -> infinite number of buffer elements
			m_oQueue = new Queue();
		}

		public SocketQueue(int maxsize)
		{
			// init Queue for buffering of sockets
			m_oQueue = new Queue();
			max_size = maxsize;
		}

		public static SocketQueue SOCKET_QUEUE_OBJ = null;
		public static void NEW_SOCKET_QUEUE(int ms)
		{
			SocketQueue.SOCKET_QUEUE_OBJ = new SocketQueue(ms);
		}

		public static void NEW_SOCKET_QUEUE()
		{
			SocketQueue.SOCKET_QUEUE_OBJ = new SocketQueue();
		}
		public static void SYNC_ENQUEUE(ConnectedSocket oSocket)
		{
			if(SocketQueue.SOCKET_QUEUE_OBJ != null && oSocket != null)
			{
				lock(SOCKET_QUEUE_OBJ)
				{
					SocketQueue.SOCKET_QUEUE_OBJ.Enqueue(oSocket);
				}
			}
		}

		public static ConnectedSocket SYNC_DEQUEUE()
		{
			ConnectedSocket oSocket = null;
			// Returns null when the shared queue does not exist or is empty.
			if(SocketQueue.SOCKET_QUEUE_OBJ != null)
			{
				lock(SocketQueue.SOCKET_QUEUE_OBJ)
				{
					oSocket = SocketQueue.SOCKET_QUEUE_OBJ.Dequeue();
				}
			}
			return oSocket;
		}

		public static int SYNC_COUNT()
		{
			int count = 0;
			if(SocketQueue.SOCKET_QUEUE_OBJ != null)
			{
				// Takes the lock on the shared instance; Length then takes its own lock on the
				// inner Queue.
				lock(SocketQueue.SOCKET_QUEUE_OBJ)
				{
					count = SocketQueue.SOCKET_QUEUE_OBJ.Length();
				}
			}
			return count;
		}
		public void Enqueue(ConnectedSocket oSocket)
		{
			// With a positive limit, a socket that arrives at a full queue is closed at once
			// rather than kept; a limit of zero or below means the queue is unbounded.
			if(max_size > 0)
			{
				if(m_oQueue.Count < max_size)
				{
					m_oQueue.Enqueue(oSocket);
				}
				else
				{
					oSocket.Socket.Close();
				}
			}
			else
			{
				m_oQueue.Enqueue(oSocket);
			}
		}

		public void Clear()
		{
			m_oQueue.Clear();
		}
		public ConnectedSocket Dequeue()
		{
			ConnectedSocket oMsg = null;
			if(m_oQueue.Count > 0)
			{
				oMsg = (ConnectedSocket)m_oQueue.Dequeue();
			}

			return oMsg;
		}

		public int Length()
		{
			// return number of elements in queue
			int count = 0;
			lock(m_oQueue)
			{
				count = m_oQueue.Count;
			}
			return count;
		}
	}
}
