// Stand-in for the FBWF manager COM class (GVFBWFLib's GVFBWFMgr), which drives the File-Based
// Write Filter on a Windows Embedded machine. It keeps the filter's current and next session in
// $STUBS_STATE_DIR/fbwf.xml, in the layout GetFBWFXML answers with, and lists this machine's fixed
// volumes; it changes nothing on the disks. CommitFile and Reboot are recorded in fbwf.log, and a
// reboot turns the next session into the current one.
namespace Interop.GVFBWFLib
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Xml;

    public class GVFBWFMgrClass
    {
        const uint MinCacheThreshold = 16, MaxCacheThreshold = 1024;
        const int ErrorFileNotFound = unchecked((int)0x80070002);
        const int ErrorInvalidDrive = unchecked((int)0x8007000F);
        const int ErrorInvalidParameter = unchecked((int)0x80070057);

        static string StatePath(string file)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR"), file);
        }

        static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(StatePath("fbwf.xml")))
            {
                doc.Load(StatePath("fbwf.xml"));
                return doc;
            }
            doc.LoadXml("<FBWFSystem><MemoryUsage CurrentCacheThreshold=\"67108864\" NextCacheThreshold=\"67108864\" DirStructure=\"0\" FileData=\"0\" /></FBWFSystem>");
            foreach (string name in new string[] { "CurrentSession", "NextSession" })
            {
                XmlElement session = doc.CreateElement("Session");
                session.SetAttribute("SessionName", name);
                session.SetAttribute("FilterEnabled", "false");
                session.SetAttribute("CompressionEnabled", "false");
                session.SetAttribute("CachePreAllocationEnabled", "false");
                doc.DocumentElement.AppendChild(session);
            }
            return doc;
        }

        static void Save(XmlDocument doc)
        {
            doc.Save(StatePath("fbwf.xml"));
        }

        static void Record(string line)
        {
            File.AppendAllText(StatePath("fbwf.log"), line + Environment.NewLine);
        }

        static XmlElement Session(XmlDocument doc, string name)
        {
            return (XmlElement)doc.SelectSingleNode("FBWFSystem/Session[@SessionName='" + name + "']");
        }

        static void SetNext(string attribute, bool value)
        {
            XmlDocument doc = Load();
            Session(doc, "NextSession").SetAttribute(attribute, value ? "true" : "false");
            Save(doc);
        }

        /// <summary>The session's entry for a fixed volume of this machine, added unprotected when new.</summary>
        static XmlElement Volume(XmlElement session, string driveLetter)
        {
            int number = 0;
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.Fixed || !di.IsReady) continue;
                number++;
                if (string.Compare(di.Name.TrimEnd('\\'), driveLetter, true) != 0) continue;

                foreach (XmlElement v in session.SelectNodes("FBWFVolume"))
                {
                    if (string.Compare(v.GetAttribute("DriveLetter"), driveLetter, true) == 0) return v;
                }
                XmlElement vol = session.OwnerDocument.CreateElement("FBWFVolume");
                vol.SetAttribute("DriveLetter", di.Name.TrimEnd('\\'));
                // This name comes from the drive's place among this machine's ready fixed drives,
                // so it need not match the device name that Windows itself gives the volume.
                vol.SetAttribute("VolumeName", "\\Device\\HarddiskVolume" + number);
                vol.SetAttribute("Protected", "false");
                return (XmlElement)session.AppendChild(vol);
            }
            throw new COMException("No such volume: " + driveLetter, ErrorInvalidDrive);
        }

        static XmlElement Exclusion(XmlElement volume, string path)
        {
            foreach (XmlElement e in volume.SelectNodes("Excludes"))
            {
                if (string.Compare(e.GetAttribute("Path"), path, true) == 0) return e;
            }
            return null;
        }

        public string GetFBWFXML()
        {
            XmlDocument doc = Load();
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.Fixed || !di.IsReady) continue;
                Volume(Session(doc, "CurrentSession"), di.Name.TrimEnd('\\'));
                Volume(Session(doc, "NextSession"), di.Name.TrimEnd('\\'));
            }
            return doc.OuterXml;
        }

        public void GetMinMaxCacheThreshold(out uint min, out uint max)
        {
            min = MinCacheThreshold;
            max = MaxCacheThreshold;
        }

        public void EnableFBWF(bool enable)
        {
            SetNext("FilterEnabled", enable);
        }

        public void EnableCompression(bool enable)
        {
            SetNext("CompressionEnabled", enable);
        }

        public void EnableCachePreAllocation(bool enable)
        {
            SetNext("CachePreAllocationEnabled", enable);
        }

        /// <summary>Sets the next session's cache threshold, given in MB.</summary>
        public void SetCacheThreshold(int threshold)
        {
            if (threshold < MinCacheThreshold || threshold > MaxCacheThreshold)
                throw new COMException("Cache threshold out of range: " + threshold, ErrorInvalidParameter);
            XmlDocument doc = Load();
            ((XmlElement)doc.SelectSingleNode("FBWFSystem/MemoryUsage")).SetAttribute("NextCacheThreshold", ((long)threshold * 1024 * 1024).ToString());
            Save(doc);
        }

        public void ProtectVolume(string driveLetter, bool protect)
        {
            XmlDocument doc = Load();
            Volume(Session(doc, "NextSession"), driveLetter).SetAttribute("Protected", protect ? "true" : "false");
            Save(doc);
        }

        public void AddExclusion(string driveLetter, string path)
        {
            XmlDocument doc = Load();
            XmlElement vol = Volume(Session(doc, "NextSession"), driveLetter);
            if (Exclusion(vol, path) == null)
            {
                XmlElement e = doc.CreateElement("Excludes");
                e.SetAttribute("Path", path);
                vol.AppendChild(e);
            }
            Save(doc);
        }

        public void RemoveExclusion(string driveLetter, string path)
        {
            XmlDocument doc = Load();
            XmlElement vol = Volume(Session(doc, "NextSession"), driveLetter);
            XmlElement e = Exclusion(vol, path);
            if (e == null)
                throw new COMException("No such exclusion: " + driveLetter + path, ErrorFileNotFound);
            vol.RemoveChild(e);
            Save(doc);
        }

        /// <summary>Commits a file of a volume protected in this session; recorded, as the disk already holds it.</summary>
        public void CommitFile(string driveLetter, string path)
        {
            XmlElement current = Session(Load(), "CurrentSession");
            if (current.GetAttribute("FilterEnabled") != "true" || Volume(current, driveLetter).GetAttribute("Protected") != "true")
                throw new COMException("Volume not protected: " + driveLetter, ErrorInvalidDrive);
            if (!File.Exists(driveLetter + path))
                throw new COMException("No such file: " + driveLetter + path, ErrorFileNotFound);
            Record("CommitFile " + driveLetter + " " + path);
        }

        /// <summary>Records the restart; the next session's settings become the current ones.</summary>
        public void Reboot()
        {
            XmlDocument doc = Load();
            XmlElement next = Session(doc, "NextSession");
            XmlElement current = (XmlElement)next.CloneNode(true);
            current.SetAttribute("SessionName", "CurrentSession");
            doc.DocumentElement.ReplaceChild(current, Session(doc, "CurrentSession"));
            XmlElement mem = (XmlElement)doc.SelectSingleNode("FBWFSystem/MemoryUsage");
            mem.SetAttribute("CurrentCacheThreshold", mem.GetAttribute("NextCacheThreshold"));
            Save(doc);
            Record("Reboot");
        }
    }
}
