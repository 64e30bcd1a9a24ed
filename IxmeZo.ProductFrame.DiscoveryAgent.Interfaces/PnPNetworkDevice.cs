/*
 * Wraps one Plug and Play device: its instance ID, setup class GUID, location and description,
 * plus an adapter type that starts as OTHER and is set later through the property. The Is*
 * properties classify the device by comparing its class GUID or bus type GUID with the constants
 * on PNPDeviceDescription and PNPDeviceLocation. Sorting a list of these groups devices by adapter
 * type name and, within a type, by bus position.
 */
using System;
using IxmeZo.ProductFrame.Networking;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
	public class PnPNetworkDevice : System.IComparable
	{
		private Guid m_DeviceClass;
		private string m_DeviceInstanceID;
		private PNPDeviceLocation m_DeviceLocation;
		private PNPDeviceDescription m_DeviceDescription;
		private NetworkInterfaceInfo.AdapterType m_AdapterType;
		

		public PnPNetworkDevice(string deviceInstanceID,
			Guid deviceClass, 
			PNPDeviceLocation devLoc, 
			PNPDeviceDescription devDesc)
		{
			m_DeviceInstanceID = deviceInstanceID;
			m_DeviceClass = deviceClass;
			m_DeviceInstanceID = DeviceInstanceID;
			m_DeviceLocation = devLoc;
			m_DeviceDescription = devDesc;
			m_AdapterType = NetworkInterfaceInfo.AdapterType.OTHER;
		}


		public Guid DeviceClass
		{
			get{return (m_DeviceClass);}
			set{m_DeviceClass = value;}
		}


		public NetworkInterfaceInfo.AdapterType AdapterType
		{
			get{return (m_AdapterType);}
			set{m_AdapterType = value;}
		}


	public string DeviceInstanceID
		{
			get{return (m_DeviceInstanceID);}
			set{m_DeviceInstanceID = value;}
		}


		public PNPDeviceLocation DeviceLocation
		{
			get{return (m_DeviceLocation);}
			set{m_DeviceLocation = value;}
		}


		public PNPDeviceDescription DeviceDescription
		{
			get{return (m_DeviceDescription);}
			set{m_DeviceDescription = value;}
		}


		public bool IsNetworkInterface
		{
			get	{ return (m_DeviceClass == PNPDeviceDescription.GUID_DEVCLASS_NETWORK_ADAPTER); }
		}


		public bool IsSCSIAdapter
		{
			get	{ return (m_DeviceClass == PNPDeviceDescription.GUID_DEVCLASS_SCSI_ADAPTER); }
		}


		public bool IsOnPCIBus
		{
			// Reads through DeviceLocation, so a device constructed with a null location throws
			// here.
			get	{ return (m_DeviceLocation.BusTypeGuid == PNPDeviceLocation.GUID_BUSTYPE_PCI); }
		}


		#region IComparable Members

		public int CompareTo(object obj)
		{
			int ret = 0;

			if (obj is PnPNetworkDevice)
			{	// comparing like adapter types (1394, wireless or ethernet)
				PnPNetworkDevice compDevice = (PnPNetworkDevice)obj;
				string adapterType1 = m_AdapterType.ToString();
				string adapterType2 = compDevice.AdapterType.ToString();
				// Compares the enum names as strings, so groups follow the alphabetical order of
				// the names, not the numeric enum values; two OTHER devices fall through to the
				// location comparison.
				ret = System.String.Compare(adapterType1,adapterType2);

				if (ret == 0)
				{	// string might be the same, if it is, compare the location
					ret = DeviceLocation.CompareTo(compDevice.DeviceLocation);
				}

				return ret;
			}
			else
			{
				throw new Exception("object is not a PnPNetworkDevice");
			}
		}

		#endregion
	}
}
