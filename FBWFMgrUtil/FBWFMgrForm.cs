/*
 * Reads and edits the settings of a file-based write filter and a registry filter through a
 * two-tab dialog. On construction it asks the COM manager object for an XML description of the
 * current and next sessions. It parses that into setting fields, a Volume list and an Exclusion
 * list, then reads the monitored keys from numbered registry subkeys. UI handlers change only the
 * *Next fields, Volume.Protected, Exclusion.Excludes and MonitoredKey.ActionNeeded. OK validates
 * the threshold, sends only what differs from the loaded next-session baseline, writes queued
 * registry changes and offers a restart. Choosing Protected for a volume that is not yet protected
 * is applied at once and reloads all filter state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Runtime.InteropServices;

namespace FBWFMgrUtil
{
    /// <summary>
    /// Keeps each filter setting in three sets of fields: the running session, the user's choice,
    /// and the loaded next-session baseline. The stars compare the choice with the running session,
    /// while CommitChanges compares the choice with the baseline, so the two comparisons can
    /// disagree.
    /// </summary>
    public class FBWFMgrForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; each numbered subkey under it holds one monitored key's
        /// ClassKey, RelativeKeyName and FileNameForSaving values. Both
        /// InitializeRegistryFilterPage and CommitMonitoredKey open it with write access.
        /// </summary>
        private const string RegFilter_MonitoredKeys = "SYSTEM\\CurrentControlSet\\Services\\RegFilter\\Parameters\\MonitoredKeys";
        private const string Default_Exclusion_List_File = "C:\\Windows\\system32\\FBWFExclusionList.txt";

        /// <summary>
        /// Replaced on every InitializeFBWFPage call.
        /// </summary>
        private Interop.GVFBWFLib.GVFBWFMgrClass fbwfMgr;

        /// <summary>
        /// Filled by GetMinMaxCacheThreshold; ValidateChanges compares the MB threshold against
        /// them.
        /// </summary>
        private UInt32 cacheThresholdMin, cacheThresholdMax;

        // all the data here come from FBWF API result
        private bool   filterEnabledCurrent,    compEnabledCurrent,    preallocEnabledCurrent;
        /// <summary>
        /// Whole megabytes, derived from the CurrentCacheThreshold attribute in InitializeFBWFPage.
        /// </summary>
        private int    cacheThresholdCurrent;
        /// <summary>
        /// These are loaded from the next session, then overwritten by the UI handlers with the
        /// user's choice. CommitChanges compares them with the plain fields below.
        /// </summary>
        private bool   filterEnabledNext,       compEnabledNext,       preallocEnabledNext;
        /// <summary>
        /// Whole megabytes; after loading it is changed only by textThreshold_TextChanged, and
        /// ValidateChanges and CommitChanges read it.
        /// </summary>
        private int    cacheThresholdNext;

        // all the data here can be referred by the UI at any time
        private bool   filterEnabled,           compEnabled,           preallocEnabled;
        /// <summary>
        /// Holds the next-session value as loaded and is not changed by the UI, so it is the
        /// baseline that decides what CommitChanges sends.
        /// </summary>
        private int    cacheThreshold;
        /// <summary>
        /// Display strings only, such as "1,234,567 bytes"; nothing sends them back to the filter.
        /// </summary>
        private string dirStructure,            fileData;
        /// <summary>
        /// Holds Volume objects in DriveInfo.GetDrives order. Only the first two are bound to the
        /// two volume rows on the page.
        /// </summary>
        private ArrayList volumeList;
        /// <summary>
        /// Set only when a listed drive letter matches the system folder's drive;
        /// InitializeFBWFPage never clears it. It controls whether monitored keys may be edited.
        /// </summary>
        private Volume systemVol;
        /// <summary>
        /// Holds Exclusion objects merged from both sessions plus entries added in this dialog.
        /// Removed entries stay here with Excludes cleared, so CommitChanges can still see them.
        /// </summary>
        private ArrayList exclusionList;

        /// <summary>
        /// The widest path column width so far, in pixels.
        /// </summary>
        private int maxColumnWidth;

        /// <summary>
        /// Holds registry entries plus queued adds and removes; ActionNeeded tells CommitChanges
        /// which to write.
        /// </summary>
        private ArrayList monitoredKeyList;
        /// <summary>
        /// The index that the next added monitored key will take as its subkey name.
        /// </summary>
        private int nextKeyIndex;

        public FBWFMgrForm()
        {
            // Indexes 0 and 1 are treated as entries that cannot be removed. New keys start at 2
            // unless reading the registry replaces this value.
            nextKeyIndex = 2;

            // Creates the controls and wires their handlers. Setting combo text or selections
            // below therefore runs those handlers during construction.
            InitializeComponent();

            // Created before InitializeRegistryFilterPage fills it. InitializeFBWFPage does not
            // touch this list.
            monitoredKeyList = new ArrayList();

            //
            // Initialize FBWF filter primary page.
            //
            int ret_val = InitializeFBWFPage();
            // A non-zero value is the HRESULT of the failed COM call.
            if (ret_val != 0)
            {
                string msg = "Failed to initialize GV FBWFMgr. " +
                    "err = " + ret_val;
                MessageBox.Show(msg, "FBWF Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }

            // The items are "Enable" and "Disable", so this text matches no item and
            // comboFilter_SelectedIndexChanged does not run. EnableControls is therefore called
            // directly on the next lines.
            comboFilter.Text = (filterEnabledNext) ? "Enabled" : "Disabled";
            // A star marks a setting whose next-session value differs from the running one.
            lblFilterStar.Visible = (filterEnabledCurrent != filterEnabledNext) ? true : false;
            // With the filter off for the next session, every other setting on the page is greyed
            // out but still shows its loaded value.
            EnableControls(filterEnabledNext);

            comboCompression.Text = (compEnabledNext) ? "Enabled" : "Disabled";
            lblCompStar.Visible = (compEnabledCurrent != compEnabledNext) ? true : false;

            comboPrealloc.Text = (preallocEnabledNext) ? "Enabled" : "Disabled";
            // These two stars are shown only when the filter is enabled for the next session.
            lblPreallocStar.Visible = (filterEnabled && (preallocEnabledCurrent != preallocEnabledNext)) ? true : false;

            // If this differs from the designer's "64", textThreshold_TextChanged runs and parses
            // back the same number. The next line then sets the star again, so the filterEnabled
            // condition is the one that holds.
            textBoxThreshold.Text = cacheThresholdNext.ToString();
            lblThresholdStar.Visible = (filterEnabled && (cacheThresholdCurrent != cacheThresholdNext)) ? true : false;

            lblDirStruc.Text = dirStructure;
            lblFileData.Text = fileData;

            // Only two volume rows exist; any further volumes stay in volumeList with no control.
            if (volumeList.Count >= 1)
            {
                Volume vol1 = volumeList[0] as Volume;
                lblDrive1.Text = vol1.DriveLetter;
                // Setting Text to an item string selects that item, so
                // comboDrvProtected1_SelectedIndexChanged runs here, and that handler fills the
                // exclusion list.
                comboDrvProtected1.Text = (vol1.ProtectedNext) ? "Protected" : "Unprotected";
                lblVolume1Star.Visible = (vol1.ProtectedCurrent != vol1.ProtectedNext);
                lblDrive1.Visible = true;
                comboDrvProtected1.Visible = true;
            }
            // comboDrvProtected2 is set the same way, so comboDrvProtected2_SelectedIndexChanged
            // also runs and rebuilds the exclusion view a second time.
            if (volumeList.Count >= 2)
            {
                Volume vol2 = volumeList[1] as Volume;
                lblDrive2.Text = vol2.DriveLetter;
                comboDrvProtected2.Text = (vol2.ProtectedNext) ? "Protected" : "Unprotected";
                lblVolume2Star.Visible = (vol2.ProtectedCurrent != vol2.ProtectedNext);
                lblDrive2.Visible = true;
                comboDrvProtected2.Visible = true;
            }

            //
            //Initialize registry filter secondary page.
            //
            ret_val = InitializeRegistryFilterPage(filterEnabledCurrent);
            // Here -1 means the MonitoredKeys key could not be opened or one of its subkeys could
            // not be read; an error message has already been shown.
            if (ret_val != 0)
            {
                // The tab is removed when reading monitored keys fails.
                this.tabControl.Controls.Remove(RegFilterPage);
            }
        }

        /// <summary>
        /// Disabling only greys out the controls; their values are kept, and CommitChanges still
        /// sends any that differ.
        /// </summary>
        private void EnableControls(bool bEnable)
        {
            comboCompression.Enabled = bEnable;
            comboPrealloc.Enabled = bEnable;
            lblComp.Enabled = bEnable;
            lblPrealloc.Enabled = bEnable;
            lblThreshold.Enabled = bEnable;
            lblMB.Enabled = bEnable;
            textBoxThreshold.Enabled = bEnable;
            lblDir.Enabled = bEnable;
            lblFile.Enabled = bEnable;
            lblDirStruc.Enabled = bEnable;
            lblFileData.Enabled = bEnable;
            MemUsageGroupBox.Enabled = bEnable;
            // Disabling a group box also disables every control inside it. The volume combos and
            // the exclusion and commit buttons are greyed out along with it.
            protectVolumesGroupBox.Enabled = bEnable;
            ExclusionsGroupBox.Enabled = bEnable;
            listViewExclusions.Enabled = bEnable;
        }

        /// <summary>
        /// Returns 0 on success or the HRESULT of a failed COM call. The boolean settings are first
        /// reset to false, so a session missing from the XML reads as all disabled. XML, parse and
        /// cast failures after the COM calls are not caught here; they pass to the caller.
        /// </summary>
        private int InitializeFBWFPage()
        {
            filterEnabledCurrent = false;
            compEnabledCurrent = false;
            preallocEnabledCurrent = false;

            filterEnabledNext = false;
            compEnabledNext = false;
            preallocEnabledNext = false;

            filterEnabled = false;
            compEnabled = false;
            preallocEnabled = false;

            int ret_val = 0;
            // The path column starts at its designer width, and AdjustColumnWidth only widens it.
            maxColumnWidth = columnPath.Width;
            // Both lists are replaced on every call, so Volume and Exclusion objects from an
            // earlier call no longer belong to the dialog's state.
            volumeList = new ArrayList();
            exclusionList = new ArrayList();

            // A new filter manager object is created on each call. The volume handlers call this
            // method again, which replaces fbwfMgr and all lists.
            fbwfMgr = new Interop.GVFBWFLib.GVFBWFMgrClass();
            string fbwfXml;
            XmlDocument xmlDoc;
            XmlNodeList nodeList;

            try
            {
                // The whole configuration for both sessions comes back as one XML string.
                fbwfXml = fbwfMgr.GetFBWFXML();
                // On a COM failure the HRESULT is returned before anything is loaded; the
                // constructor shows it and closes.
                fbwfMgr.GetMinMaxCacheThreshold(out cacheThresholdMin, out cacheThresholdMax);
            }
            catch (COMException e)
            {
                ret_val = e.ErrorCode;
                return ret_val;
            }

            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(fbwfXml);
            // If the root element is not named FBWFSystem, this is null and the next lookup throws
            // NullReferenceException.
            XmlNode fbwfSystem = xmlDoc.SelectSingleNode("FBWFSystem");

            // Get memory usage
            XmlNode nodeMemUsage = fbwfSystem.SelectSingleNode("MemoryUsage");
            // The cast throws InvalidCastException if MemoryUsage is missing, because a null node
            // cannot be cast.
            XmlElement elemMemUsage = (XmlElement)nodeMemUsage;
            // The attributes are byte counts; integer division gives whole MB, e.g. 67108864 gives
            // 64 and 100000000 gives 95. Int32.Parse throws OverflowException for counts above
            // Int32.MaxValue.
            cacheThresholdCurrent = Int32.Parse(elemMemUsage.GetAttribute("CurrentCacheThreshold")) / 1024 / 1024;
            cacheThresholdNext = Int32.Parse(elemMemUsage.GetAttribute("NextCacheThreshold")) / 1024 / 1024;
            // Saved as the baseline. Only a change against this value makes ValidateChanges check
            // the range and makes CommitChanges call SetCacheThreshold.
            cacheThreshold = cacheThresholdNext;
            // "N0" adds the culture's group separators and no decimals, e.g. 1234567 shows as
            // "1,234,567 bytes" under en-US.
            dirStructure = Int32.Parse(elemMemUsage.GetAttribute("DirStructure")).ToString("N0") + " bytes";
            // Both values go through Int32.Parse, so an empty or missing attribute throws
            // FormatException.
            fileData = Int32.Parse(elemMemUsage.GetAttribute("FileData")).ToString("N0") + " bytes";

            // find all (non-network) volumes
            string sysDir = System.Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Takes the first two characters of the system folder, e.g. "C:" from
            // "C:\Windows\system32". This is matched against each drive name with its backslash
            // trimmed ("C:\" to "C:"). Where the system folder is empty (Mono), the runtime's root volume.
            string sysVol = (sysDir.Length != 0) ? sysDir.Substring(0, 2) : Path.GetPathRoot(RuntimeEnvironment.GetRuntimeDirectory());
            // The list is rebuilt from the live drives on every call, so a drive that is not ready
            // at that moment is left out until the next reload.
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo di in drives)
            {
                // Only fixed, ready drives are listed, and two file system formats are skipped by
                // name (case-insensitive).
                if (di.DriveType != DriveType.Fixed) continue;
                if (!di.IsReady) continue;

                if ((string.Compare(di.DriveFormat, "cvfs", true) == 0) ||
                    (string.Compare(di.DriveFormat, "snfs", true) == 0))
                    continue;

                // di.Name is a root such as "C:\"; trimming gives "C:", the form used for every
                // DriveLetter comparison in this class.
                string driveDir = di.Name;
                string drvLetter = driveDir.Trim(new char[] { '\\' });

                // The Volume starts with only its letter. Its name and protection flags are filled
                // in by the session loops below.
                Volume vol = new Volume(drvLetter);
                if (string.Compare(drvLetter, sysVol, true) == 0)
                {
                    systemVol = vol;
                }

                volumeList.Add(vol);
            }

            // The NextSession branch merges into entries made by the CurrentSession branch only
            // when CurrentSession comes first. The CurrentSession branch always adds a new entry
            // without checking for duplicates.
            nodeList = fbwfSystem.SelectNodes("Session");
            foreach (XmlNode nodeSess in nodeList)
            {
                if (nodeSess == null) continue;

                XmlElement elemSess = (XmlElement)nodeSess;
                string sessName = elemSess.GetAttribute("SessionName");
                // CurrentSession fills the *Current fields; NextSession fills both the *Next and
                // the plain fields. Volumes in the XML that were not listed above are ignored, but
                // their exclusions are still added.
                if (sessName == "CurrentSession")
                {
                    // Only the exact string "true" counts; a missing attribute or any other
                    // spelling reads as false.
                    filterEnabledCurrent = (elemSess.GetAttribute("FilterEnabled") == "true") ? true : false;
                    compEnabledCurrent = (elemSess.GetAttribute("CompressionEnabled") == "true") ? true : false;
                    preallocEnabledCurrent = (elemSess.GetAttribute("CachePreAllocationEnabled") == "true") ? true : false;

                    // Each FBWFVolume element carries a drive letter, a volume name, a Protected
                    // flag and any number of Excludes children.
                    XmlNodeList volumeNodeList = nodeSess.SelectNodes("FBWFVolume");
                    foreach (XmlNode nodeVolume in volumeNodeList)
                    {
                        if (nodeVolume != null)
                        {
                            XmlElement elemVolume = (XmlElement)nodeVolume;
                            string driveLetter = elemVolume.GetAttribute("DriveLetter");
                            string driveDir = driveLetter.Trim(new char[] { '\\' });
                            string volName = elemVolume.GetAttribute("VolumeName");
                            // bool.Parse accepts "true" or "false" in any case and throws
                            // FormatException for anything else.
                            bool bProtected = bool.Parse(elemVolume.GetAttribute("Protected"));
                            foreach (Volume v in volumeList)
                            {
                                if (string.Compare(v.DriveLetter, driveDir, true) == 0)
                                {
                                    v.VolumeName = volName;
                                    v.ProtectedCurrent = bProtected;
                                    break;
                                }
                            }

                            XmlNodeList excludeNodeList = nodeVolume.SelectNodes("Excludes");
                            foreach (XmlNode nodeExclude in excludeNodeList)
                            {
                                if (nodeExclude == null) continue;

                                XmlElement elemExclude = (XmlElement)nodeExclude;
                                // Path is appended to the drive letter as is, e.g. "C:" and
                                // "\Temp" give "C:\Temp".
                                string excludeFullPath = driveDir + elemExclude.GetAttribute("Path");
                                Exclusion excl = new Exclusion(excludeFullPath);
                                // Only the current-session flag is set. Excludes stays false
                                // unless NextSession also lists this path, so the entry starts out
                                // as not chosen in the dialog.
                                excl.ExcludesCurrent = true;
                                exclusionList.Add(excl);

                            }
                        }
                    }
                }
                else if (sessName == "NextSession")
                {
                    filterEnabledNext = (elemSess.GetAttribute("FilterEnabled") == "true") ? true : false;
                    filterEnabled = filterEnabledNext;
                    compEnabledNext = (elemSess.GetAttribute("CompressionEnabled") == "true") ? true : false;
                    compEnabled = compEnabledNext;
                    preallocEnabledNext = (elemSess.GetAttribute("CachePreAllocationEnabled") == "true") ? true : false;
                    preallocEnabled = preallocEnabledNext;

                    XmlNodeList volumeNodeList = nodeSess.SelectNodes("FBWFVolume");
                    foreach (XmlNode nodeVolume in volumeNodeList)
                    {
                        if (nodeVolume != null)
                        {
                            XmlElement elemVolume = (XmlElement)nodeVolume;
                            string driveLetter = elemVolume.GetAttribute("DriveLetter");
                            string driveDir = driveLetter.Trim(new char[] { '\\' });
                            string volName = elemVolume.GetAttribute("VolumeName");
                            bool bProtected = bool.Parse(elemVolume.GetAttribute("Protected"));
                            foreach (Volume v in volumeList)
                            {
                                if (v.DriveLetter == driveDir)
                                {
                                    v.VolumeName = volName;
                                    v.ProtectedNext = bProtected;
                                    // Protected starts equal to ProtectedNext, so CommitChanges
                                    // sends nothing for this volume unless the user changes its
                                    // combo.
                                    v.Protected = bProtected;
                                    break;
                                }
                            }

                            XmlNodeList excludeNodeList = nodeVolume.SelectNodes("Excludes");
                            foreach (XmlNode nodeExclude in excludeNodeList)
                            {
                                if (nodeExclude == null) continue;

                                XmlElement elemExclude = (XmlElement)nodeExclude;
                                string excludeFullPath = driveDir + elemExclude.GetAttribute("Path");
                                Exclusion excl = null;

                                // Merges by full path, case-insensitively, so an exclusion listed
                                // in both sessions becomes one entry with both flags.
                                foreach (Exclusion ex in exclusionList)
                                {
                                    if (string.Compare(excludeFullPath, ex.FullPath, true) == 0)
                                    {
                                        excl = ex;
                                        break;
                                    }
                                }

                                if (excl == null)
                                {
                                    excl = new Exclusion(excludeFullPath);
                                    excl.ExcludesNext = true;
                                    // Excludes starts equal to ExcludesNext, so an unchanged entry
                                    // is never sent by CommitChanges.
                                    excl.Excludes = true;
                                    exclusionList.Add(excl);
                                }
                                else
                                {
                                    excl.ExcludesNext = true;
                                    excl.Excludes = true;
                                }
                            }
                        }
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Returns 0 on success or -1 after showing a message. Any exception, such as a subkey name
        /// that is not an integer or a missing value, ends the read. Entries read before it stay in
        /// monitoredKeyList and the list view.
        /// </summary>
        private int InitializeRegistryFilterPage(Boolean filterEnabled)
        {
            try
            {
                //Disable the Add and Remove pushbuttons if the current volume is protected;TFS315693
                if (systemVol.ProtectedCurrent == true)
                {
                    // Adding and removing are both blocked while the system volume is protected in
                    // the running session, and the note explaining this is shown.
                    btnAdd.Enabled = false;
                    btnRemove.Enabled = false;
                    lblNote.Visible = true;
                    //move buttons to right side
                    this.btnAdd.Location = new System.Drawing.Point(266, 419);
                    this.btnRemove.Location = new System.Drawing.Point(347, 419);   
                }
                //
                // Open the registry filter state key.
                //
                using (RegistryKey regFilterKey = Registry.LocalMachine.OpenSubKey(RegFilter_MonitoredKeys, true))
                {
                    // OpenSubKey returns null when the key does not exist. Lacking write access
                    // throws instead, which the catch below reports.
                    if (null == regFilterKey)
                    {
                        MessageBox.Show("Failed to open the registry filter MonitoredKeys key.", "Registry Filter",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return -1;
                    }

                    //
                    // Enumerate subkeys under key and retrieve value for each named value element.
                    // In the name order Windows enumerates them in (Mono's registry gives no order).
                    foreach (string keyName in new SortedSet<string>(regFilterKey.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase))
                    {
                        // Whatever the enumeration order, subkeys 0, 1, 2 and 10 leave
                        // nextKeyIndex at 11.
                        using (RegistryKey monitoredKey = regFilterKey.OpenSubKey(keyName))
                        {
                            // Put the data to the monitored key list for later use
                            int index = Int32.Parse(keyName);
                            // GetValue returns null for a missing value, and calling ToString on
                            // it throws, so a subkey missing any of the three values fails the
                            // whole page.
                            string cld = monitoredKey.GetValue("ClassKey").ToString();
                            string rel = monitoredKey.GetValue("RelativeKeyName").ToString();
                            string fln = monitoredKey.GetValue("FileNameForSaving").ToString();

                            MonitoredKey mk = new MonitoredKey(index, cld, rel, fln);
                            monitoredKeyList.Add(mk);

                            // Put the data to the list view(UI) for display
                            ListViewItem item = new ListViewItem(index.ToString());
                            item.SubItems.Add(cld);
                            item.SubItems.Add(rel);
                            item.SubItems.Add(fln);

                            listViewMonitoredKeys.Items.Add(item);

                            // Find the next available index: one past the highest, as the names
                            // come in text order ("10" before "2").
                            nextKeyIndex = Math.Max(nextKeyIndex, index + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "Failed to initialize Registry Filter page. " +
                    "\nError: " + ex.Message;

                MessageBox.Show(msg, "Registry Filter", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Changing the filter setting also changes the first volume row. That row's handler then
        /// updates the exclusion view through UpdateExclusionList.
        /// </summary>
        private void comboFilter_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 is "Enable" and 1 is "Disable", following the designer's item order; the
            // compression and preallocation combos use the same order.
            if (comboFilter.SelectedIndex == 0)
            {
                EnableControls(true);
                filterEnabledNext = true;
                // Setting the index raises comboDrvProtected1_SelectedIndexChanged. Enabling the
                // filter therefore selects Protected for the first volume, and if that volume is
                // not protected for the next session, the filter is called right away.
                comboDrvProtected1.SelectedIndex = 0;
            }
            else
            {
                EnableControls(false);
                filterEnabledNext = false;
                // Disabling selects Unprotected for the first volume. This only clears its
                // Protected flag; nothing is sent until OK.
                comboDrvProtected1.SelectedIndex = 1;
            }
            lblFilterStar.Visible = (filterEnabledNext != filterEnabledCurrent) ? true : false;
        }

        private void comboCompression_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Any index but 0, including -1 when typed text matches no item, reads as disabled.
            // The same holds for the preallocation combo.
            if (comboCompression.SelectedIndex == 0)
            {
                compEnabledNext = true;
            }
            else
            {
                compEnabledNext = false;
            }
            lblCompStar.Visible = (compEnabledNext != compEnabledCurrent) ? true : false;
        }

        private void comboPrealloc_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (comboPrealloc.SelectedIndex == 0)
            {
                this.preallocEnabledNext = true;
            }
            else
            {
                preallocEnabledNext = false;
            }
            lblPreallocStar.Visible = (preallocEnabledNext != preallocEnabledCurrent) ? true : false;
        }

        /// <summary>
        /// Returns false after showing a warning; btnOK_Click then stops before anything is sent.
        /// </summary>
        private bool ValidateChanges()
        {
            // The range is checked only when the value differs from the loaded next-session
            // threshold. The limits come from GetMinMaxCacheThreshold and are compared as MB.
            if (cacheThresholdNext != cacheThreshold)
            {
                // The int and UInt32 operands are both widened to long, so a negative value
                // compares below the minimum. For example, with limits of 16 and 1024, 8 fails and
                // 64 passes.
                if (cacheThresholdNext < cacheThresholdMin ||
                    cacheThresholdNext > cacheThresholdMax)
                {
                    string msg = "Cache threshold value should range from " + cacheThresholdMin +
                        "MB to " + cacheThresholdMax + "MB.";
                    MessageBox.Show(msg, "Validate Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns whether the user should be asked to restart. Settings are sent first, then
        /// volume protection, then exclusions, then the queued registry changes.
        /// </summary>
        private bool CommitChanges()
        {
            bool rebootNeeded = false;

            StringBuilder errorMsg = new StringBuilder();

            // Each setting is sent only when the dialog's value differs from the next-session
            // value loaded at start. A failed call is recorded in errorMsg and the remaining calls
            // still run; all failures are shown together at the end.
            if (filterEnabledNext != filterEnabled)
            {
                try
                {
                    // The call passes the dialog's choice, so choosing Disable sends false.
                    fbwfMgr.EnableFBWF(filterEnabledNext);
                }
                catch (COMException errCOM)
                {
                    string op = (filterEnabledNext == true) ? "enable" : "disable";
                    string msg = "Failed to " + op + " FBWF filter. Error code = " + errCOM.ErrorCode.ToString("X");
                    errorMsg.AppendLine(msg);
                }
            }

            if (compEnabledNext != compEnabled)
            {
                try
                {
                    fbwfMgr.EnableCompression(compEnabledNext);
                }
                catch (COMException errCOM)

                {
                    string op = (compEnabledNext == true) ? "enable" : "disable";
                    string msg = "Failed to " + op + " cache compression. Error code = " + errCOM.ErrorCode.ToString("X");
                    errorMsg.AppendLine(msg);
                }
            }

            if (preallocEnabledNext != preallocEnabled)
            {
                try
                {
                    fbwfMgr.EnableCachePreAllocation(preallocEnabledNext);
                }
                catch (COMException errCOM)
                {
                    string op = (preallocEnabledNext == true) ? "enable" : "disable";
                    string msg = "Failed to " + op + " cache preallocation. Error code = " + errCOM.ErrorCode.ToString("X");
                    errorMsg.AppendLine(msg);
                }
            }

            if (cacheThresholdNext != cacheThreshold)
            {
                try
                {
                    // The value sent is the whole-megabyte number from the text box, not a byte
                    // count.
                    fbwfMgr.SetCacheThreshold(cacheThresholdNext);
                }
                catch (COMException errCOM)
                {
                    string msg = "Failed to set cache threshold to " + cacheThresholdNext + "MB. Error code = " + errCOM.ErrorCode.ToString("X");
                    errorMsg.AppendLine(msg);
                }
                catch
                {
                    string msg = "error";
                    errorMsg.AppendLine(msg);
                }
            }

            // Changing the filter itself always asks for a restart; the other settings do so only
            // when the filter is on in the current session. For example, with the filter on and
            // staying on, a threshold change from 64 to 128 MB asks for a restart. With the filter
            // off now, a compression change does not ask by this test alone.
            if (filterEnabledCurrent != filterEnabledNext ||
                (filterEnabledCurrent && preallocEnabledCurrent != preallocEnabledNext) ||
                (filterEnabledCurrent && compEnabledCurrent != compEnabledNext) ||
                (filterEnabledCurrent && cacheThresholdCurrent != cacheThresholdNext))
            {
                rebootNeeded = true;
            }

            // The loop covers every listed volume, including any beyond the two shown on the page.
            foreach (Volume vol in volumeList)
            {
                // Protected holds the choice made in this dialog, and ProtectedNext holds the
                // next-session state read from the filter. Only volumes whose choice differs are
                // sent, and the call passes the choice.
                if (vol.ProtectedNext != vol.Protected)
                {
                    try
                    {
                        fbwfMgr.ProtectVolume(vol.DriveLetter, vol.Protected);
                        // Set only after the call succeeds, so a failed protection change alone
                        // does not prompt a restart.
                        rebootNeeded = true;
                    }
                    catch (COMException errCOM)
                    {
                        string op = (vol.Protected == true) ? "protect" : "unprotect";
                        string msg = "Failed to " + op + " volume " + vol.DriveLetter +
                            ". Error code = " + errCOM.ErrorCode.ToString("X");
                        errorMsg.AppendLine(msg);
                    }
                }
            }

            foreach (Exclusion exclusion in exclusionList)
            {
                // Excludes is the dialog's choice and ExcludesNext the loaded next-session state.
                // An entry added and then removed before OK has both false, so nothing is sent for
                // it.
                if (exclusion.ExcludesNext != exclusion.Excludes)
                {
                    try
                    {
                        // The entry's volume name and path name are passed separately, not as the
                        // combined full path.
                        if (exclusion.Excludes)
                        {
                            fbwfMgr.AddExclusion(exclusion.VolumeName, exclusion.PathName);
                        }
                        else
                        {
                            fbwfMgr.RemoveExclusion(exclusion.VolumeName, exclusion.PathName);
                        }

                        rebootNeeded = true;
                    }
                    catch (COMException errCOM)
                    {
                        string op = (exclusion.Excludes == true) ? "add" : "remove";
                        string msg = "Failed to " + op + " exclusion for '" + exclusion.FullPath +
                            "'. Error code = " + errCOM.ErrorCode.ToString("X");
                        errorMsg.AppendLine(msg);
                    }
                }
            }

            //we cannot manage monitored keys when system volume is protected;TFS315693
            if (systemVol.ProtectedCurrent == false)
            {
                // Registry changes never set rebootNeeded, and their failures are logged to the
                // event log instead of being added to errorMsg.
                foreach (MonitoredKey monitoredKey in monitoredKeyList)
                {
                    if (monitoredKey.ActionNeeded != MonitoredKeyAction.None)
                    {
                        CommitMonitoredKey(monitoredKey);
                    }
                }
            }

            // One box lists every failed call, one per line, each with its HRESULT in hexadecimal.
            if (errorMsg.Length > 0)
            {
                MessageBox.Show(errorMsg.ToString(), "FBWF Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return rebootNeeded;
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // When validation fails nothing is sent and the dialog stays open. After CommitChanges
            // the dialog closes even if some calls failed.
            if (!ValidateChanges()) return;

            bool bNeedReboot = CommitChanges();
            if (bNeedReboot)
            {
                DialogResult result = MessageBox.Show("You must restart this computer for the changes to take effect.\n" +
                    "Do you want to restart the computer now?", "FBWF Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (result == DialogResult.Yes)
                {
                    // Reboot is called only after every commit step has finished. Any failures
                    // have already been shown above.
                    fbwfMgr.Reboot();
                }
            }
            Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Nothing is sent on Cancel. Protection already applied at once by a volume row
            // handler stays applied.
            Close();
        }

        private void btnAddFile_Click(object sender, System.EventArgs e)
        {
            // Each selected file goes through AddExclusion with its messages enabled, so a
            // multi-selection can show one message per file.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                string[] selectedFiles = dialog.FileNames;
                foreach (string f in selectedFiles)
                {
                    AddExclusion(f, false);
                }
            }
        }

        private void btnAddFolder_Click(object sender, System.EventArgs e)
        {
            // Only one folder can be picked, and it passes through the same checks as a file.
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                string selectedFolder = dialog.SelectedPath;
                AddExclusion(selectedFolder, false);
            }
        }

        /// <summary>
        /// Returns true only for a case-insensitive path match whose Excludes is still set.
        /// </summary>
        private bool ExclusionExist(string fullPath)
        {
            bool exist = false;

            foreach (Exclusion x in exclusionList)
            {
                // Entries marked for removal in this dialog are ignored, so removing a folder lets
                // items under it be added again.
                if (string.Compare(x.FullPath, fullPath, true) == 0 && x.Excludes == true)
                {
                    exist = true;
                    break;
                }
            }

            return exist;
        }

        /// <summary>
        /// silent suppresses only the two informational messages above; the volume warnings below
        /// always show.
        /// </summary>
        private void AddExclusion(string fullPath, bool silent)
        {
            // An entry with the same path (case-insensitive) is reused. If it was removed earlier
            // in this dialog it is restored; otherwise the user is told it already exists. No
            // second entry is ever created for a known path.
            foreach (Exclusion x in exclusionList)
            {
                if (string.Compare(x.FullPath, fullPath, true) == 0)
                {
                    if (x.Excludes == true)
                    {
                        if (!silent)
                        {
                            MessageBox.Show("The selected item already exists in the list.",
                                "Add Exclusion", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        x.Excludes = true;
                        // A restored entry goes back into the view with the default text color.
                        // The column width is not recalculated for it.
                        listViewExclusions.Items.Add(x.FullPath, (x.Directory == true) ? 0 : 1);
                    }
                    return;
                }
            }

            // A path beneath a folder that is already excluded is refused.
            if (ParentFolderExist(fullPath))
            {
                if (!silent)
                {
                    MessageBox.Show("The parent folder of the selected item already exists in the list.",
                        "Add Exclusion", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return;
            }

            // The new entry's VolumeName, derived by Exclusion from the path, is matched against
            // each drive letter below.
            Exclusion exclusion = new Exclusion(fullPath);
            exclusion.Excludes = true;

            Volume exVol = null;

            foreach (Volume v in volumeList)
            {
                if (string.Compare(v.DriveLetter, exclusion.VolumeName, true) == 0)
                {
                    exVol = v;
                    break;
                }
            }

            // Only volumes in volumeList can take exclusions: fixed, ready drives that were not
            // skipped by format.
            if (exVol == null)
            {
                MessageBox.Show("The selected volume is not able to be protected by FBWF.",
                    "Add Exclusion", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // This checks the protection chosen in this dialog, not the current session, so an
            // exclusion can be queued for a volume that becomes protected only after restart.
            if (exVol.Protected == false)
            {
                string msg = "Volume " + exVol.DriveLetter + " is not currently configured to be protected by FBWF.\n";

                MessageBox.Show(msg,
                    "Protect Volume", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The entry is stored only after all checks pass, so a refused path leaves no trace in
            // exclusionList.
            exclusionList.Add(exclusion);

            AdjustColumnWidth(fullPath);

            int imgIndex = (exclusion.Directory) ? 0 : 1;
            ListViewItem item = new ListViewItem(fullPath, imgIndex);
            // Gray marks an entry that takes effect only after a restart, as in
            // UpdateExclusionList.
            item.ForeColor = Color.Gray;
            listViewExclusions.Items.Add(item);
            lblExclusionStar.Visible = true;
        }

        private void btnRemoveExclusion_Click(object sender, System.EventArgs e)
        {
            ListView.SelectedListViewItemCollection selection = listViewExclusions.SelectedItems;
            if (selection.Count == 0)
            {
                MessageBox.Show("Select an item to remove first.", "Remove Exclusion", MessageBoxButtons.OK);
                return;
            }

            foreach (ListViewItem item in selection)
            {
                Exclusion exclusion = null;

                foreach (Exclusion x in exclusionList)
                {
                    // The view shows FullPath as the item text, so the text locates the entry.
                    if (string.Compare(x.FullPath, item.Text, true) == 0)
                    {
                        exclusion = x;
                        break;
                    }
                }

                if (exclusion != null)
                {
                    // The entry stays in exclusionList with Excludes cleared. CommitChanges
                    // removes it from the filter only if it was excluded in the next session.
                    exclusion.Excludes = false;
                    listViewExclusions.Items.Remove(item);
                }
            }
            // The star is shown after any removal, even of an entry added in this dialog.
            lblExclusionStar.Visible = true;
        }

        private void textThreshold_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Only digits and backspace (character 8) are let through; anything else that reaches
            // Text is handled by TryParse in textThreshold_TextChanged.
            if (e.KeyChar < '0' || e.KeyChar > '9')
            {
                // Character 8 is the backspace key, so the user can still delete digits.
                if (e.KeyChar != 8)  // BACKSPACE 
                {
                    e.Handled = true;
                }
            }
        }

        private void textThreshold_TextChanged(object sender, System.EventArgs e)
        {
            // Clearing the box, or entering a number too large for Int32, leaves the last parsed
            // value in cacheThresholdNext.
            if (textBoxThreshold.Text != string.Empty)
            {
                int value;
                if (Int32.TryParse(textBoxThreshold.Text, out value))
                {
                    cacheThresholdNext = value;
                }
            }

            // The star compares with the current session, so typing the running value back hides
            // it.
            lblThresholdStar.Visible = (cacheThresholdNext != cacheThresholdCurrent) ? true : false;
        }

        /// <summary>
        /// Rebuilds the exclusion view from exclusionList and applies the same gray or black
        /// coloring that AddExclusion uses.
        /// </summary>
        private void UpdateExclusionList()
        {
            bool needStar = false;
            // Clearing first means the view holds only what this pass adds; any hidden entries
            // still exist in exclusionList.
            listViewExclusions.Items.Clear();
            foreach (Exclusion x in exclusionList)
            {
                // Entries on volumes not chosen as protected in the dialog are hidden but kept in
                // exclusionList.
                if (IsVolumeProtected(x.VolumeName))
                {
                    if (x.NeedsReboot && !x.Excludes)
                    {
                        // !Excldues check is for the case when the user adds an exclusion for a
                        // volume/folder and then unprotects/protects the queue. The exclusion is
                        // still there but it becomes invalid. In this case, the user should have
                        // the opportunity to remove the invalid entry from the list. 
                        continue;
                    }
                    //do not show temporary FBWF directory;TFS317144
                    if (0 == string.Compare(x.FullPath, "C:\\regfData",true)) continue;

                    // Every visible path can widen the column, and the width is kept across
                    // rebuilds.
                    AdjustColumnWidth(x.FullPath);
                    int imgIndex = (x.Directory) ? 0 : 1;  // image index 0 = directory, 1 = file
                    ListViewItem item = new ListViewItem(x.FullPath, imgIndex);
                    if (x.NeedsReboot)
                    {
                        needStar = true;
                        item.ForeColor = Color.Gray;
                    }
                    else
                    {
                        item.ForeColor = Color.Black;
                    }
                    listViewExclusions.Items.Add(item);
                }
            }

            // The star is only ever shown here, never hidden.
            if (needStar) lblExclusionStar.Visible = true;
        }

        /// <summary>
        /// Finds the volume by the drive letter shown on lblDrive1, which the constructor set from
        /// the first entry in volumeList.
        /// </summary>
        private void comboDrvProtected1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 is "Protected"; any other index, including -1 for text matching no item,
            // counts as unprotected.
            bool bProtected = (comboDrvProtected1.SelectedIndex == 0) ? true : false;

            foreach (Volume vol in volumeList)
            {
                if (String.Compare(vol.DriveLetter, lblDrive1.Text, true) == 0)
                {
                    vol.Protected = bProtected;
                    lblVolume1Star.Visible = (vol.ProtectedCurrent != bProtected) ? true : false;
                    // Choosing Protected for a volume that is not protected in the next session is
                    // sent to the filter at once, not on OK. The filter is enabled, the volume
                    // protected, and all state reloaded from the filter. The reload replaces
                    // volumeList and exclusionList, so exclusion edits not yet committed are lost,
                    // and this loop keeps walking the old list.
                    if (bProtected && !vol.ProtectedNext)
                    {
                        try
                        {
                            fbwfMgr.EnableFBWF(true);
                            fbwfMgr.ProtectVolume(vol.DriveLetter, true);
                        }
                        catch (COMException errCOM)
                        {
                            string msg = "Failed to protect volume " + vol.DriveLetter +
                                ". Error code = " + errCOM.ErrorCode.ToString("X");
                            MessageBox.Show(msg, "FBWF Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // The return value is ignored; a failed reload leaves the new, partly
                        // filled lists in place.
                        InitializeFBWFPage();
                    }
                    // Runs after any reload, so the view reflects the newly loaded exclusions.
                    UpdateExclusionList();
                }
            }
        }

        private void comboDrvProtected2_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The same index rule as the first row: only index 0 counts as protected.
            bool bProtected = (comboDrvProtected2.SelectedIndex == 0) ? true : false;

            foreach (Volume vol in volumeList)
            {
                if (String.Compare(vol.DriveLetter, lblDrive2.Text, true) == 0)      
                {
                    vol.Protected = bProtected;
                    lblVolume2Star.Visible = (vol.ProtectedCurrent != bProtected) ? true : false;
                    // Same immediate enable, protect and reload as for the first volume row, with
                    // the same loss of uncommitted exclusion edits.
                    if (bProtected && !vol.ProtectedNext)
                    {
                        try
                        {
                            fbwfMgr.EnableFBWF(true);
                            fbwfMgr.ProtectVolume(vol.DriveLetter, true);
                        }
                        catch (COMException errCOM)
                        {
                            string msg = "Failed to protect volume " + vol.DriveLetter +
                                ". Error code = " + errCOM.ErrorCode.ToString("X");
                            MessageBox.Show(msg, "FBWF Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        InitializeFBWFPage();
                    }
                    UpdateExclusionList();
                }
            }
        }

        /// <summary>
        /// Returns true when any ancestor of fullPath is an excluded entry. A path with no parent,
        /// such as a bare root, returns false.
        /// </summary>
        private bool ParentFolderExist(string fullPath)
        {
            bool exist = false;
            DirectoryInfo item = new DirectoryInfo(fullPath);

            // DirectoryInfo.Parent walks up to the root, e.g. "C:\A\B\f.txt" checks "C:\A\B",
            // "C:\A" and "C:\". Only entries with Excludes set count, through ExclusionExist.
            for (DirectoryInfo parent = item.Parent; parent != null; parent = parent.Parent)
            {
                if (ExclusionExist(parent.FullName))
                {
                    exist = true;
                    break;
                }
            }

            return exist;
        }

        private void AdjustColumnWidth(string text)
        {
            // Measuring needs a Graphics object for the list view, which is disposed right after
            // use.
            Graphics g = listViewExclusions.CreateGraphics();
            SizeF textSize = g.MeasureString(text, listViewExclusions.Font);
            g.Dispose();
            // Adds 16 pixels of padding, e.g. text measuring 290.4 gives 306, wider than the
            // initial 300, so the column grows. It never shrinks.
            int newWidth = (int)(textSize.Width) + 16;
            if (newWidth > maxColumnWidth)
            {
                maxColumnWidth = newWidth;
                columnPath.Width = maxColumnWidth;
            }
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            // Browsing only fills the text box. Nothing is committed until the Commit button is
            // pressed.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                textBoxCommit.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Uses the protection chosen in the dialog. A letter matching no listed volume returns
        /// false, so its exclusions stay hidden.
        /// </summary>
        private bool IsVolumeProtected(string drvLetter)
        {
            bool protecd = false;
            foreach (Volume v in volumeList)
            {
                if (string.Compare(v.DriveLetter, drvLetter, true) == 0)
                {
                    if (v.Protected)
                    {
                        protecd = true;
                        break;
                    }
                }
            }
            return protecd;
        }

        private void btnCommit_Click(object sender, System.EventArgs e)
        {
            string filePath = textBoxCommit.Text; 
            
            // An empty box does nothing and shows no message.
            if (filePath.Length == 0) return;

            FileInfo file = new FileInfo(filePath);
            // The file must exist at the moment of the click. Folders are not accepted by this
            // check.
            if(file.Exists == false)
            {
                MessageBox.Show("The specified file does not exist.", "Commit File",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Splits at the first backslash, e.g. "C:\Data\log.txt" gives drive "C:" and name
            // "\Data\log.txt"; a Unix path splits after its root "/".
            int pos = filePath.StartsWith("/") ? 1 : filePath.IndexOf('\\');
            string drvLetter = filePath.Substring(0, pos);
            string fileName = filePath.Substring(pos);

            bool protecd = false;
            foreach (Volume v in volumeList)
            {
                if (string.Compare(v.DriveLetter, drvLetter, true) == 0)
                {
                    // Only volumes protected in the current session are accepted; the dialog's
                    // pending choice does not count.
                    if (v.ProtectedCurrent)
                    {
                        protecd = true;
                        break;
                    }
                }
            }

            if (!protecd)
            {
                MessageBox.Show("The volume is not currently protected by FBWF. No need to commit.", "Commit File",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                // Passes the drive and the remaining path separately, the same split used for the
                // volume lookup above.
                fbwfMgr.CommitFile(drvLetter, fileName);
            }
            catch (COMException errCOM)
            {
                // The message rebuilds the path with an extra backslash, since fileName already
                // begins with one.
                string msg = "Failed to commit file '" + drvLetter + "\\" + fileName +
                    "'. \n\nError code = " + errCOM.ErrorCode.ToString("X");
                MessageBox.Show(msg, "Commit File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string msg_done = "Changes made to file " + filePath + " are commited.";

            MessageBox.Show(msg_done, "Commit File", MessageBoxButtons.OK, MessageBoxIcon.Information);

        }

        /// <summary>
        /// For example, with entries A (file "a.rgf") and B (key HKLM\Software\App), adding
        /// HKLM\Software\App as "a.rgf" returns -2. Entry A is checked first and matches on the
        /// file name.
        /// </summary>
        private int AddMonitoredKey(string clsKey, string relKey, string fileName)
        {
            // Forward slashes are accepted and converted, e.g. "Software/App" becomes
            // "Software\App".
            if (relKey.IndexOf('/') != -1)
            {
                // The conversion happens before validation, so both the registry lookup and the
                // duplicate check see backslashes.
                relKey = relKey.Replace('/', '\\');
            }

            if (!ValidateRegistryKey(clsKey, relKey))
            {
                return -1;
            }

            // Checks run per entry in list order, and the first match decides. The same class and
            // relative key (case-insensitive) returns 0; a file name already in use returns -2.
            // The method returns 1 when the key is queued for adding and -1 when it fails
            // ValidateRegistryKey.
            foreach (MonitoredKey m in monitoredKeyList)
            {
                if (string.Compare(m.ClassKey, clsKey, true) == 0 &&
                    string.Compare(m.RelativeKey, relKey, true) == 0)
                {
                    return 0;
                }

                if (string.Compare(m.FileName, fileName, true) == 0)
                {
                    return -2;
                }
            }

            // The new key takes nextKeyIndex as its subkey name and is written to the registry
            // only on OK.
            MonitoredKey key = new MonitoredKey(nextKeyIndex, clsKey, relKey, fileName);
            // Marked as Add so that CommitChanges creates the subkey on OK. btnRemove_Click can
            // drop it before then.
            key.ActionNeeded = MonitoredKeyAction.Add;
            monitoredKeyList.Add(key);

            ListViewItem item = new ListViewItem(nextKeyIndex.ToString());
            item.SubItems.Add(clsKey);
            item.SubItems.Add(relKey);
            item.SubItems.Add(fileName);

            listViewMonitoredKeys.Items.Add(item);

            // Incremented only after a successful queue, so refused entries do not use up an
            // index.
            nextKeyIndex++;
            return 1;
        }

        /// <summary>
        /// Applies one queued Add or Remove to the registry, logs the outcome and returns true on
        /// success. The key's ActionNeeded is left unchanged.
        /// </summary>
        private bool CommitMonitoredKey(MonitoredKey key)
        {
            bool ret_val = false;
            string act = "";
            string detail = "";
            try
            {
                // The parent key is opened again for each entry, so each change stands alone, and
                // one failure does not stop the rest in CommitChanges.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegFilter_MonitoredKeys, true))
                {
                    if (null == regKey)
                    {
                        detail = "Cannot open the registry filter MonitoredKeys key.";
                        throw new Exception(detail);
                    }
                    // CreateSubKey opens the subkey if it already exists, so its three values are
                    // overwritten. DeleteSubKey throws when the subkey is missing; either failure
                    // is logged as an error event and false is returned.
                    if (key.ActionNeeded == MonitoredKeyAction.Add)
                    {
                        act = "Add";
                        // The subkey name is the decimal index, for example "11" for index 11.
                        using (RegistryKey subKey = regKey.CreateSubKey(key.Index.ToString()))
                        {
                            if (null == subKey)
                            {
                                detail = "Cannot create subkey " + key.Index;
                                throw new Exception(detail);
                            }
                            subKey.SetValue("ClassKey", key.ClassKey, RegistryValueKind.String);
                            subKey.SetValue("RelativeKeyName", key.RelativeKey, RegistryValueKind.String);
                            subKey.SetValue("FileNameForSaving", key.FileName, RegistryValueKind.String);
                        }
                    }
                    else if (key.ActionNeeded == MonitoredKeyAction.Remove)
                    {
                        act = "Remove";
                        regKey.DeleteSubKey(key.Index.ToString());

                        //UCSP# : 318378, this is temp solution
                        if (key.Index == (nextKeyIndex - 1))
                        {
                            nextKeyIndex = key.Index;
                        }
                    }
                }
                ret_val = true;
            }
            catch (Exception ex)
            {
                detail = ex.Message;
            }

            string msg;
            if (ret_val == true)
            {
                msg = act + "ed monitored key [" + key.Index + "] [" + key.ClassKey +
                    "\\" + key.RelativeKey + "] in registry filter.";
                // Success and failure are both written to the event log; CommitChanges does not
                // use the return value.
                LogRegistryFilterEvent(msg, EventLogEntryType.Information);
            }
            else
            {
                // act is still empty if opening the parent key failed, so such a message names no
                // operation.
                msg = "Failed to " + act.ToLower() + " monitored key [" + key.Index + "] [" + key.ClassKey +
                    "\\" + key.RelativeKey + "] in registry filter.\nError:" + detail;
                LogRegistryFilterEvent(msg, EventLogEntryType.Error);
            }

            return ret_val;
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            // The class key, relative key and base file name are read from the dialog's properties
            // only when it returns OK.
            AddRegistryKeyForm dialog = new AddRegistryKeyForm();
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                string classKey = dialog.ClassKey;
                string relativeKey = dialog.RelativeKey;
                // The ".rgf" extension is always appended, so the name entered excludes it and the
                // duplicate check in AddMonitoredKey compares the full name.
                string fileName = dialog.FileName + ".rgf";

                // A return of 1 means the key was queued; no message is shown, and the new row is
                // already in the list view.
                int ret_val = AddMonitoredKey(classKey, relativeKey, fileName);

                if (ret_val == 0)
                {
                    string msg = "The entered registry key already exists in the list. \n  " +
                        classKey + "\\" + relativeKey;
                    MessageBox.Show(msg, "Add Monitored Key", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else if (ret_val == -1)
                {
                    string msg = "The entered registry key is invalid or does not exist. \n  " +
                        classKey + "\\" + relativeKey;
                    MessageBox.Show(msg, "Add Monitored Key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (ret_val == -2)
                {
                    string msg = "The entered file name \"" +
                        fileName + "\" is already used by another key. \n";
                    MessageBox.Show(msg, "Add Monitored Key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private bool ValidateRegistryKey(string clsKey, string relKey)
        {
            // The class key must be one of the exact upper-case abbreviations below, and the
            // relative key must already exist under it. An empty value for either fails.
            if (clsKey == string.Empty || relKey == string.Empty) return false;

            RegistryKey rootKey;
            // The match is case-sensitive, so "hklm" or "HKEY_LOCAL_MACHINE" returns false.
            switch (clsKey)
            {
                case "HKLM":
                    rootKey = Registry.LocalMachine;
                    break;
                case "HKU":
                    rootKey = Registry.Users;
                    break;
                case "HKCU":
                    rootKey = Registry.CurrentUser;
                    break;
                case "HKCR":
                    rootKey = Registry.ClassesRoot;
                    break;
                case "HKCC":
                    rootKey = Registry.CurrentConfig;
                    break;
                default:
                    return false;
            }

            // Opened read-only and closed at once; only its existence is checked, not whether it
            // can be written.
            using (RegistryKey testKey = rootKey.OpenSubKey(relKey))
            {
                return (testKey != null) ? true : false;
            }
        }

        /// <summary>
        /// Returns false for an empty name or one already used by any entry in monitoredKeyList,
        /// compared case-insensitively. Entries queued for removal still count as used.
        /// </summary>
        private bool ValidateFileName(string fileName)
        {
            if (fileName == string.Empty) return false;

            bool nameExists = false;
            foreach (MonitoredKey m in monitoredKeyList)
            {
                if (string.Compare(m.FileName, fileName, true) == 0)
                {
                    nameExists = true;
                    break;
                }
            }

            return (!nameExists);
        }

        /// <summary>
        /// Writes msg with the given entry type to a named log under a fixed source, creating the
        /// source when either is missing.
        /// </summary>
        private void LogRegistryFilterEvent(string msg, System.Diagnostics.EventLogEntryType type)
        {
            // The event source is created when either the log or the source is missing. Creating a
            // source needs administrative rights.
            if (!(EventLog.Exists("XPEmbedded"))
                || !(EventLog.SourceExists("RegistryFilter")))
            {
                EventLog.CreateEventSource("RegistryFilter", "XPEmbedded");
            }
            EventLog myLog = new EventLog("XPEmbedded");
            myLog.Source = "RegistryFilter";
            // Exceptions from creating the source or writing the entry are not caught here, so
            // they pass up through CommitMonitoredKey to CommitChanges.
            myLog.WriteEntry(msg, type);
        }

        private void listViewMonitoredKeys_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The list view allows only one selected row, so this loop sees at most one item.
            foreach (ListViewItem item in listViewMonitoredKeys.SelectedItems)
            {
                // Keys at index 0 and 1 can never be removed, and no key can be while the system
                // volume is protected in the current session. Only the first selected item is
                // examined; with nothing selected, the button keeps its state.
                if (systemVol.ProtectedCurrent == true || item.Text == "0" || item.Text == "1")
                {
                    btnRemove.Enabled = false;
                    break;
                }
                else
                {
                    btnRemove.Enabled = true;
                    break;
                }
            }
            
        }
        
        private void btnRemove_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem item in listViewMonitoredKeys.SelectedItems)
            {
                // The first column holds the index, which is also the registry subkey name.
                int index = Int32.Parse(item.Text);
                MonitoredKey key = null;
                foreach (MonitoredKey m in monitoredKeyList)
                {
                    if (m.Index == index)
                    {
                        key = m;
                        break;
                    }
                }

                // An index not found in monitoredKeyList ends the loop with no change; only the
                // first selected item is ever handled.
                if (key == null) break;

                // A key added in this dialog and not yet written is simply dropped. A key that
                // exists in the registry is marked for deletion on OK and stays in
                // monitoredKeyList until then, so its key path and file name still count as taken.
                // nextKeyIndex is not rolled back, so indexes may skip.
                if (key.ActionNeeded == MonitoredKeyAction.Add)
                {
                    monitoredKeyList.Remove(key);
                }
                else
                {
                    key.ActionNeeded = MonitoredKeyAction.Remove;
                }

                // The row leaves the view right away for both Add and Remove cases, so it cannot
                // be selected and removed twice.
                listViewMonitoredKeys.Items.Remove(item);
                break;
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the image list, before the base
        /// form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage FBWFFilterPage;
        private System.Windows.Forms.TabPage RegFilterPage;
        private System.Windows.Forms.GroupBox MemUsageGroupBox;
        private System.Windows.Forms.Label lblThreshold;
        private System.Windows.Forms.GroupBox FilterSettingsGroupBox;
        private System.Windows.Forms.GroupBox protectVolumesGroupBox;
        private System.Windows.Forms.GroupBox ExclusionsGroupBox;
        private System.Windows.Forms.Button btnAddFile;
        private System.Windows.Forms.Button btnRemoveExclusion;
        private System.Windows.Forms.Label lblPrealloc;
        private System.Windows.Forms.Label lblComp;
        private System.Windows.Forms.Label lblFilter;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.Label lblDir;
        private System.Windows.Forms.Label lblFileData;
        private System.Windows.Forms.Label lblDirStruc;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ComboBox comboFilter;
        private System.Windows.Forms.ComboBox comboPrealloc;
        private System.Windows.Forms.ComboBox comboCompression;
        private System.Windows.Forms.TextBox textBoxThreshold;
        private System.Windows.Forms.Label lblMB;
        private System.Windows.Forms.Label lblDrive2;
        private System.Windows.Forms.Label lblDrive1;
        private System.Windows.Forms.ComboBox comboDrvProtected1;
        private System.Windows.Forms.ComboBox comboDrvProtected2;
        private System.Windows.Forms.PictureBox starExclusions;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblNeedReboot;
        private System.Windows.Forms.Button btnAddFolder;
        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.ListView listViewExclusions;
        private System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// Starts at the designer width of 300 pixels, which InitializeFBWFPage copies into
        /// maxColumnWidth.
        /// </summary>
        private System.Windows.Forms.ColumnHeader columnPath;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxCommit;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnCommit;
        private System.Windows.Forms.ListView listViewMonitoredKeys;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ColumnHeader columnIndex;
        private System.Windows.Forms.ColumnHeader columnClassKey;
        private System.Windows.Forms.ColumnHeader columnFileName;
        private System.Windows.Forms.ColumnHeader columnRelativeKey;
        private System.Windows.Forms.Label lblFilterStar;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Label lblExclusionStar;
        private System.Windows.Forms.Label lblVolume2Star;
        private System.Windows.Forms.Label lblVolume1Star;
        private System.Windows.Forms.Label lblThresholdStar;
        private System.Windows.Forms.Label lblPreallocStar;
        private System.Windows.Forms.Label lblCompStar;
        /// <summary>
        /// Shown only when the system volume is protected in the running session.
        /// </summary>
        private System.Windows.Forms.Label lblNote;

        /// <summary>
        /// Builds the fixed layout and wires every handler. The order of items added to each combo
        /// sets the SelectedIndex meanings the handlers rely on: 0 is Enable or Protected, and 1 is
        /// Disable or Unprotected. The minimum and maximum sizes are equal, so the form cannot be
        /// resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FBWFMgrForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.FBWFFilterPage = new System.Windows.Forms.TabPage();
            this.ExclusionsGroupBox = new System.Windows.Forms.GroupBox();
            this.lblExclusionStar = new System.Windows.Forms.Label();
            this.textBoxCommit = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listViewExclusions = new System.Windows.Forms.ListView();
            this.columnPath = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.lblDesc = new System.Windows.Forms.Label();
            this.starExclusions = new System.Windows.Forms.PictureBox();
            this.btnCommit = new System.Windows.Forms.Button();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnRemoveExclusion = new System.Windows.Forms.Button();
            this.btnAddFolder = new System.Windows.Forms.Button();
            this.btnAddFile = new System.Windows.Forms.Button();
            this.protectVolumesGroupBox = new System.Windows.Forms.GroupBox();
            this.lblVolume2Star = new System.Windows.Forms.Label();
            this.lblVolume1Star = new System.Windows.Forms.Label();
            this.lblDrive2 = new System.Windows.Forms.Label();
            this.lblDrive1 = new System.Windows.Forms.Label();
            this.comboDrvProtected2 = new System.Windows.Forms.ComboBox();
            this.comboDrvProtected1 = new System.Windows.Forms.ComboBox();
            this.MemUsageGroupBox = new System.Windows.Forms.GroupBox();
            this.lblFileData = new System.Windows.Forms.Label();
            this.lblDirStruc = new System.Windows.Forms.Label();
            this.lblFile = new System.Windows.Forms.Label();
            this.lblDir = new System.Windows.Forms.Label();
            this.FilterSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.lblThresholdStar = new System.Windows.Forms.Label();
            this.lblPreallocStar = new System.Windows.Forms.Label();
            this.lblCompStar = new System.Windows.Forms.Label();
            this.lblFilterStar = new System.Windows.Forms.Label();
            this.textBoxThreshold = new System.Windows.Forms.TextBox();
            this.comboPrealloc = new System.Windows.Forms.ComboBox();
            this.comboCompression = new System.Windows.Forms.ComboBox();
            this.comboFilter = new System.Windows.Forms.ComboBox();
            this.lblPrealloc = new System.Windows.Forms.Label();
            this.lblComp = new System.Windows.Forms.Label();
            this.lblFilter = new System.Windows.Forms.Label();
            this.lblThreshold = new System.Windows.Forms.Label();
            this.lblMB = new System.Windows.Forms.Label();
            this.RegFilterPage = new System.Windows.Forms.TabPage();
            this.lblNote = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.listViewMonitoredKeys = new System.Windows.Forms.ListView();
            this.columnIndex = new System.Windows.Forms.ColumnHeader();
            this.columnClassKey = new System.Windows.Forms.ColumnHeader();
            this.columnRelativeKey = new System.Windows.Forms.ColumnHeader();
            this.columnFileName = new System.Windows.Forms.ColumnHeader();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblNeedReboot = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.FBWFFilterPage.SuspendLayout();
            this.ExclusionsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.starExclusions)).BeginInit();
            this.protectVolumesGroupBox.SuspendLayout();
            this.MemUsageGroupBox.SuspendLayout();
            this.FilterSettingsGroupBox.SuspendLayout();
            this.RegFilterPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.FBWFFilterPage);
            this.tabControl.Controls.Add(this.RegFilterPage);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(436, 588);
            this.tabControl.TabIndex = 0;
            // 
            // FBWFFilterPage
            // 
            this.FBWFFilterPage.Controls.Add(this.ExclusionsGroupBox);
            this.FBWFFilterPage.Controls.Add(this.protectVolumesGroupBox);
            this.FBWFFilterPage.Controls.Add(this.MemUsageGroupBox);
            this.FBWFFilterPage.Controls.Add(this.FilterSettingsGroupBox);
            this.FBWFFilterPage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FBWFFilterPage.Location = new System.Drawing.Point(4, 22);
            this.FBWFFilterPage.Name = "FBWFFilterPage";
            this.FBWFFilterPage.Padding = new System.Windows.Forms.Padding(3);
            this.FBWFFilterPage.Size = new System.Drawing.Size(428, 562);
            this.FBWFFilterPage.TabIndex = 0;
            this.FBWFFilterPage.Text = "FBWF Filter";
            this.FBWFFilterPage.UseVisualStyleBackColor = true;
            // 
            // ExclusionsGroupBox
            // 
            this.ExclusionsGroupBox.Controls.Add(this.lblExclusionStar);
            this.ExclusionsGroupBox.Controls.Add(this.textBoxCommit);
            this.ExclusionsGroupBox.Controls.Add(this.label1);
            this.ExclusionsGroupBox.Controls.Add(this.listViewExclusions);
            this.ExclusionsGroupBox.Controls.Add(this.lblDesc);
            this.ExclusionsGroupBox.Controls.Add(this.starExclusions);
            this.ExclusionsGroupBox.Controls.Add(this.btnCommit);
            this.ExclusionsGroupBox.Controls.Add(this.btnBrowse);
            this.ExclusionsGroupBox.Controls.Add(this.btnRemoveExclusion);
            this.ExclusionsGroupBox.Controls.Add(this.btnAddFolder);
            this.ExclusionsGroupBox.Controls.Add(this.btnAddFile);
            this.ExclusionsGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExclusionsGroupBox.Location = new System.Drawing.Point(11, 307);
            this.ExclusionsGroupBox.Name = "ExclusionsGroupBox";
            this.ExclusionsGroupBox.Size = new System.Drawing.Size(406, 242);
            this.ExclusionsGroupBox.TabIndex = 7;
            this.ExclusionsGroupBox.TabStop = false;
            this.ExclusionsGroupBox.Text = "Exclusions";
            // 
            // lblExclusionStar
            // 
            this.lblExclusionStar.AutoSize = true;
            this.lblExclusionStar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExclusionStar.Location = new System.Drawing.Point(325, 41);
            this.lblExclusionStar.Name = "lblExclusionStar";
            this.lblExclusionStar.Size = new System.Drawing.Size(15, 20);
            this.lblExclusionStar.TabIndex = 8;
            this.lblExclusionStar.Text = "*";
            this.lblExclusionStar.Visible = false;
            // 
            // textBoxCommit
            // 
            this.textBoxCommit.Location = new System.Drawing.Point(12, 187);
            this.textBoxCommit.Name = "textBoxCommit";
            this.textBoxCommit.Size = new System.Drawing.Size(388, 20);
            this.textBoxCommit.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 169);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Commit file to physical disk:";
            // 
            // listViewExclusions
            // 
            this.listViewExclusions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnPath});
            this.listViewExclusions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewExclusions.Location = new System.Drawing.Point(12, 41);
            this.listViewExclusions.Name = "listViewExclusions";
            this.listViewExclusions.Size = new System.Drawing.Size(307, 115);
            this.listViewExclusions.SmallImageList = this.imageList;
            this.listViewExclusions.TabIndex = 10;
            this.listViewExclusions.UseCompatibleStateImageBehavior = false;
            this.listViewExclusions.View = System.Windows.Forms.View.Details;
            // 
            // columnPath
            // 
            this.columnPath.Text = "Path";
            this.columnPath.Width = 300;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "folder.bmp");
            this.imageList.Images.SetKeyName(1, "file.bmp");
            // 
            // lblDesc
            // 
            this.lblDesc.AutoSize = true;
            this.lblDesc.Location = new System.Drawing.Point(6, 19);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(389, 13);
            this.lblDesc.TabIndex = 9;
            this.lblDesc.Text = "The list of \"write-through\" files and directories excluded from write filter protection.";
            // 
            // starExclusions
            // 
            this.starExclusions.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.starExclusions.Location = new System.Drawing.Point(312, 19);
            this.starExclusions.Name = "starExclusions";
            this.starExclusions.Size = new System.Drawing.Size(6, 6);
            this.starExclusions.TabIndex = 8;
            this.starExclusions.TabStop = false;
            this.starExclusions.Visible = false;
            // 
            // btnCommit
            // 
            this.btnCommit.Location = new System.Drawing.Point(325, 213);
            this.btnCommit.Name = "btnCommit";
            this.btnCommit.Size = new System.Drawing.Size(75, 23);
            this.btnCommit.TabIndex = 7;
            this.btnCommit.Text = "Commit";
            this.btnCommit.UseVisualStyleBackColor = true;
            this.btnCommit.Click += new System.EventHandler(this.btnCommit_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(244, 213);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 7;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnRemoveExclusion
            // 
            this.btnRemoveExclusion.Location = new System.Drawing.Point(325, 133);
            this.btnRemoveExclusion.Name = "btnRemoveExclusion";
            this.btnRemoveExclusion.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveExclusion.TabIndex = 7;
            this.btnRemoveExclusion.Text = "Remove";
            this.btnRemoveExclusion.UseVisualStyleBackColor = true;
            this.btnRemoveExclusion.Click += new System.EventHandler(this.btnRemoveExclusion_Click);
            // 
            // btnAddFolder
            // 
            this.btnAddFolder.Location = new System.Drawing.Point(325, 104);
            this.btnAddFolder.Name = "btnAddFolder";
            this.btnAddFolder.Size = new System.Drawing.Size(75, 23);
            this.btnAddFolder.TabIndex = 6;
            this.btnAddFolder.Text = "Add Folder";
            this.btnAddFolder.UseVisualStyleBackColor = true;
            this.btnAddFolder.Click += new System.EventHandler(this.btnAddFolder_Click);
            // 
            // btnAddFile
            // 
            this.btnAddFile.Location = new System.Drawing.Point(325, 75);
            this.btnAddFile.Name = "btnAddFile";
            this.btnAddFile.Size = new System.Drawing.Size(75, 23);
            this.btnAddFile.TabIndex = 6;
            this.btnAddFile.Text = "Add File";
            this.btnAddFile.UseVisualStyleBackColor = true;
            this.btnAddFile.Click += new System.EventHandler(this.btnAddFile_Click);
            // 
            // protectVolumesGroupBox
            // 
            this.protectVolumesGroupBox.Controls.Add(this.lblVolume2Star);
            this.protectVolumesGroupBox.Controls.Add(this.lblVolume1Star);
            this.protectVolumesGroupBox.Controls.Add(this.lblDrive2);
            this.protectVolumesGroupBox.Controls.Add(this.lblDrive1);
            this.protectVolumesGroupBox.Controls.Add(this.comboDrvProtected2);
            this.protectVolumesGroupBox.Controls.Add(this.comboDrvProtected1);
            this.protectVolumesGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.protectVolumesGroupBox.Location = new System.Drawing.Point(11, 226);
            this.protectVolumesGroupBox.Name = "protectVolumesGroupBox";
            this.protectVolumesGroupBox.Size = new System.Drawing.Size(406, 75);
            this.protectVolumesGroupBox.TabIndex = 6;
            this.protectVolumesGroupBox.TabStop = false;
            this.protectVolumesGroupBox.Text = "Protected Volumes";
            // 
            // lblVolume2Star
            // 
            this.lblVolume2Star.AutoSize = true;
            this.lblVolume2Star.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVolume2Star.Location = new System.Drawing.Point(152, 46);
            this.lblVolume2Star.Name = "lblVolume2Star";
            this.lblVolume2Star.Size = new System.Drawing.Size(15, 20);
            this.lblVolume2Star.TabIndex = 8;
            this.lblVolume2Star.Text = "*";
            this.lblVolume2Star.Visible = false;
            // 
            // lblVolume1Star
            // 
            this.lblVolume1Star.AutoSize = true;
            this.lblVolume1Star.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVolume1Star.Location = new System.Drawing.Point(152, 19);
            this.lblVolume1Star.Name = "lblVolume1Star";
            this.lblVolume1Star.Size = new System.Drawing.Size(15, 20);
            this.lblVolume1Star.TabIndex = 8;
            this.lblVolume1Star.Text = "*";
            this.lblVolume1Star.Visible = false;
            // 
            // lblDrive2
            // 
            this.lblDrive2.AutoSize = true;
            this.lblDrive2.Location = new System.Drawing.Point(12, 49);
            this.lblDrive2.Name = "lblDrive2";
            this.lblDrive2.Size = new System.Drawing.Size(18, 13);
            this.lblDrive2.TabIndex = 0;
            this.lblDrive2.Text = "D:";
            this.lblDrive2.Visible = false;
            // 
            // lblDrive1
            // 
            this.lblDrive1.AutoSize = true;
            this.lblDrive1.Location = new System.Drawing.Point(12, 22);
            this.lblDrive1.Name = "lblDrive1";
            this.lblDrive1.Size = new System.Drawing.Size(17, 13);
            this.lblDrive1.TabIndex = 0;
            this.lblDrive1.Text = "C:";
            this.lblDrive1.Visible = false;
            // 
            // comboDrvProtected2
            // 
            this.comboDrvProtected2.FormattingEnabled = true;
            this.comboDrvProtected2.Items.AddRange(new object[] {
            "Protected",
            "Unprotected"});
            this.comboDrvProtected2.Location = new System.Drawing.Point(48, 46);
            this.comboDrvProtected2.Name = "comboDrvProtected2";
            this.comboDrvProtected2.Size = new System.Drawing.Size(98, 21);
            this.comboDrvProtected2.TabIndex = 6;
            this.comboDrvProtected2.Visible = false;
            this.comboDrvProtected2.SelectedIndexChanged += new System.EventHandler(this.comboDrvProtected2_SelectedIndexChanged);
            // 
            // comboDrvProtected1
            // 
            this.comboDrvProtected1.FormattingEnabled = true;
            this.comboDrvProtected1.Items.AddRange(new object[] {
            "Protected",
            "Unprotected"});
            this.comboDrvProtected1.Location = new System.Drawing.Point(48, 19);
            this.comboDrvProtected1.Name = "comboDrvProtected1";
            this.comboDrvProtected1.Size = new System.Drawing.Size(98, 21);
            this.comboDrvProtected1.TabIndex = 6;
            this.comboDrvProtected1.Visible = false;
            this.comboDrvProtected1.SelectedIndexChanged += new System.EventHandler(this.comboDrvProtected1_SelectedIndexChanged);
            // 
            // MemUsageGroupBox
            // 
            this.MemUsageGroupBox.Controls.Add(this.lblFileData);
            this.MemUsageGroupBox.Controls.Add(this.lblDirStruc);
            this.MemUsageGroupBox.Controls.Add(this.lblFile);
            this.MemUsageGroupBox.Controls.Add(this.lblDir);
            this.MemUsageGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MemUsageGroupBox.Location = new System.Drawing.Point(11, 149);
            this.MemUsageGroupBox.Name = "MemUsageGroupBox";
            this.MemUsageGroupBox.Size = new System.Drawing.Size(406, 71);
            this.MemUsageGroupBox.TabIndex = 3;
            this.MemUsageGroupBox.TabStop = false;
            this.MemUsageGroupBox.Text = "Memory Usage";
            // 
            // lblFileData
            // 
            this.lblFileData.AutoSize = true;
            this.lblFileData.Location = new System.Drawing.Point(127, 47);
            this.lblFileData.Name = "lblFileData";
            this.lblFileData.Size = new System.Drawing.Size(41, 13);
            this.lblFileData.TabIndex = 6;
            this.lblFileData.Text = "0 bytes";
            // 
            // lblDirStruc
            // 
            this.lblDirStruc.AutoSize = true;
            this.lblDirStruc.Location = new System.Drawing.Point(127, 22);
            this.lblDirStruc.Name = "lblDirStruc";
            this.lblDirStruc.Size = new System.Drawing.Size(41, 13);
            this.lblDirStruc.TabIndex = 6;
            this.lblDirStruc.Text = "0 bytes";
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(9, 47);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(52, 13);
            this.lblFile.TabIndex = 5;
            this.lblFile.Text = "File Data:";
            // 
            // lblDir
            // 
            this.lblDir.AutoSize = true;
            this.lblDir.Location = new System.Drawing.Point(9, 22);
            this.lblDir.Name = "lblDir";
            this.lblDir.Size = new System.Drawing.Size(98, 13);
            this.lblDir.TabIndex = 5;
            this.lblDir.Text = "Directory Structure:";
            // 
            // FilterSettingsGroupBox
            // 
            this.FilterSettingsGroupBox.Controls.Add(this.lblThresholdStar);
            this.FilterSettingsGroupBox.Controls.Add(this.lblPreallocStar);
            this.FilterSettingsGroupBox.Controls.Add(this.lblCompStar);
            this.FilterSettingsGroupBox.Controls.Add(this.lblFilterStar);
            this.FilterSettingsGroupBox.Controls.Add(this.textBoxThreshold);
            this.FilterSettingsGroupBox.Controls.Add(this.comboPrealloc);
            this.FilterSettingsGroupBox.Controls.Add(this.comboCompression);
            this.FilterSettingsGroupBox.Controls.Add(this.comboFilter);
            this.FilterSettingsGroupBox.Controls.Add(this.lblPrealloc);
            this.FilterSettingsGroupBox.Controls.Add(this.lblComp);
            this.FilterSettingsGroupBox.Controls.Add(this.lblFilter);
            this.FilterSettingsGroupBox.Controls.Add(this.lblThreshold);
            this.FilterSettingsGroupBox.Controls.Add(this.lblMB);
            this.FilterSettingsGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FilterSettingsGroupBox.Location = new System.Drawing.Point(11, 7);
            this.FilterSettingsGroupBox.Name = "FilterSettingsGroupBox";
            this.FilterSettingsGroupBox.Size = new System.Drawing.Size(406, 136);
            this.FilterSettingsGroupBox.TabIndex = 5;
            this.FilterSettingsGroupBox.TabStop = false;
            this.FilterSettingsGroupBox.Text = "Filter Settings";
            // 
            // lblThresholdStar
            // 
            this.lblThresholdStar.AutoSize = true;
            this.lblThresholdStar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblThresholdStar.Location = new System.Drawing.Point(230, 102);
            this.lblThresholdStar.Name = "lblThresholdStar";
            this.lblThresholdStar.Size = new System.Drawing.Size(15, 20);
            this.lblThresholdStar.TabIndex = 8;
            this.lblThresholdStar.Text = "*";
            this.lblThresholdStar.Visible = false;
            // 
            // lblPreallocStar
            // 
            this.lblPreallocStar.AutoSize = true;
            this.lblPreallocStar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPreallocStar.Location = new System.Drawing.Point(230, 75);
            this.lblPreallocStar.Name = "lblPreallocStar";
            this.lblPreallocStar.Size = new System.Drawing.Size(15, 20);
            this.lblPreallocStar.TabIndex = 8;
            this.lblPreallocStar.Text = "*";
            this.lblPreallocStar.Visible = false;
            // 
            // lblCompStar
            // 
            this.lblCompStar.AutoSize = true;
            this.lblCompStar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCompStar.Location = new System.Drawing.Point(230, 48);
            this.lblCompStar.Name = "lblCompStar";
            this.lblCompStar.Size = new System.Drawing.Size(15, 20);
            this.lblCompStar.TabIndex = 8;
            this.lblCompStar.Text = "*";
            this.lblCompStar.Visible = false;
            // 
            // lblFilterStar
            // 
            this.lblFilterStar.AutoSize = true;
            this.lblFilterStar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilterStar.Location = new System.Drawing.Point(230, 22);
            this.lblFilterStar.Name = "lblFilterStar";
            this.lblFilterStar.Size = new System.Drawing.Size(15, 20);
            this.lblFilterStar.TabIndex = 8;
            this.lblFilterStar.Text = "*";
            this.lblFilterStar.Visible = false;
            // 
            // textBoxThreshold
            // 
            this.textBoxThreshold.Location = new System.Drawing.Point(130, 104);
            this.textBoxThreshold.Name = "textBoxThreshold";
            this.textBoxThreshold.Size = new System.Drawing.Size(63, 20);
            this.textBoxThreshold.TabIndex = 7;
            this.textBoxThreshold.Text = "64";
            this.textBoxThreshold.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxThreshold.TextChanged += new System.EventHandler(this.textThreshold_TextChanged);
            this.textBoxThreshold.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textThreshold_KeyPress);
            // 
            // comboPrealloc
            // 
            this.comboPrealloc.FormattingEnabled = true;
            this.comboPrealloc.Items.AddRange(new object[] {
            "Enable",
            "Disable"});
            this.comboPrealloc.Location = new System.Drawing.Point(130, 76);
            this.comboPrealloc.Name = "comboPrealloc";
            this.comboPrealloc.Size = new System.Drawing.Size(98, 21);
            this.comboPrealloc.TabIndex = 6;
            this.comboPrealloc.Text = "Disabled";
            this.comboPrealloc.SelectedIndexChanged += new System.EventHandler(this.comboPrealloc_SelectedIndexChanged);
            // 
            // comboCompression
            // 
            this.comboCompression.FormattingEnabled = true;
            this.comboCompression.Items.AddRange(new object[] {
            "Enable",
            "Disable"});
            this.comboCompression.Location = new System.Drawing.Point(130, 49);
            this.comboCompression.Name = "comboCompression";
            this.comboCompression.Size = new System.Drawing.Size(98, 21);
            this.comboCompression.TabIndex = 6;
            this.comboCompression.Text = "Disabled";
            this.comboCompression.SelectedIndexChanged += new System.EventHandler(this.comboCompression_SelectedIndexChanged);
            // 
            // comboFilter
            // 
            this.comboFilter.FormattingEnabled = true;
            this.comboFilter.Items.AddRange(new object[] {
            "Enable",
            "Disable"});
            this.comboFilter.Location = new System.Drawing.Point(130, 22);
            this.comboFilter.Name = "comboFilter";
            this.comboFilter.Size = new System.Drawing.Size(98, 21);
            this.comboFilter.TabIndex = 6;
            this.comboFilter.Text = "Disabled";
            this.comboFilter.SelectedIndexChanged += new System.EventHandler(this.comboFilter_SelectedIndexChanged);
            // 
            // lblPrealloc
            // 
            this.lblPrealloc.AutoSize = true;
            this.lblPrealloc.Location = new System.Drawing.Point(9, 79);
            this.lblPrealloc.Name = "lblPrealloc";
            this.lblPrealloc.Size = new System.Drawing.Size(105, 13);
            this.lblPrealloc.TabIndex = 5;
            this.lblPrealloc.Text = "Cache Preallocation:";
            // 
            // lblComp
            // 
            this.lblComp.AutoSize = true;
            this.lblComp.Location = new System.Drawing.Point(9, 52);
            this.lblComp.Name = "lblComp";
            this.lblComp.Size = new System.Drawing.Size(70, 13);
            this.lblComp.TabIndex = 5;
            this.lblComp.Text = "Compression:";
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Location = new System.Drawing.Point(9, 25);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(32, 13);
            this.lblFilter.TabIndex = 4;
            this.lblFilter.Text = "Filter:";
            // 
            // lblThreshold
            // 
            this.lblThreshold.AutoSize = true;
            this.lblThreshold.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblThreshold.Location = new System.Drawing.Point(9, 106);
            this.lblThreshold.Name = "lblThreshold";
            this.lblThreshold.Size = new System.Drawing.Size(91, 13);
            this.lblThreshold.TabIndex = 3;
            this.lblThreshold.Text = "Cache Threshold:";
            // 
            // lblMB
            // 
            this.lblMB.AutoSize = true;
            this.lblMB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMB.Location = new System.Drawing.Point(194, 107);
            this.lblMB.Name = "lblMB";
            this.lblMB.Size = new System.Drawing.Size(23, 13);
            this.lblMB.TabIndex = 3;
            this.lblMB.Text = "MB";
            // 
            // RegFilterPage
            // 
            this.RegFilterPage.Controls.Add(this.lblNote);
            this.RegFilterPage.Controls.Add(this.label4);
            this.RegFilterPage.Controls.Add(this.label3);
            this.RegFilterPage.Controls.Add(this.label2);
            this.RegFilterPage.Controls.Add(this.listViewMonitoredKeys);
            this.RegFilterPage.Controls.Add(this.btnRemove);
            this.RegFilterPage.Controls.Add(this.btnAdd);
            this.RegFilterPage.Location = new System.Drawing.Point(4, 22);
            this.RegFilterPage.Name = "RegFilterPage";
            this.RegFilterPage.Padding = new System.Windows.Forms.Padding(3);
            this.RegFilterPage.Size = new System.Drawing.Size(428, 562);
            this.RegFilterPage.TabIndex = 1;
            this.RegFilterPage.Text = "Registry Filter";
            this.RegFilterPage.UseVisualStyleBackColor = true;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(3, 403);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(338, 13);
            this.lblNote.TabIndex = 6;
            this.lblNote.Text = "Note: To edit monitored keys, system drive should be unprotected first.";
            this.lblNote.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 60);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(226, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "The following are the currently monitored keys:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 28);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(218, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "requiring all registry changes to be persisted. ";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(7, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(385, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Registry filter supports persisting specific registry changes across reboots without";
            // 
            // listViewMonitoredKeys
            // 
            this.listViewMonitoredKeys.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnIndex,
            this.columnClassKey,
            this.columnRelativeKey,
            this.columnFileName});
            this.listViewMonitoredKeys.FullRowSelect = true;
            this.listViewMonitoredKeys.Location = new System.Drawing.Point(6, 76);
            this.listViewMonitoredKeys.MultiSelect = false;
            this.listViewMonitoredKeys.Name = "listViewMonitoredKeys";
            this.listViewMonitoredKeys.Size = new System.Drawing.Size(416, 324);
            this.listViewMonitoredKeys.TabIndex = 2;
            this.listViewMonitoredKeys.UseCompatibleStateImageBehavior = false;
            this.listViewMonitoredKeys.View = System.Windows.Forms.View.Details;
            this.listViewMonitoredKeys.SelectedIndexChanged += new System.EventHandler(this.listViewMonitoredKeys_SelectedIndexChanged);
            // 
            // columnIndex
            // 
            this.columnIndex.Text = "Index";
            this.columnIndex.Width = 41;
            // 
            // columnClassKey
            // 
            this.columnClassKey.Text = "Class Key";
            this.columnClassKey.Width = 66;
            // 
            // columnRelativeKey
            // 
            this.columnRelativeKey.Text = "Relative Key";
            this.columnRelativeKey.Width = 212;
            // 
            // columnFileName
            // 
            this.columnFileName.Text = "File Name";
            this.columnFileName.Width = 80;
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(347, 406);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 1;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(266, 406);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(281, 606);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(367, 606);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblNeedReboot
            // 
            this.lblNeedReboot.AutoSize = true;
            this.lblNeedReboot.Location = new System.Drawing.Point(9, 603);
            this.lblNeedReboot.Name = "lblNeedReboot";
            this.lblNeedReboot.Size = new System.Drawing.Size(214, 13);
            this.lblNeedReboot.TabIndex = 2;
            this.lblNeedReboot.Text = "Settings with * will take effect after a reboot.";
            // 
            // FBWFMgrForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(459, 641);
            this.Controls.Add(this.lblNeedReboot);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tabControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(467, 675);
            this.MinimumSize = new System.Drawing.Size(467, 675);
            this.Name = "FBWFMgrForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FBWF Manager";
            this.tabControl.ResumeLayout(false);
            this.FBWFFilterPage.ResumeLayout(false);
            this.ExclusionsGroupBox.ResumeLayout(false);
            this.ExclusionsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.starExclusions)).EndInit();
            this.protectVolumesGroupBox.ResumeLayout(false);
            this.protectVolumesGroupBox.PerformLayout();
            this.MemUsageGroupBox.ResumeLayout(false);
            this.MemUsageGroupBox.PerformLayout();
            this.FilterSettingsGroupBox.ResumeLayout(false);
            this.FilterSettingsGroupBox.PerformLayout();
            this.RegFilterPage.ResumeLayout(false);
            this.RegFilterPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
