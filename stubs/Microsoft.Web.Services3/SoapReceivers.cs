// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which has no build off Windows: only the members
// the discovery agent calls. SoapReceivers keeps the registered endpoints and their service types,
// and records each Add, Remove and Clear in $STUBS_STATE_DIR/soapreceivers.log; it serves nothing.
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
        static readonly Dictionary<Uri, Type> receivers = new Dictionary<Uri, Type>();

        public static void Add(EndpointReference endpoint, Type receiverType)
        {
            lock (receivers)
            {
                receivers[endpoint.Address] = receiverType;
                Record("Add " + endpoint.Address + " " + receiverType.FullName);
            }
        }

        public static void Remove(EndpointReference endpoint)
        {
            lock (receivers)
            {
                receivers.Remove(endpoint.Address);
                Record("Remove " + endpoint.Address);
            }
        }

        public static void Clear()
        {
            lock (receivers)
            {
                receivers.Clear();
                Record("Clear");
            }
        }

        static void Record(string line)
        {
            string dir = Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".";
            File.AppendAllText(Path.Combine(dir, "soapreceivers.log"), line + "\n");
        }
    }
}
