/*
 * Runs an ILifecycle on its own thread. The constructor builds the thread and names it after the
 * workflow; Start launches it, and the thread's body just calls the workflow's Open. Stop and
 * Abort ask the workflow to shut down, and Abort also aborts the thread, while the state queries
 * read the thread's ThreadState. A private EventRegistry holds named gates, which Unregister
 * creates already set and IsAllowed waits on.
 */
using System;
using System.Threading;
using GarlaDor.Common;
namespace GarlaDor.Services
{
	/// <summary>
	/// WorkerProcess describes an OS-Thread that encapsulates an instance of ILifecycle (& Thread).
	/// </summary>
	public class WorkerProcess : IServiceRunner
	{
		private Thread m_objProc = null;
		private ILifecycle m_objWorkflow;
		private string m_sObjName = "CProcess";
		private EventRegistry m_objEvents = null;

		private WorkerProcess()
		{
		}

		public WorkerProcess(ILifecycle objWorkflow)
		{
			this.m_objWorkflow = objWorkflow;
			this.m_objEvents = new EventRegistry();
			// The thread exists from construction on, so the state checks work before Start;
			// Thread.Start can run only once per thread.
			this.Initialise();
		}

		public void Stop()
		{
			try
			{
				// Shutdown is requested only when the thread is not stopped, aborted or unstarted,
				// and errors are ignored.
				if(this.m_objProc.ThreadState != System.Threading.ThreadState.Stopped 
					&& this.m_objProc.ThreadState != System.Threading.ThreadState.Aborted
					&& this.m_objProc.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					this.m_objWorkflow.Shutdown();
				}
			}
			catch(Exception)
			{

			}
			return;
		}

		public string GetName()
		{
			string state = "no state info";
			try
			{
				if(null != this.m_objProc)
				{
					// Returns the thread state as text, e.g. "Running", rather than a name.
					state = this.m_objProc.ThreadState.ToString();
				}
			}
			catch(Exception)
			{
			}
			return state;
		}

		public void Abort()
		{
			try
			{
				// Shutdown is requested first, whatever the thread state; Thread.Abort follows
				// only for a live thread, and any exception is swallowed.
				this.m_objWorkflow.Shutdown();
				if(this.m_objProc.ThreadState != System.Threading.ThreadState.Stopped 
					&& this.m_objProc.ThreadState != System.Threading.ThreadState.Aborted
					&& this.m_objProc.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					this.m_objProc.Abort();
				}
			}
			catch(Exception)
			{

			}
			return;
		}

		public void Start()
		{
			this.m_objProc.Start();
			return;
		}

		public void Sleep(int ms)
		{
			// An interrupt from Reset ends the sleep early without raising an exception.
			try
			{
				Thread.Sleep(ms);
			}
			catch(ThreadInterruptedException)
			{	
			}
		}

		public bool IsAllowed(string key)
		{
			bool ret = false;
			// Blocks without a timeout until the key's event is set, and returns false when no
			// event exists for the key.
			ResettableEvent oEvt = this.m_objEvents.Get(key);
			if(oEvt != null)
			{
				ret = oEvt.Wait();
			}
			return ret;
		}

		public bool IsAllowed(string key, int timeout)
		{
			bool ret = false;
			ResettableEvent oEvt = this.m_objEvents.Get(key);
			if(oEvt != null)
			{
				ret = oEvt.Wait(timeout);
			}
			return ret;
		}

		public bool IsRegistered(string key)
		{
			bool ret = false;
			ResettableEvent oEvt = this.m_objEvents.Get(key);
			if(oEvt != null)
			{
				// Resets the key's event, so later IsAllowed calls on that key block.
				ret = oEvt.Reset();
			}
			return ret;
		}

		public bool IsBlocked(string key)
		{
			bool ret = false;
			ResettableEvent oEvt = this.m_objEvents.Get(key);
			if(oEvt != null)
			{
				// Sets the key's event, which releases threads waiting in IsAllowed.
				ret = oEvt.Set();
			}
			return ret;
		}

		public void Unregister(string key)
		{
			// The event starts set, so IsAllowed passes at once; an existing key keeps its earlier
			// event, because EventRegistry.Add ignores duplicates.
			ResettableEvent oEvt = new ResettableEvent(true);
			this.m_objEvents.Add(key,oEvt);
			return;
		}

		public string GetObjName()
		{
			return m_sObjName;
		}

		public bool IsPaused()
		{
			bool ret = false;
			if(this.m_objProc.ThreadState == System.Threading.ThreadState.Stopped 
				|| this.m_objProc.ThreadState == System.Threading.ThreadState.Aborted
				|| this.m_objProc.ThreadState == System.Threading.ThreadState.Unstarted)
			{
				ret = true;
			}
			return ret;

		}

		public bool IsHealthy()
		{
			bool ret = false;
			// True only while the thread is blocked in a wait, sleep or join.
			if(this.m_objProc.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
			{
				ret = true;
			}
			return ret;
		}

		public void Reset()
		{
			try
			{
				// Interrupt raises ThreadInterruptedException in the thread when it is blocked in
				// a wait, sleep or join, or else at its next such block.
				m_objProc.Interrupt();
			}
			catch(Exception)
			{

			}
		}

		private void Initialise()
		{
			System.Threading.ThreadStart job = new ThreadStart(this.MthStart);
			this.m_objProc = new Thread(job);
			this.m_objProc.Name = m_objWorkflow.GetName();
			return;
		}

		private void MthStart()
		{
			// The thread ends when Open returns.
			this.m_objWorkflow.Open();
			return;
		}
	}
}
