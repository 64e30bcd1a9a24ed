using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.ScheduleEditor
{
    using Interop.AppServerLog;
    using Interop.EventServerLib;

    /// <summary>
    /// Remoting wrapper around a native schedule editor. Every IScheduleEditor call is forwarded to
    /// it unchanged, apart from reordered arguments and bools passed as 1 or 0. This object owns
    /// the native reference and releases it in Dispose.
    /// </summary>
    public class ScheduleEditor : MarshalByRefObject, IDisposable, IScheduleEditor
    {
        private System.Runtime.Remoting.Lifetime.ILease ilease;
        private Interop.EventServerLib.IScheduleEditor ischeduleEditor;
        private bool disposed;
        private string clientHostName;
        static PerformanceCounter _ScheduleEditorInstances;

        public ScheduleEditor(Interop.EventServerLib.IScheduleEditor ischeduleEditor)
        {
            this.ischeduleEditor = ischeduleEditor;
            // Creates the lease and registers the DisposingSponsor before the object is marshaled.
            // Remoting calls InitializeLifetimeService again at that point, and the null check
            // there returns the same lease, so only one sponsor is registered.
            this.InitializeLifetimeService();
            try
            {
                // Instances are counted only if the category is installed. Without it the static
                // counter stays null and Dispose skips the decrement, so the count stays balanced.
                if (PerformanceCounterCategory.Exists("IxmeZo AppService"))
                {
                    if (_ScheduleEditorInstances == null)
                    {
                        // Created once and shared by all instances. readOnly is false because
                        // Increment and Decrement need a writable counter.
                        _ScheduleEditorInstances = new PerformanceCounter(
                            "IxmeZo AppService",
                            "ScheduleEditor instances",
                            false);
                    }
                    _ScheduleEditorInstances.Increment();
                }
            }
            catch (Exception e)
            {
                // A counter failure is logged, not rethrown, so the editor is still constructed
                // and usable without counting.
                Interop.AppServerLog.AppServerLog appServerLog = (Interop.AppServerLog.AppServerLog)
                    Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("17299374-2B43-4BB9-9D08-37F398E4E800")));
                appServerLog.LogMsg(EntryPointMsgType.eErrorMsg, 0, "ScheduleEditor: " + e.Message);
            }
        }

        ~ScheduleEditor()
        {
            // Passes false, so the finalizer thread never releases the COM object or touches the
            // counter.
            this.Dispose(false);
        }

        public override object InitializeLifetimeService()
        {
            if (this.ilease == null)
            {
                this.ilease = (ILease)base.InitializeLifetimeService();
                this.ilease.Register(new DisposingSponsor(this));
            }
            return this.ilease;
        }

        public string ClientHostName
        {
            get { return this.clientHostName; }
            set { this.clientHostName = value; }
        }

#region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            // Dispose has already done the cleanup, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            // Later calls do nothing, so the counter is decremented at most once per instance.
            if (!this.disposed)
            {
                if (disposeManagedResources)
                {
                    if (this.ischeduleEditor != null)
                    {
                        // Drops this wrapper's hold on the COM object. The field is nulled, so any
                        // forwarding method called after Dispose throws NullReferenceException
                        // instead of using the released object.
                        Marshal.ReleaseComObject(this.ischeduleEditor);
                        this.ischeduleEditor = null;
                    }
                    if (_ScheduleEditorInstances != null)
                    {
                        _ScheduleEditorInstances.Decrement();
                    }
                }
            }
            this.disposed = true;
        }
#endregion

