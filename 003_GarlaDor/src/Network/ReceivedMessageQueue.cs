/*
 * Buffers received messages in a FIFO queue, optionally bounded, behind a static shared instance
 * that NEW_MESSAGE_QUEUE creates or replaces. SYNC_ENQUEUE and SYNC_DEQUEUE lock that instance
 * around each call. Until the instance exists, SYNC_ENQUEUE does nothing and SYNC_DEQUEUE returns
 * null.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace GarlaDor.Network
{
	public class ReceivedMessageQueue
	{
		private Queue m_oQueue;
		private int max_size = 0;

		public ReceivedMessageQueue()
		{
			// no size specified -> infinite number of buffer elements
			m_oQueue = new Queue();
		}

		public ReceivedMessageQueue(int maxsize)
		{
			m_oQueue = new Queue();
			max_size = maxsize;
		}

		public static ReceivedMessageQueue MESSAGE_QUEUE_OBJ = null;
		/// <summary>
		/// Replacing the shared instance discards any messages still held by the previous one.
		/// </summary>
		public static void NEW_MESSAGE_QUEUE(int ms)
		{
			// new SINGLETON
			ReceivedMessageQueue.MESSAGE_QUEUE_OBJ = new ReceivedMessageQueue(ms);
		}

		public static void NEW_MESSAGE_QUEUE()
		{
			// new SINGLETON
			ReceivedMessageQueue.MESSAGE_QUEUE_OBJ = new ReceivedMessageQueue();
		}

		public static void SYNC_ENQUEUE(ReceivedMessage oMsg)
		{
			if(ReceivedMessageQueue.MESSAGE_QUEUE_OBJ != null && oMsg != null)
			{
				lock(MESSAGE_QUEUE_OBJ)
				{
					ReceivedMessageQueue.MESSAGE_QUEUE_OBJ.Enqueue(oMsg);
				}
			}
		}

		public static ReceivedMessage SYNC_DEQUEUE()
		{
			ReceivedMessage oMsg = null;
			if(ReceivedMessageQueue.MESSAGE_QUEUE_OBJ != null)
			{
				lock(ReceivedMessageQueue.MESSAGE_QUEUE_OBJ)
				{
					oMsg = ReceivedMessageQueue.MESSAGE_QUEUE_OBJ.Dequeue();
				}
			}
			return oMsg;
		}

		public void Enqueue(ReceivedMessage oMsg)
		{
			// A positive limit drops new messages once that many are queued; a limit of zero or
			// below means the queue is unbounded.
			if(max_size > 0)
			{
				if(m_oQueue.Count < max_size)
				{
					m_oQueue.Enqueue(oMsg);
				}
			}
			else
			{
				m_oQueue.Enqueue(oMsg);
			}
		}

		public void Clear()
		{
			m_oQueue.Clear();
		}
		public ReceivedMessage Dequeue()
		{
			ReceivedMessage oMsg = null;
			if(m_oQueue.Count > 0)
			{
				oMsg = (ReceivedMessage)m_oQueue.Dequeue();
			}
			// An empty queue yields a placeholder with an empty buffer and no socket instead of
			// null; callers can detect it with HasContent.
			if(oMsg == null)
			{
				// create empty element
				oMsg = new ReceivedMessage(new Byte[0],null);
			}

			return oMsg;
		}

		public int Length()
		{
			int count = 0;
			// This locks the inner Queue, a different object from the shared instance that the
			// SYNC methods lock.
			lock(m_oQueue)
			{
				count = m_oQueue.Count;
			}
			return count;
		}
	}
}
