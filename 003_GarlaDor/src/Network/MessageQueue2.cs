using System;
using System.Collections;
using System.Net.Sockets;

namespace GarlaDor.Network
{
	public class MessageQueue2
	{
		private Queue m_oQueue;
		private int max_size = 0;

		public MessageQueue2()
		{
			// no size specified -> infinite number of buffer elements
			m_oQueue = new Queue();
		}

		public MessageQueue2(int maxsize)
		{
			m_oQueue = new Queue();
			max_size = maxsize;
		}

		public static MessageQueue2 MESSAGE_QUEUE_OBJ = null;
		public static void NEW_MESSAGE_QUEUE(int ms)
		{
			// new SINGLETON
			MessageQueue2.MESSAGE_QUEUE_OBJ = new MessageQueue2(ms);
		}

		public static void NEW_MESSAGE_QUEUE()
		{
			// new SINGLETON
			MessageQueue2.MESSAGE_QUEUE_OBJ = new MessageQueue2();
		}

		public static void SYNC_ENQUEUE(ReceivedMessage oMsg)
		{
			if(MessageQueue2.MESSAGE_QUEUE_OBJ != null && oMsg != null)
			{
				lock(MESSAGE_QUEUE_OBJ)
				{
					MessageQueue2.MESSAGE_QUEUE_OBJ.Enqueue(oMsg);
				}
			}
		}

		public static ReceivedMessage SYNC_DEQUEUE()
		{
			ReceivedMessage oMsg = null;
			if(MessageQueue2.MESSAGE_QUEUE_OBJ != null)
			{
				lock(MessageQueue2.MESSAGE_QUEUE_OBJ)
				{
					oMsg = MessageQueue2.MESSAGE_QUEUE_OBJ.Dequeue();
				}
			}
			return oMsg;
		}

		public void Enqueue(ReceivedMessage oMsg)
		{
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
			lock(m_oQueue)
			{
				count = m_oQueue.Count;
			}
			return count;
		}
	}
}
