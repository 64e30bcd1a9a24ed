/*
 * Builds soap.tcp addresses for the configuration service on a port read from settings, and
 * registers or removes PFConfigWebService as a WSE SoapReceivers handler for a given IP address.
 */
using System;
using System.Net;

using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Messaging;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    public class PFConfigWebServiceRegistrar
    {
        /// <summary>
        /// Read once, when the type initializes, so later changes to the setting need a process
        /// restart to take effect.
        /// </summary>
        static readonly int GVPFWebServicePort = new Properties.Settings().WebServicePort;

        public static string WebServiceURL(string ipAddress)
        {
            return "soap.tcp://" + ipAddress + ":" + GVPFWebServicePort.ToString() + "/PFConfigWebService";
        }

        public static EndpointReference WebServiceEndpointReference(string ipAddress)
        {
            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            // The first Uri uses the requested IP. The second is built from the resolved local
            // host name on the same port and path.
            return new EndpointReference(new Uri(WebServiceURL(ipAddress)), new Uri(WebServiceURL(ipHostInfo.HostName)));
        }

        public static void RegisterService(string ipAddress)
        {
            SoapReceivers.Add(WebServiceEndpointReference(ipAddress), typeof(PFConfigWebService));
        }
        public static void UnregisterService(string ipAddress)
        {
            // Rebuilds the reference from ipAddress, so removal matches only if the same address
            // string was used to register.
            SoapReceivers.Remove(WebServiceEndpointReference(ipAddress));
        }

        public static void UnregisterAllServices()
        {
            // Clears every registered receiver, not only this service's entries.
            SoapReceivers.Clear();
        }
    }
}
