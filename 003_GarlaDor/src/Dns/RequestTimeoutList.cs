using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Services;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Container class with thread save access
	/// Contains all messages that are currently processed
	/// </summary>
	public class RequestTimeoutList
	{
        public static RequestTimeoutList CURRENT_MESSAGES = null;

        private int traceLevel = 0;
        private RequestTable requests = null;
        private long maxDurationTicks = 0;		//maximale dauer in form von ticks


		private RequestTimeoutList()
		{
		}

		public RequestTimeoutList(int traceLevel)
		{
			requests = new RequestTable();
			//berechnen wie Lange nach abarbeiten einer Anfrage wieder zeit sein kann
			long startTicks, endTicks;
			DateTime d1 = System.DateTime.Now;
			startTicks = d1.Ticks;

			d1 = System.DateTime.Now;
			d1 = d1.AddMinutes(1);
			endTicks = d1.Ticks;
			maxDurationTicks = endTicks - startTicks;
			this.traceLevel = traceLevel;
		}

		public static RequestTimeoutList NEW_REQUEST_LIST(int traceLevel)
		{
			CURRENT_MESSAGES = new RequestTimeoutList(traceLevel);
			return CURRENT_MESSAGES;
		}

        /// <summary>
        /// This function ensures that only one request with a specific messsage is
        /// processed at a time.
        /// E.g.: Nameserver -> closed and new is opened -> only one request in the lifetime of 
        /// the namserver -> no opening a second request at the new created server with a possible
        /// processingtime of sim minutes (due to dhcp grace time)
        /// </summary>
        /// <param name="message"></param>
        /// <param name="lStartTicks"></param>
        /// <returns></returns>
		public static bool SYNC_ADD_REQUEST(string message,long lStartTicks)
		{
			bool result = true;

			if(RequestTimeoutList.CURRENT_MESSAGES != null)
			{
				lock(RequestTimeoutList.CURRENT_MESSAGES)
				{
					result = RequestTimeoutList.CURRENT_MESSAGES.AddRequest(message, lStartTicks);
				}
			}
			return result;
		}

		public static bool SYNC_REMOVE(string message)
		{
			bool result = true;

			if(RequestTimeoutList.CURRENT_MESSAGES != null)
			{
				lock(RequestTimeoutList.CURRENT_MESSAGES)
				{
					RequestTimeoutList.CURRENT_MESSAGES.RemoveRequest(message);
				}
			}
			return result;
		}

		public bool AddRequest(string message, long lStartTicks)
		{
			bool result = false;
			if(requests != null)
			{
				if(requests.Contains(message) == false)
				{
					requests.Add(message, lStartTicks);
					result = true;
				}
				else
				{
                    Trace("REQUEST MESSAGE: ", message, " REQUEST OBJECTS: ", requests.Count().ToString(), LookupConstants.TraceFileKey_GLOB_Lookup_Protocol, LookupConstants.TraceLevelKey_GLOB_Lookup_Protocol, 4);
					long nStart = (long)requests.Get(message);
					long nEnd = lStartTicks;
					long nDelta = nEnd - nStart;
					if(nDelta > maxDurationTicks)
					{
						//timeout -> try to recalculate
						RemoveRequest(message);
						requests.Add(message, lStartTicks);
						result = true;
					}
				}
			}
			return result;
		}

		public void RemoveRequest(string message)
		{
			if(requests.Contains(message) == true)
			{
                Trace("REQUEST OBJECT REMOVED: ", message, " REQUEST OBJECTS: ", requests.Count().ToString(), LookupConstants.TraceFileKey_GLOB_Lookup_Protocol, LookupConstants.TraceLevelKey_GLOB_Lookup_Protocol, 4);
				requests.Remove(message);
			}
			else
			{
                Trace("REQUEST OBJECT NOT FOUND: ", message, " REQUEST OBJECTS: ", requests.Count().ToString(), LookupConstants.TraceFileKey_GLOB_Lookup_Protocol, LookupConstants.TraceLevelKey_GLOB_Lookup_Protocol, 4);
			}
		}

        private void Trace(string prefix, string objItem, string separator, string strLog, string traceFileKey, string traceLevelKey, int level)
        {
            try
            {
                if (traceLevel > 0)
                {
                    StringBuilder lvstrbLog = new StringBuilder();
                    lvstrbLog.Append(prefix);
                    lvstrbLog.Append(objItem);
                    lvstrbLog.Append(separator);
                    lvstrbLog.Append(strLog);
                    TraceRouter.TRACE(traceFileKey, traceLevelKey, lvstrbLog.ToString(), level);
                }
            }
            catch (Exception) { }
        }
	}
}
