/*
 * Wraps a ManualResetEvent: in the set state Wait returns at once, and in the reset state it
 * blocks. Every method swallows exceptions.
 */
using System;
using System.Threading;

namespace GarlaDor.Services
{
	public class ResettableEvent
	{
		private ManualResetEvent m_objEvent;

		public ResettableEvent()
		{
			// init with false
			this.m_objEvent = new ManualResetEvent(false);
		}

		public ResettableEvent(bool onOff)
		{
			// init with given state
			this.m_objEvent = new ManualResetEvent(onOff);
		}

		public bool Reset()
		{
			// reset event
			bool ret = true;
			// On an exception, such as a call after Close, Reset and Set still report true, while
			// Wait reports false.
			try
			{
				ret = this.m_objEvent.Reset();
			}
			catch(Exception)
			{
			}
			return ret;
		}

		public bool Set()
		{
			// set event
			bool ret = true;
			try
			{
				ret = this.m_objEvent.Set();
			}
			catch(Exception)
			{
			}
			return ret;
		}

		public bool Wait()
		{
			// wait infinite
			bool ret = false;
			try
			{
				ret = this.m_objEvent.WaitOne();
			}
			catch(Exception)
			{

			}
			return ret;
		}

		public bool Wait(int timeout)
		{
			bool ret = false;
			try
			{
				// The timeout is in milliseconds, and -1 waits forever; false means the time ran
				// out before the event was set.
				ret = this.m_objEvent.WaitOne(timeout,true);
			}
			catch(Exception)
			{

			}
			return ret;
		}


		public void Close()
		{
			
			try
			{
				m_objEvent.Close();
			}
			catch(Exception)
			{

			}

			return;
		}
	}
}
