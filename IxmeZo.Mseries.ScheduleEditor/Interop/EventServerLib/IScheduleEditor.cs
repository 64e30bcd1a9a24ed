// Interop declaration of the playout application server's native schedule editor, with the
// members ScheduleEditor forwards to. Bools travel as int 1 or 0.
using System.Runtime.InteropServices;

namespace Interop.EventServerLib
{
    /// <summary>
    /// ComImport with this Guid binds the interface to the native one by its IID.
    /// InterfaceIsIUnknown makes each member a vtable slot in declaration order, so members must
    /// not be reordered, inserted or removed.
    /// </summary>
    [ComImport]
    [Guid("9096A027-B679-43BF-8748-505544AC1647")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScheduleEditor
    {
        /// <summary>
        /// Without PreserveSig each method is an HRESULT call whose out value becomes the return,
        /// and a failing HRESULT is thrown as an exception. Strings cross as BSTRs and object
        /// parameters as VARIANTs.
        /// </summary>
        string GetListXml();
        string CreateEventFromXml(string xml, string afterEventId);
        string GetEventXml(string eventId);
        string GetXmlChanges(int maxCount, ref int count);
        void ClearAllEvents();
        /// <summary>
        /// afterEventId comes third here, before the event type and times, while the managed
        /// interface takes it last.
        /// </summary>
        string InsertPlayEvent(string uri, int layer, string afterEventId, object eventType, object startDate,
            object startTimecode, object markIn, int absoluteMarkIn, object tcDuration);
        void SetAlternateEvent(string eventId, string altUri, object altMarkIn, int isMarkInAbsolute);
        string InsertRecordEvent(string uri, object tcDuration, string afterEventId, object eventType, object date, object timecode);
        string InsertTransferEvent(string sourceUri, string destUri, string afterEventId, object eventType, object date, object timecode);
        string InsertDeleteEvent(string uri, string afterEventId, object eventType, object date, object timecode);
        void RemoveEvent(string eventId);
        void MoveEvent(string eventId, int destLayer, string afterEventId);
        object GetEventProperty(string eventId, string propertyQuery);
        void SetEventProperty(string eventId, string propertySpec, object property);
        void UpdateEventFromXml(string eventId, string xml, string afterEventId);
        void Take(string eventId, object date, object timecode);
        void Stop(string eventId);
        void SetEventStartTimecode(string eventId, int absolute, object date, object timecode);
        void TestCall();
        void Cue(string eventId);
        void Switch(int bEtoE);
        string InsertSwitchEvent(object startDate, object startTimecode, int bEtoE);
    }
}
