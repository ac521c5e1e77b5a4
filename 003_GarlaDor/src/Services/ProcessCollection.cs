/*
 * Stores IServiceRunner instances in a MessageList; Get casts each entry back, and Add accepts
 * only that type.
 */
using System;
using GarlaDor.Common;

namespace GarlaDor.Services
{
	public class ProcessCollection
	{
		private  MessageList m_oThreadColl;
		public ProcessCollection()
		{
			this.m_oThreadColl = new MessageList();
		}

		public void Add(IServiceRunner oProc)
		{
			m_oThreadColl.Add(oProc);
		}

		public void Clear()
		{
			m_oThreadColl.Clear();
		}

		public IServiceRunner Get(int index)
		{
			return (IServiceRunner)m_oThreadColl.Get(index);
		}

		public int Count
		{
			get{return this.m_oThreadColl.Count();}
		}

	}
}
