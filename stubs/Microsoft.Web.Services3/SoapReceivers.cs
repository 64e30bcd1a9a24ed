// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which has no build off Windows: only the members
// the discovery agent calls. SoapReceivers records each Add, Remove and Clear in
// $STUBS_STATE_DIR/soapreceivers.log and serves each registered endpoint's WebService type over HTTP
// at the endpoint's host, port and path (soap.tcp://127.0.0.1:18262/PFConfigWebService is served at
// http://127.0.0.1:18262/PFConfigWebService) in this process, answering SOAP 1.1 requests to its
// [WebMethod]s (see SoapHttpReceiver.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Web.Services3.Addressing
{
    public class EndpointReference
    {
        public EndpointReference(Uri address, Uri via)
        {
            Address = address;
            Via = via;
        }

        public Uri Address { get; private set; }

        public Uri Via { get; private set; }
    }
}

namespace Microsoft.Web.Services3.Messaging
{
    using Microsoft.Web.Services3.Addressing;

    public static class SoapReceivers
    {
        static readonly Dictionary<Uri, SoapHttpReceiver> receivers = new Dictionary<Uri, SoapHttpReceiver>();

        public static void Add(EndpointReference endpoint, Type receiverType)
        {
            lock (receivers)
            {
                Record("Add " + endpoint.Address + " " + receiverType.FullName);
                SoapHttpReceiver receiver;
                if (receivers.TryGetValue(endpoint.Address, out receiver))
                {
                    receivers.Remove(endpoint.Address);
                    receiver.Close();
                }
                receivers[endpoint.Address] = new SoapHttpReceiver(endpoint.Address, receiverType);
            }
        }

        public static void Remove(EndpointReference endpoint)
        {
            lock (receivers)
            {
                Record("Remove " + endpoint.Address);
                SoapHttpReceiver receiver;
                if (receivers.TryGetValue(endpoint.Address, out receiver))
                {
                    receivers.Remove(endpoint.Address);
                    receiver.Close();
                }
            }
        }

        public static void Clear()
        {
            lock (receivers)
            {
                Record("Clear");
                foreach (SoapHttpReceiver receiver in receivers.Values)
                    receiver.Close();
                receivers.Clear();
            }
        }

        static void Record(string line)
        {
            string dir = Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".";
            File.AppendAllText(Path.Combine(dir, "soapreceivers.log"), line + "\n");
        }
    }
}
