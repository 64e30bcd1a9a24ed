/*
 * Declares the service contract for reading and changing this machine's network setup: device and
 * adapter details, the hosts file, and per-adapter IP settings, reachable over SOAP or plain HTTP.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Linq;

namespace K2ConfigWCFService
{
    // NOTE: You can use the "Rename" command on the "Refactor" menu to change the interface name "IK2ConfigService" in both code and config file together.
    [ServiceContract]
    public interface IK2ConfigService
    {
        [OperationContract]
        [WebGet]
        XElement GetDeviceInfo();

        [OperationContract]
        [WebGet]
        string[] GetHostTable();

        /// <summary>
        /// WebInvoke with no method given uses POST, so this lookup is called with POST even though
        /// it only reads.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        Uri GetInterfaceIP(string searchPattern);

        [OperationContract]
        [WebGet]
        string GetMessage();

        [OperationContract]
        [WebInvoke]
        bool SetHostTable(string[] newHostEntries);

        /// <summary>
        /// The wrapped body style lets all five parameters travel as named members of one request
        /// body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped)]
        UInt32 SetInterfaceIP(UInt32 interfaceIndex, string newIPAddress, string newSubnetMask, string newGateway, bool isDHCP);

        [OperationContract]
        [WebInvoke]
        UInt32 SetDeviceInfo(XElement infoDoc);
    }
}
