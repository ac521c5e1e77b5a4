using System;
using System.Diagnostics;


namespace GarlaDor.Gui
{
	public class EventLogInfoWriter
	{
		public static EventLog OBJ_EVENT_LOG = null;

		public static void SET_EVENT_LOG_OBJ(System.Diagnostics.EventLog evtlog)
		{
			OBJ_EVENT_LOG = evtlog;
		}

		public static void SetEventLogINFOEntry(string strMessage )
		{
			try
			{
				if(OBJ_EVENT_LOG != null)
				{
					string timestamp = DateTime.Now.Day + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year + " "+DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":"+DateTime.Now.Second+"."+DateTime.Now.Millisecond;
					OBJ_EVENT_LOG.WriteEntry(timestamp+"\n"+strMessage, EventLogEntryType.Information);
				}
			}
			catch(Exception e)
			{
			}
		}	
	}
}
