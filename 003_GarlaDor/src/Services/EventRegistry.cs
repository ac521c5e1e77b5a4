/*
 * Maps names to ResettableEvent gates, with a static shared registry that INIT_GLOBAL_EVENTS
 * creates on first use. LOCK resets a named event so that later WAIT calls block, and UNLOCK sets
 * it so that waiters proceed. Each static call returns false when the registry or the name is
 * missing.
 */
using GarlaDor.Common;

namespace GarlaDor.Services
{
	public class EventRegistry
	{
		private ObjectDictionary m_objDic = null;

		public EventRegistry()
		{
			m_objDic = new ObjectDictionary();
		}

		public static EventRegistry LOCK_EVENTS = null;
		public static void INIT_GLOBAL_EVENTS(string index, ResettableEvent objEvt)
		{
			if(LOCK_EVENTS == null)
				LOCK_EVENTS = new EventRegistry();

			// Registering a name that already exists keeps the first event.
			LOCK_EVENTS.Add(index,objEvt);
			return;
		}

		public static bool WAIT(string index)
		{
			bool ret = false;
			if(LOCK_EVENTS != null)
			{
				ResettableEvent objEvt = LOCK_EVENTS.Get(index);
				// Blocks without a timeout until the event is set.
				if(objEvt != null)
				ret = objEvt.Wait();
			}
			return ret;
		}

		public static bool LOCK(string index)
		{
			bool ret = false;
			if(LOCK_EVENTS != null)
			{
				ResettableEvent objEvt = LOCK_EVENTS.Get(index);
				if(objEvt != null)
				ret = objEvt.Reset();
			}
			return ret;
		}

		public static bool UNLOCK(string index)
		{
			bool ret = false;
			if(LOCK_EVENTS != null)
			{
				ResettableEvent objEvt = LOCK_EVENTS.Get(index);
				if(objEvt != null)
				ret = objEvt.Set();
			}
			return ret;
		}

		public void Add(string index, ResettableEvent objEvt)
		{
			if(!m_objDic.Contains(index))
			{
				m_objDic.Add(index,objEvt);
			}
			return;

		}

		public ResettableEvent Get(string index)
		{
			ResettableEvent oEvt = null;
			if(m_objDic.Contains(index))
			{
				oEvt = (ResettableEvent)m_objDic.Get(index);
			}

			return oEvt;
		}
	}
}
