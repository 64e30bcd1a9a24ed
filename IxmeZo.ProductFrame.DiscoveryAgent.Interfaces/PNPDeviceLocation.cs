/*
 * Records where a Plug and Play device sits on its bus and orders devices by that position,
 * packing bus, device and function numbers into one integer that CompareTo compares.
 */
using System;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
	public class PNPDeviceLocation : System.IComparable
	{
		public static Guid GUID_BUSTYPE_INTERNAL = new Guid("1530ea73-086b-11d1-a09f-00c04fc340b1");
		public static Guid GUID_BUSTYPE_PCMCIA = new Guid("09343630-af9f-11d0-92E9-0000f81e1b30");
		public static Guid GUID_BUSTYPE_PCI = new Guid("c8ebdfb0-b510-11d0-80e5-00a0c92542e3");
		public static Guid GUID_BUSTYPE_USB = new Guid("9d7debbc-c85d-11d1-9eb4-006008c3a19a");
		public static Guid GUID_BUSTYPE_1394 = new Guid("f74e73eb-9ac5-45eb-be4d-772cc71ddfb3");
		public static Guid GUID_BUSTYPE_HID = new Guid("eeaf37d0-1963-47c4-aa48-72476db7cf49");


		public int BusNumber;
		public int DeviceNumber;
		public int FunctionNumber;	// sometimes called dev func

		public uint Ordinal;
		public string PhysicalDeviceObjectName = "";
		public Guid BusTypeGuid = Guid.Empty;
		public string EnumeratorName = "";

	
		public int HashValue
		{
			get
			{
				// Bus 2, device 3, function 1 gives 1 + 768 + 131072 = 131841; while device and
				// function stay below 256, this orders by bus, then device, then function.
				int hashVal = FunctionNumber + (DeviceNumber << 8) + (BusNumber << 16);
				return (hashVal);
			}
		}
		

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj is PNPDeviceLocation)
			{
				int compHashValue = ((PNPDeviceLocation)obj).HashValue;
				return (this.HashValue).CompareTo(compHashValue);
			}
			else
			{
				// Null or any other type lands here, so comparing with them throws instead of
				// returning a sign.
				throw new Exception("object is not a PNPDeviceLocation");
			}
		}

		#endregion
	}
}
