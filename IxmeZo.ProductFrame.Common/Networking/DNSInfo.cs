using System.Collections.Generic;

namespace IxmeZo.ProductFrame.Networking
{
    public class DNSServerAddressInfo
    {
        public string DNSServerIPAddress = "";
        public bool AssignedByDHCP;
    }

    /// <summary>
    /// An adapter's DNS settings; the servers in search order.
    /// </summary>
    public class DNSInfo
    {
        public string DNSDomain = "";
        public string DNSHostName = "";
        public DNSServerAddressInfo[] DNSServersInSearchOrder = new DNSServerAddressInfo[0];

        /// <summary>
        /// The server addresses in search order, those assigned by DHCP and/or the static ones.
        /// </summary>
        public string[] GetDNSServerAddressList(bool includeDHCPAssigned, bool includeStatic)
        {
            List<string> list = new List<string>();
            foreach (DNSServerAddressInfo server in DNSServersInSearchOrder)
            {
                if (server.AssignedByDHCP ? includeDHCPAssigned : includeStatic)
                {
                    list.Add(server.DNSServerIPAddress);
                }
            }
            return list.ToArray();
        }
    }
}
