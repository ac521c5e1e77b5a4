using System.Collections;

namespace GarlaDor.Common
{
	/// <summary>
	/// ordered list of objects, indexed from 0, safe for several worker threads
	/// </summary>
	public class MessageList
	{
		private ArrayList m_objItems = null;

		public MessageList()
		{
			m_objItems = new ArrayList();
		}

		public MessageList(int capacity)
		{
			m_objItems = new ArrayList(capacity);
		}

		public void Add(object oValue)
		{
			lock (m_objItems)
			{
				m_objItems.Add(oValue);
			}
		}

		public object Get(int index)
		{
			lock (m_objItems)
			{
				if (index >= 0 && index < m_objItems.Count)
				{
					return m_objItems[index];
				}
			}
			return null;
		}

		public int Count()
		{
			return m_objItems.Count;
		}

		public bool Contains(object oValue)
		{
			lock (m_objItems)
			{
				return m_objItems.Contains(oValue);
			}
		}

		public void Delete(object oValue)
		{
			lock (m_objItems)
			{
				m_objItems.Remove(oValue);
			}
		}

		public void Clear()
		{
			lock (m_objItems)
			{
				m_objItems.Clear();
			}
		}
	}
}
