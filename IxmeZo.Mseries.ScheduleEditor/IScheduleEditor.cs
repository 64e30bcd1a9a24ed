/*
 * Declares the contract remoting clients call. Its members mirror
 * Interop.EventServerLib.IScheduleEditor, which has no Detach, takes bools as int and places
 * afterEventId earlier in the insert methods. An implementation forwarding to it must therefore
 * convert and reorder arguments.
 */
using System;

namespace IxmeZo.Mseries.ScheduleEditor
{
    /// <summary>
    /// What remoting clients call on a ScheduleEditor: edits the schedule (event list) of the
    /// playout application server. Event ids are strings; timecodes are MMSS_Timecode strings.
    /// </summary>
    public interface IScheduleEditor
    {
        string GetListXml();
        string CreateEventFromXml(string xml, string afterEventId);
        void Detach();
        string GetEventXml(string eventId);
        string GetXmlChanges(int maxCount, ref int count);
        void ClearAllEvents();
        /// <summary>
        /// Dates, timecodes, mark-in, duration and event type are typed object, so the contract
        /// itself constrains none of them.
        /// </summary>
        string InsertPlayEvent(string uri, int layer, object eventType, object startDate, object startTimecode,
            object markIn, bool absoluteMarkIn, object tcDuration, string afterEventId);
        void SetAlternateEvent(string eventId, string altUri, object altMarkIn, bool isMarkInAbsolute);
        /// <summary>
        /// Takes no afterEventId, although the native InsertRecordEvent has one.
        /// </summary>
        string InsertRecordEvent(string uri, object tcDuration, object eventType, object date, object timecode);
        string InsertTransferEvent(String sourceUri, String destUri, object eventType, object date, object timecode, string afterEventId);
        string InsertDeleteEvent(string uri, object eventType, object date, object timecode, string afterEventId);
        void RemoveEvent(string eventId);
        void MoveEvent(string eventId, int destLayer, string afterEventId);
        object GetEventProperty(string eventId, string propertyQuery);
        void SetEventProperty(string eventId, string propertySpec, object property);
        void UpdateEventFromXml(string eventId, string xml, string afterEventId);
        void Take(string eventId, object date, object timecode);
        void Stop(string eventId);
        void SetEventStartTimecode(string eventId, bool absolute, object date, object timecode);
        void TestCall();
        void Cue(string eventId);
        void Switch(bool bEtoE);
        string InsertSwitchEvent(object startDate, object startTimecode, bool bEtoE);
    }
}