#region IScheduleEditor Members

        // IScheduleEditor interface
  
        public string GetListXml()
        {
            return ischeduleEditor.GetListXml();
        }

        public string CreateEventFromXml(
            string xml,     // input: XML of new event
            string afterEventId) // input: id of event preceeding new event, or empty to insert on top of layer
        {
            return ischeduleEditor.CreateEventFromXml(xml, afterEventId);
        }
  
        public void Detach()
        {
            // Lets the client free the native editor at once, without waiting for the lease to
            // expire.
            this.Dispose();
        }

        public string GetEventXml(string eventId)
        {
            return ischeduleEditor.GetEventXml(eventId);
        }

        // sets count to the number of group elements appended to the xml
        public string GetXmlChanges(
					int maxCount,
					ref int count)
        {
            // Whatever the caller puts in count is passed in and replaced by the native result.
            return ischeduleEditor.GetXmlChanges(maxCount, ref count);
        }

        public void ClearAllEvents()
        {
            ischeduleEditor.ClearAllEvents();
        }
        public string InsertPlayEvent(
            string uri,                 // input: URI of clip
            int layer,                   // input: preview or timeline layer
            object eventType,         // input: event type (see class definition)
            object startDate,         // input: start date (Read Event for details)
            object startTimecode,     // input: start timecode (MMSS_Timecode string)
            object markIn,                  // input: mark-in timecode, or marker id, or zero
            bool absoluteMarkIn,            // input: mark-in timecode is absolute
            object tcDuration,              // input: new tcduration for the clip, or empty for current cliop
            string afterEventId)            // input: insert after this event or at head of layer if empty
        {

            // The native order differs from this signature: afterEventId comes third, and
            // absoluteMarkIn is sent as 1 or 0.
            return ischeduleEditor.InsertPlayEvent(uri, layer, afterEventId, eventType, startDate, startTimecode,
                markIn, absoluteMarkIn ? 1 : 0, tcDuration);

        }

        public void SetAlternateEvent(
            string eventId,       // input: id of event to make an AlternateEvent
            string altUri,       // input: the URI of the alternate event
            object altMarkIn,         // input: mark in timecode of alternate event (or marker id, if bool subsequent).
            bool isMarkInAbsolute)         // input: true if altMarkIn is absolute, otherwise, relative to the event host clip
        {
            // The native side takes an int flag, so true becomes 1 and false becomes 0.
            ischeduleEditor.SetAlternateEvent(eventId, altUri, altMarkIn, isMarkInAbsolute ? 1 : 0);       
        }

        public string InsertRecordEvent(
            string uri,                // input: URI of (host) destination clip
            object tcDuration,        // input: duration (MMSS_Timecode string)
            object eventType,         // input: event type (see class definition)
            object date,              // input: start date (see ReadEvent for details)
            object timecode)           // input: start timecode (MMSS_Timecode string)
        {
            // This signature has no afterEventId. An empty string is passed in the slot where the
            // other insert calls pass it.
            return ischeduleEditor.InsertRecordEvent(uri, tcDuration, "", eventType, date, timecode); 
        }

        public string InsertTransferEvent(
            String sourceUri,
            String destUri,
            object eventType,         // input: event type (see class definition)
            object date,              // input: start date (see ReadEvent for details)
            object timecode,           // input: start timecode (MMSS_Timecode string)
            string afterEventId)       // input: insert after this event or at head of layer if empty
        {
            // afterEventId moves ahead of eventType, date and timecode in the native order.
            return ischeduleEditor.InsertTransferEvent(sourceUri, destUri, afterEventId, eventType, date, timecode);
        }

        public string InsertDeleteEvent(
            string uri,                // input: URI of clip to delete
            object eventType,         // input: event type (see class definition)
            object date,              // input: start date (see ReadEvent for details)
            object timecode,          // input: start timecode (MMSS_Timecode string)
            string afterEventId)      // input: insert after this event or at head of layer if empty
        {
            // afterEventId moves right after the URI in the native order.
            return ischeduleEditor.InsertDeleteEvent(uri, afterEventId, eventType, date, timecode);
        }

        public void RemoveEvent(
            string eventId)
        {
            ischeduleEditor.RemoveEvent(eventId);
        }

        public void MoveEvent(
						string eventId,
						int destLayer,
						string afterEventId)
        {
            ischeduleEditor.MoveEvent(eventId, destLayer, afterEventId);
        }

        public object GetEventProperty(
            string eventId,
            string propertyQuery)   // input: (Read Event for details)
        {
            return ischeduleEditor.GetEventProperty(eventId, propertyQuery);
        }

        public void SetEventProperty(
            string eventId,
            string propertySpec,    // input: (See Read Event)
            object property)        // input: property as defined in event spec
        {
            ischeduleEditor.SetEventProperty(eventId, propertySpec, property);
        }

        // XML-based event modification
        public void
        UpdateEventFromXml(
            string eventId,
            string xml,    // input: XML of new event
            string afterEventId) // input: id of event preceeding new event, or empty to insert on top of layer
        {
            ischeduleEditor.UpdateEventFromXml(eventId, xml, afterEventId);
        }

        public void Take(
            string eventId,
            object date,    // input: start date (see ReadEvent for details)
            object timecode)        // input: start timecode (MMSS_Timecode string)
        {
            ischeduleEditor.Take(eventId, date, timecode);
        }

        public void Stop(string eventId)
        {
            ischeduleEditor.Stop(eventId);
        }

        public void SetEventStartTimecode(
            string eventId,
            bool absolute,         // input: type of timecode
            object date,            // input: start date (see ReadEvent for details)
            object timecode)        // input: event timecode (MMSS_Timecode string)
        {
            // absolute is sent as 1 or 0.
            ischeduleEditor.SetEventStartTimecode(eventId, absolute ? 1 : 0, date, timecode);
        }

        public void TestCall()
        {
            ischeduleEditor.TestCall();
        }

        public void Cue(string eventId)
        {
            ischeduleEditor.Cue(eventId);
        }

        public void Switch(bool bEtoE)
        {
            // bEtoE is sent as 1 or 0.
            ischeduleEditor.Switch(bEtoE ? 1 : 0);
        }

        public string InsertSwitchEvent(
            object startDate,     // input: requested start date (see ReadEvent for details)
            object startTimecode, // input: requested start timecode (see ReadEvent for details)
            bool bEtoE)
        {
            return ischeduleEditor.InsertSwitchEvent(startDate, startTimecode, bEtoE ? 1 : 0);
        }
#endregion
    }
}
