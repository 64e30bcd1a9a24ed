/*
 * Plain data holder for a Plug and Play device's descriptive properties; strings start empty and
 * HardwareIDs starts as an empty array rather than null, and PnPNetworkDevice tests DeviceClass
 * against the two class GUIDs.
 */
using System;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
	public class PNPDeviceDescription
	{
		public static Guid GUID_DEVCLASS_SCSI_ADAPTER = new Guid("4D36E97B-E325-11CE-BFC1-08002BE10318");
		public static Guid GUID_DEVCLASS_NETWORK_ADAPTER = new Guid("4D36E972-E325-11CE-BFC1-08002BE10318");
		public bool Enabled;
		public string[] HardwareIDs = new string[0];
		public string Description = "";
		public string Service = "";
		public string Manufacturer = "";
		public string FriendlyName = "";
		public string LocationInformation = "";
		public string DeviceType = "";
		public string DeviceClass = "";
		public string UINumberDescription = "";
	}
}
