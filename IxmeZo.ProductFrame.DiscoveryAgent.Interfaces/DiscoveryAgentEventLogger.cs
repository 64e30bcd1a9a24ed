/*
 * Writes information, warning, error and debug messages to the Windows Application event log under
 * one fixed source name, registering that source when constructed if it is missing. Every message
 * goes through WriteToEventLog, and failures in registration or writing are swallowed so logging
 * never throws.
 */
using System.Diagnostics;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
	public class DiscoveryAgentEventLogger
	{
		private const string EVENT_SOURCE_NAME = "ProductFrame Discovery Agent";
		private const string EVENT_LOG         = "Application";

		public DiscoveryAgentEventLogger()
		{
			try
			{	// if console, this will not work unless DI is run as an administrator
				if ( !EventLog.SourceExists( EVENT_SOURCE_NAME ) )
				{
					EventLog.CreateEventSource( EVENT_SOURCE_NAME, EVENT_LOG );
				}
			}
			catch
			{
			}
		}


		public void LogInfo( string strInfo )
		{
			WriteToEventLog( EVENT_SOURCE_NAME, strInfo, EventLogEntryType.Information );
		}


		public void LogError( string strError )
		{
			WriteToEventLog( EVENT_SOURCE_NAME, strError, EventLogEntryType.Error );
		}


		public void LogWarning( string strWarning )
		{
			WriteToEventLog( EVENT_SOURCE_NAME, strWarning, EventLogEntryType.Warning );
		}


		/// <summary>
		/// Calls to this method are removed at compile time from callers built without DEBUG, so
		/// their argument expressions are not evaluated there.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public void LogDebug( string strDebugMessage )
		{
			WriteToEventLog( EVENT_SOURCE_NAME, "Debug:  " + strDebugMessage, EventLogEntryType.Information  );
		}


		/// <summary>
		/// Discards any exception from EventLog.WriteEntry, so a failed write leaves no trace and
		/// the caller carries on.
		/// </summary>
		public void WriteToEventLog( string evtSourceName, string message, EventLogEntryType eventType )
		{
		    try
			{
				System.Diagnostics.EventLog.WriteEntry( evtSourceName, message, eventType );
			}
			catch
			{
			}
		}


		public EventLog GetEventLog()
		{
            EventLog evt = new EventLog(EVENT_LOG, ".", EVENT_SOURCE_NAME);
            return evt;
		}
	}
}
