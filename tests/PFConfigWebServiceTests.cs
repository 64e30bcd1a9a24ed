namespace IxmeZo.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Xml.Linq;
	using IxmeZo.ProductFrame.Common;
	using IxmeZo.ProductFrame.DiscoveryAgent;
	using IxmeZo.ProductFrame.Networking;
	using Xunit;

	/// <summary>
	/// PFConfigWebService's web methods called over loopback with SOAP 1.1, as a client calls them, at
	/// the endpoints the agent's worker registers (on the test's own port, setting WebServicePort).
	/// </summary>
	public class PFConfigWebServiceTests
	{
		const string Port = "18362", Ns = "http://discoveryagent.example/webservices/PFConfigWebService";
		static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		[Fact]
		public void DeviceMethods()
		{
			WithAgent(() =>
			{
				XElement answer = Call("GetPlatformType");
				Assert.Equal(new[] { "true", IntPtr.Size == 8 ? "x64" : "x86" }, Values(answer, "GetPlatformTypeResult", "platformType"));
				Assert.Empty(Call("GetSecondaryServiceList").Elements().Single().Elements());

				answer = Call("GetNetworkInterfaceInfoList");
				Assert.Equal("true", Values(answer, "GetNetworkInterfaceInfoListResult")[0]);
				NetworkInterfaceInfoList list = (NetworkInterfaceInfoList)XmlSerialization.DeserializeFromString(Values(answer, "networkInterfaceInfoList")[0], typeof(NetworkInterfaceInfoList));
				Assert.Equal(new object[] { "Default", Dns.GetHostName(), "example.local", "ETHERNET0,ETHERNET1" },
					new object[] { list.DeviceType, list.HostName, list.DomainName, string.Join(",", list.Items.Select(i => i.Id)) });

				Assert.Equal(new[] { "true", "No Error" }, Values(Call("IdentifyDevice", "durationInSeconds", 1, "requestor", "test"), "IdentifyDeviceResult", "errorMessage"));
				Assert.True(DiscoveryAgentTests.Wait(() => DiscoveryAgentTests.StateLog("sysled.log") == "green on\nyellow on\nred on\ngreen on\nyellow on\nred on\nnone off\n"));
				Assert.True(DiscoveryAgentTests.Wait(() => DiscoveryAgentTests.StateLog("omconfig.log") == "chassis leds led=identify flash=on timeout=1\n"));
				Assert.Equal(new[] { "true", "" }, Values(Call("PingRemoteIPAddress", "ipAddress", "127.0.0.1", "requestor", "test"), "PingRemoteIPAddressResult", "details"));
			}, "example.local");
		}

		[Fact]
		public void AdapterMethods()
		{
			WithAgent(() =>
			{
				Assert.Equal(new[] { "true", "", "true" }, Values(Call("EnableInterface", "networkInterfaceId", "ETHERNET1", "bEnable", false, "requestor", "test"), "EnableInterfaceResult", "errorMessage", "rebootRequired"));
				Assert.Equal(new[] { "false", "Error Enabling DHCP for Adapter ETHERNET1:  Unable to acquire network interface for ID" },
					Values(Call("EnableDHCP", "networkInterfaceId", "ETHERNET1", "requestor", "test"), "EnableDHCPResult", "errorMessage"));

				string xml = "";
				XmlSerialization.SerializeToString(new DNSInfo { DNSDomain = "corp.local", DNSServersInSearchOrder = new[] { new DNSServerAddressInfo { DNSServerIPAddress = "192.168.10.2" } } }, ref xml);
				Assert.Equal("true", Values(Call("EnableDNS", "networkInterfaceId", "ETHERNET0", "dnsInfo", xml, "requestor", "test"), "EnableDNSResult")[0]);
				Assert.Contains("Index=\"1\" SetDNSServerSearchOrder(DNSServerSearchOrder=192.168.10.2) = 0\n", DiscoveryAgentTests.StateLog("wmi.log"));

				IPAddressDescriptorList addresses = new IPAddressDescriptorList();
				addresses.AddStaticIPAddress(new IPAddressDescriptor { IPAddress = "10.1.0.99", SubnetMask = "255.255.255.0", GatewayIP = "10.1.0.1" });
				XmlSerialization.SerializeToString(addresses, ref xml);
				Assert.Equal(new[] { "true", "" }, Values(Call("EnableStaticIP", "networkInterfaceId", "ETHERNET1", "staticIPAddressInfo", xml, "requestor", "test"), "EnableStaticIPResult", "errorMessage"));
				Assert.Contains("Index=\"2\" EnableStatic(IPAddress=10.1.0.99, SubnetMask=255.255.255.0) = 0\n", DiscoveryAgentTests.StateLog("wmi.log"));
			});
		}

		[Fact]
		public void NameAndHostsFileMethods()
		{
			WithAgent(() =>
			{
				string hosts = "127.0.0.1 localhost\n10.1.0.20 nodeb nodeb.corp.local\n";
				Assert.Equal("true", Values(Call("SetHostFileContents", "hostFileContent", hosts, "requestor", "test"), "SetHostFileContentsResult")[0]);
				Assert.Equal(new[] { "true", hosts }, Values(Call("GetHostFileContents"), "GetHostFileContentsResult", "hostFileContents"));
				Assert.Equal(hosts, DiscoveryAgentTests.StateLog("Windows/System32/drivers/etc/hosts"));

				Assert.Equal(new[] { "true", "true" }, Values(Call("SetHostName", "hostName", "pf-node1", "requestor", "test"), "SetHostNameResult", "rebootRequired"));
				Assert.Equal(new[] { "true", "true" }, Values(Call("SetDomainName", "networkInterfaceId", "", "domainName", "corp.local", "requestor", "test"), "SetDomainNameResult", "rebootRequired"));
				Assert.Equal("pf-node1\ncorp.local\n", DiscoveryAgentTests.StateLog("hostname") + DiscoveryAgentTests.StateLog("dnsdomain"));
			});
		}

		[Fact]
		public void Shutdown_AnsweredThenEveryEndpointUnregistered()
		{
			WithAgent(() =>
			{
				Assert.Equal("true", Values(Call("Shutdown", "type", "PowerOff", "requestor", "test"), "ShutdownResult")[0]);
				Assert.Equal("InitiateSystemShutdown machine=\"\" timeout=5 force=0 reboot=0 message=\"ProductFrame-initiated shutdown requested by test\"\n", DiscoveryAgentTests.StateLog("advapi32.log"));
				Assert.True(DiscoveryAgentTests.Wait(() => DiscoveryAgentTests.StateLog("soapreceivers.log").EndsWith("Clear\n")));
				Assert.Throws<WebException>(() => Call("GetPlatformType"));
			});
		}

		[Fact]
		public void WebServiceShuttingDown_StopsTheWorker()
		{
			WithAgent(() =>
			{
				PFConfigWebService.OnShuttingDown(null, EventArgs.Empty);
				Assert.True(DiscoveryAgentTests.Wait(() => PFConfigWebService.NetworkInterfaceManager == null));
				Assert.EndsWith("Clear\n", DiscoveryAgentTests.StateLog("soapreceivers.log"));
			});
		}

		[Fact]
		public void Registration_FollowsTheAddresses()
		{
			WithAgent(() =>
			{
				Call("GetPlatformType");
				Poller("OnInterfaceDisabled");
				Assert.EndsWith("Remove soap.tcp://127.0.0.1:" + Port + "/PFConfigWebService\n", DiscoveryAgentTests.StateLog("soapreceivers.log"));
				Assert.Throws<WebException>(() => Call("GetPlatformType"));
				Poller("OnNewInterface");
				Assert.EndsWith("Add soap.tcp://127.0.0.1:" + Port + "/PFConfigWebService IxmeZo.ProductFrame.DiscoveryAgent.PFConfigWebService\n", DiscoveryAgentTests.StateLog("soapreceivers.log"));
				Assert.Equal("true", Values(Call("GetPlatformType"), "GetPlatformTypeResult")[0]);
			});
		}

		[Fact]
		public void Faults_ClientForBadRequests_ServerForFailingMethods()
		{
			WithAgent(() =>
			{
				Assert.Equal(new[] { "soap:Client", "Server did not recognize the request element UnknownMethod." }, Fault(Call("UnknownMethod")));
				Assert.StartsWith("Server was unable to read request. ---> ", Fault(Call("EnableInterface", "networkInterfaceId", "ETHERNET1", "bEnable", "maybe"))[1]);
				Assert.Equal(new[] { "soap:Server", "Server was unable to process request. ---> Object reference not set to an instance of an object" }, Fault(Call("EnableStaticIP", "staticIPAddressInfo", "")));
				Assert.Equal(new[] { "soap:Client", "Server was unable to read request. ---> Element 'Envelope' with namespace name 'http://schemas.xmlsoap.org/soap/envelope/' was not found. Line 1, position 2." }, Fault(Post("<GetPlatformType/>", "GetPlatformType")));
			});
		}

		static void WithAgent(Action body, string domain = null)
		{
			using (StateDir state = new StateDir())
			{
				if (domain != null)
					File.WriteAllText(state.File("dnsdomain"), domain);
				DiscoveryAgentTests.WithAgent(state, body, "WebServicePort", Port);
			}
		}

		/// <summary>The agent's handler of the poller's event for the loopback address.</summary>
		static void Poller(string handler)
		{
			typeof(Service1).GetMethod(handler, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null, IPAddress.Loopback });
		}

		/// <summary>Calls a web method with the given parameter names and values; returns the Body's element of the answer.</summary>
		static XElement Call(string method, params object[] parameters)
		{
			XNamespace ns = Ns;
			XElement request = new XElement(ns + method);
			for (int i = 0; i < parameters.Length; i += 2)
				request.Add(new XElement(ns + (string)parameters[i], parameters[i + 1]));
			return Post(new XElement(Soap + "Envelope", new XElement(Soap + "Body", request)).ToString(), method);
		}

		static XElement Post(string envelope, string method)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/PFConfigWebService");
			request.Method = "POST";
			request.KeepAlive = false;
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"" + Ns + "/" + method + "\"";
			byte[] body = Encoding.UTF8.GetBytes(envelope);
			using (Stream s = request.GetRequestStream())
				s.Write(body, 0, body.Length);
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse)e.Response;
				Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			}
			using (response)
				return XElement.Load(response.GetResponseStream()).Element(Soap + "Body").Elements().Single();
		}

		static string[] Values(XElement answer, params string[] names)
		{
			return names.Select(n => (string)answer.Element(XName.Get(n, Ns))).ToArray();
		}

		static string[] Fault(XElement answer)
		{
			Assert.Equal(Soap + "Fault", answer.Name);
			return new[] { (string)answer.Element("faultcode"), (string)answer.Element("faultstring") };
		}
	}
}
