/*
 * Lists and describes the Plug and Play devices recorded under the registry's Enum key, and marks
 * them enabled or disabled there. Instance IDs come from walking the three levels enumerator,
 * device and instance. Each ID is then used to open that key again and read its values.
 * GetDeviceDescription feeds HasHardwareID during the walk, so one excluded instance can cost
 * several registry opens. Nothing is cached: every call reads the registry afresh, and
 * EnableDriver writes ConfigFlags straight back.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    /// <summary>
    /// The Plug and Play devices as the device manager records them in the registry, under
    /// HKLM\SYSTEM\CurrentControlSet\Enum\&lt;enumerator&gt;\&lt;device&gt;\&lt;instance&gt;.
    /// </summary>
    public static class WindowsDeviceManager
    {
        /// <summary>
        /// Relative to HKLM; instance IDs are appended directly, so the trailing backslash is
        /// required.
        /// </summary>
        private const string ENUM_KEY = "SYSTEM\\CurrentControlSet\\Enum\\";
        /// <summary>
        /// Only this bit of ConfigFlags is read or changed; every other bit is passed through as it
        /// is.
        /// </summary>
        private const int CONFIGFLAG_DISABLED = 0x1;

        /// <summary>
        /// Instance IDs of the class's devices, leaving out those of the excluded enumerators
        /// unless one of their hardware IDs contains an additionally supported one.
        /// </summary>
        public static string[] GetDeviceInstanceIDsForDeviceClass(Guid deviceClass, string[] excludedEnumerators, string[] additionallySupportedHardwareIds)
        {
            List<string> ids = new List<string>();
            using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(ENUM_KEY))
            {
                foreach (string enumerator in enumKey.GetSubKeyNames())
                {
                    // Decided once per enumerator; each instance under an excluded one can still
                    // be let in by its hardware IDs.
                    bool bExcluded = Array.Exists(excludedEnumerators, e => string.Equals(e, enumerator, StringComparison.OrdinalIgnoreCase));
                    using (RegistryKey enumeratorKey = enumKey.OpenSubKey(enumerator))
                    {
                        foreach (string device in enumeratorKey.GetSubKeyNames())
                        {
                            using (RegistryKey deviceKey = enumeratorKey.OpenSubKey(device))
                            {
                                foreach (string instance in deviceKey.GetSubKeyNames())
                                {
                                    // For example "PCI\VEN_8086&DEV_10D3\3&11583659&0&C8";
                                    // registry lookups ignore case, so the upper-cased ID still
                                    // opens the same key in GetValue.
                                    string id = (enumerator + "\\" + device + "\\" + instance).ToUpperInvariant();
                                    string classGuid = GetValue(id, "ClassGUID") as string;
                                    // Instances without a ClassGUID string value are skipped; for
                                    // an excluded enumerator the hardware-ID test runs only after
                                    // the class matches.
                                    if (classGuid != null && new Guid(classGuid) == deviceClass &&
                                        (!bExcluded || HasHardwareID(GetDeviceDescription(id), additionallySupportedHardwareIds)))
                                    {
                                        ids.Add(id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Bus, device and function come from the location text "PCI bus 3, device 0, function 1";
        /// a device without one is at 0, 0, 0.
        /// </summary>
        public static PNPDeviceLocation GetDeviceLocation(string deviceInstanceID)
        {
            PNPDeviceLocation location = new PNPDeviceLocation();
            // The enumerator is everything before the first backslash, e.g. "PCI" for
            // "PCI\VEN_8086&DEV_10D3\...".
            location.EnumeratorName = deviceInstanceID.Substring(0, deviceInstanceID.IndexOf('\\'));
            // A missing value becomes "", which fails the match and leaves the numbers at their
            // defaults; "PCI bus 3, device 0, function 1" gives groups 3, 0 and 1.
            Match match = Regex.Match(GetValue(deviceInstanceID, "LocationInformation") as string ?? "", @"bus (\d+), device (\d+), function (\d+)");
            if (match.Success)
            {
                location.BusNumber = int.Parse(match.Groups[1].Value);
                location.DeviceNumber = int.Parse(match.Groups[2].Value);
                location.FunctionNumber = int.Parse(match.Groups[3].Value);
            }
            return location;
        }

        /// <summary>
        /// Gathers the instance's values, each read through a separate open of its key; text values
        /// that are missing become "".
        /// </summary>
        public static PNPDeviceDescription GetDeviceDescription(string deviceInstanceID)
        {
            PNPDeviceDescription description = new PNPDeviceDescription();
            // HardwareID is a multi-string value, which arrives as string[]; any other type or a
            // missing value keeps the description's own default.
            description.HardwareIDs = GetValue(deviceInstanceID, "HardwareID") as string[] ?? description.HardwareIDs;
            description.Description = GetText(deviceInstanceID, "DeviceDesc");
            description.Manufacturer = GetText(deviceInstanceID, "Mfg");
            description.FriendlyName = GetText(deviceInstanceID, "FriendlyName");
            description.LocationInformation = GetText(deviceInstanceID, "LocationInformation");
            description.Service = GetText(deviceInstanceID, "Service");
            description.DeviceClass = GetText(deviceInstanceID, "Class");
            // A missing ConfigFlags counts as 0, so the device is enabled; flags 0x5 have bit 0x1
            // set and give disabled.
            description.Enabled = ((int)(GetValue(deviceInstanceID, "ConfigFlags") ?? 0) & CONFIGFLAG_DISABLED) == 0;
            return description;
        }

        /// <summary>
        /// Marks the device enabled or disabled; the device manager applies it at the next restart.
        /// </summary>
        public static bool EnableDriver(string deviceInstanceID, bool bEnable, ref bool bRestartRequired)
        {
            // Opened writable; false is returned only when the instance key cannot be opened.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ENUM_KEY + deviceInstanceID, true))
            {
                if (key == null)
                {
                    return false;
                }
                // With flags 0x4, disabling gives 0x5 and enabling 0x5 gives 0x4.
                int flags = (int)key.GetValue("ConfigFlags", 0);
                int newFlags = bEnable ? flags & ~CONFIGFLAG_DISABLED : flags | CONFIGFLAG_DISABLED;
                // Nothing is written when the bit already has the wanted state, and
                // bRestartRequired is only ever set, never cleared, so a caller can collect it
                // over several calls.
                if (newFlags != flags)
                {
                    key.SetValue("ConfigFlags", newFlags, RegistryValueKind.DWord);
                    bRestartRequired = true;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns null when the instance key does not exist or has no such value.
        /// </summary>
        private static object GetValue(string deviceInstanceID, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ENUM_KEY + deviceInstanceID))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// A text value; the part after ';' of an indirect one such as "@net.inf,%desc%;Text".
        /// </summary>
        private static string GetText(string deviceInstanceID, string name)
        {
            string text = GetValue(deviceInstanceID, name) as string ?? "";
            // With no ';', LastIndexOf gives -1 and the whole text is kept; "@net.inf,%desc%;Text"
            // gives "Text".
            return text.Substring(text.LastIndexOf(';') + 1);
        }

        /// <summary>
        /// Matches by substring, ignoring case: "VEN_8086" matches "PCI\VEN_8086&amp;DEV_10D3". An
        /// empty list of supported IDs never matches.
        /// </summary>
        private static bool HasHardwareID(PNPDeviceDescription description, string[] hardwareIds)
        {
            foreach (string hardwareId in description.HardwareIDs)
            {
                foreach (string supported in hardwareIds)
                {
                    if (hardwareId.IndexOf(supported, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
