/*
 * Plain data holders for an adapter's address settings, with a list that grows one static address
 * at a time.
 */
using System;

namespace IxmeZo.ProductFrame.Networking
{
    /// <summary>
    /// One address of an adapter; an unset string is empty.
    /// </summary>
    public class IPAddressDescriptor
    {
        public string IPAddress = "";
        public string SubnetMask = "";
        public string GatewayIP = "";
        public bool DHCP;
    }

    public class IPAddressDescriptorList
    {
        public IPAddressDescriptor[] StaticIPAddresses = new IPAddressDescriptor[0];

        public void AddStaticIPAddress(IPAddressDescriptor address)
        {
            // Each add replaces the array with a copy one longer, so references to the old array
            // miss the new entry; null is stored as given.
            Array.Resize(ref StaticIPAddresses, StaticIPAddresses.Length + 1);
            StaticIPAddresses[StaticIPAddresses.Length - 1] = address;
        }
    }
}
