// Stand-in for the playout application server's native schedule editor (the COM server behind
// Interop.EventServerLib.IScheduleEditor). Keeps the schedule as an XML event list in
// $STUBS_STATE_DIR/ScheduleEditor.xml and acts on that list only: it plays, records and switches
// nothing. Bools arrive as 1 or 0 and are kept as given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace AppServer
{
    [ComVisible(true)]
    public class ScheduleEditor : Interop.EventServerLib.IScheduleEditor
    {
        private string file = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".", "ScheduleEditor.xml");
        private XmlDocument list = new XmlDocument();
        private List<XmlElement> changes = new List<XmlElement>();

        public ScheduleEditor()
        {
            if (File.Exists(this.file))
                this.list.Load(this.file);
            else
                this.list.LoadXml("<Schedule lastId=\"0\"/>");
        }

        /// <summary>
        /// Creates an editor and hands it out as the server does, as a COM object reached through
        /// its COM interface, so that Marshal.ReleaseComObject releases it.
        /// </summary>
        public static Interop.EventServerLib.IScheduleEditor Create()
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(new ScheduleEditor());
            try
            {
                return (Interop.EventServerLib.IScheduleEditor)Marshal.GetTypedObjectForIUnknown(unknown, typeof(ComObject));
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        [ComImport, Guid("81C6F420-D947-42D7-8DDA-89AA7C1E94D0")]
        private class ComObject
        {
        }

        public string GetListXml()
        {
            return this.list.DocumentElement.OuterXml;
        }

        public string CreateEventFromXml(string xml, string afterEventId)
        {
            XmlElement e = this.Parse(xml);
            e.RemoveAttribute("id");
            return this.Changed("Insert", this.Insert(e, null, afterEventId));
        }

        public string GetEventXml(string eventId)
        {
            return this.Find(eventId).OuterXml;
        }

        public string GetXmlChanges(int maxCount, ref int count)
        {
            int n = Math.Min(maxCount, this.changes.Count);
            StringBuilder xml = new StringBuilder("<Changes>");
            for (int i = 0; i < n; i++)
                xml.Append(this.changes[i].OuterXml);
            this.changes.RemoveRange(0, n);
            count = n;
            return xml.Append("</Changes>").ToString();
        }

        public void ClearAllEvents()
        {
            this.list.DocumentElement.InnerXml = "";
            this.Changed("Clear", "");
        }

        public string InsertPlayEvent(string uri, int layer, string afterEventId, object eventType, object startDate,
            object startTimecode, object markIn, int absoluteMarkIn, object tcDuration)
        {
            return this.Changed("Insert", this.Insert(this.New("PlayEvent", "uri", uri, "eventType", eventType, "startDate", startDate,
                "startTimecode", startTimecode, "markIn", markIn, "absoluteMarkIn", absoluteMarkIn, "tcDuration", tcDuration),
                layer.ToString(CultureInfo.InvariantCulture), afterEventId));
        }

        public void SetAlternateEvent(string eventId, string altUri, object altMarkIn, int isMarkInAbsolute)
        {
            XmlElement e = this.Find(eventId);
            foreach (XmlNode old in e.SelectNodes("Alternate"))
                e.RemoveChild(old);
            e.AppendChild(this.New("Alternate", "uri", altUri, "markIn", altMarkIn, "absoluteMarkIn", isMarkInAbsolute));
            this.Changed("Update", eventId);
        }

        public string InsertRecordEvent(string uri, object tcDuration, string afterEventId, object eventType, object date, object timecode)
        {
            return this.Changed("Insert", this.Insert(this.New("RecordEvent", "uri", uri, "tcDuration", tcDuration, "eventType", eventType,
                "startDate", date, "startTimecode", timecode), null, afterEventId));
        }

        public string InsertTransferEvent(string sourceUri, string destUri, string afterEventId, object eventType, object date, object timecode)
        {
            return this.Changed("Insert", this.Insert(this.New("TransferEvent", "sourceUri", sourceUri, "destUri", destUri, "eventType", eventType,
                "startDate", date, "startTimecode", timecode), null, afterEventId));
        }

        public string InsertDeleteEvent(string uri, string afterEventId, object eventType, object date, object timecode)
        {
            return this.Changed("Insert", this.Insert(this.New("DeleteEvent", "uri", uri, "eventType", eventType, "startDate", date,
                "startTimecode", timecode), null, afterEventId));
        }

        public void RemoveEvent(string eventId)
        {
            this.list.DocumentElement.RemoveChild(this.Find(eventId));
            this.Changed("Remove", eventId);
        }

        public void MoveEvent(string eventId, int destLayer, string afterEventId)
        {
            this.Changed("Move", this.Insert(this.Find(eventId), destLayer.ToString(CultureInfo.InvariantCulture), afterEventId));
        }

        public object GetEventProperty(string eventId, string propertyQuery)
        {
            XmlElement e = this.Find(eventId);
            return e.HasAttribute(propertyQuery) ? e.GetAttribute(propertyQuery) : null;
        }

        public void SetEventProperty(string eventId, string propertySpec, object property)
        {
            this.Update(eventId, propertySpec, property);
        }

        public void UpdateEventFromXml(string eventId, string xml, string afterEventId)
        {
            XmlElement old = this.Find(eventId);
            XmlElement e = this.Parse(xml);
            e.SetAttribute("id", eventId);
            if (!e.HasAttribute("layer"))
                e.SetAttribute("layer", old.GetAttribute("layer"));
            this.Insert(e, null, afterEventId);
            this.list.DocumentElement.RemoveChild(old);
            this.Changed("Update", eventId);
        }

        public void Take(string eventId, object date, object timecode)
        {
            this.Update(eventId, "state", "Taken", "takeDate", date, "takeTimecode", timecode);
        }

        public void Stop(string eventId)
        {
            this.Update(eventId, "state", "Stopped");
        }

        public void SetEventStartTimecode(string eventId, int absolute, object date, object timecode)
        {
            this.Update(eventId, "absoluteTimecode", absolute, "startDate", date, "startTimecode", timecode);
        }

        public void TestCall()
        {
        }

        public void Cue(string eventId)
        {
            this.Update(eventId, "state", "Cued");
        }

        public void Switch(int bEtoE)
        {
            this.Set(this.list.DocumentElement, "eToE", bEtoE);
            this.Changed("Switch", "");
        }

        public string InsertSwitchEvent(object startDate, object startTimecode, int bEtoE)
        {
            return this.Changed("Insert", this.Insert(this.New("SwitchEvent", "startDate", startDate, "startTimecode", startTimecode, "eToE", bEtoE), null, ""));
        }

        private XmlElement Find(string eventId)
        {
            foreach (XmlElement e in this.list.DocumentElement.ChildNodes)
                if (e.GetAttribute("id") == eventId)
                    return e;
            throw new ArgumentException("No event " + eventId + " in the schedule.");
        }

        private XmlElement Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return (XmlElement)this.list.ImportNode(doc.DocumentElement, true);
        }

        private XmlElement New(string name, params object[] attributes)
        {
            return this.Set(this.list.CreateElement(name), attributes);
        }

        private XmlElement Set(XmlElement e, params object[] attributes)
        {
            for (int i = 0; i < attributes.Length; i += 2)
                e.SetAttribute((string)attributes[i], Convert.ToString(attributes[i + 1], CultureInfo.InvariantCulture));
            return e;
        }

        private void Update(string eventId, params object[] attributes)
        {
            this.Set(this.Find(eventId), attributes);
            this.Changed("Update", eventId);
        }

        // Places the event (new, or moved within the list) after afterEventId, or at the head of
        // its layer when that is empty. An event given no layer takes the one of the event it
        // follows, else layer 0. Returns its id; a new event gets the next one.
        private string Insert(XmlElement e, string layer, string afterEventId)
        {
            XmlElement root = this.list.DocumentElement;
            XmlElement after = string.IsNullOrEmpty(afterEventId) ? null : this.Find(afterEventId);
            if (layer != null)
                e.SetAttribute("layer", layer);
            else if (!e.HasAttribute("layer"))
                e.SetAttribute("layer", after == null ? "0" : after.GetAttribute("layer"));
            XmlNode before = after == null ? null : after.NextSibling;
            if (after == null)
                foreach (XmlElement n in root.ChildNodes)
                    if (n != e && n.GetAttribute("layer") == e.GetAttribute("layer"))
                    {
                        before = n;
                        break;
                    }
            if (before != e)
                root.InsertBefore(e, before);
            if (!e.HasAttribute("id"))
            {
                int id = int.Parse(root.GetAttribute("lastId"), CultureInfo.InvariantCulture) + 1;
                root.SetAttribute("lastId", id.ToString(CultureInfo.InvariantCulture));
                e.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
            }
            return e.GetAttribute("id");
        }

        private string Changed(string op, string eventId)
        {
            XmlElement group = this.New("Group", "op", op, "eventId", eventId);
            this.changes.Add(group);
            this.list.Save(this.file);
            return eventId;
        }
    }
}
