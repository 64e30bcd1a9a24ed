/*
 * Tests PFConfigWebService by calling it over real HTTP on loopback. Each test starts the agent in
 * process through DiscoveryAgentTests.WithAgent with WebServicePort set to Port. Call then builds
 * a SOAP 1.1 envelope, Post sends it, and the single child of the answer's Body comes back. A SOAP
 * fault arrives with HTTP 500, which Post accepts and still parses, so Fault can read its code and
 * string. Poller calls the agent's private address handlers directly to add or drop the loopback
 * address, and the state logs show what the agent registered or asked the system to do.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Xml.Linq;
	using IxmeZo.ProductFrame.DiscoveryAgent;
	using Xunit;

	/// <summary>
	/// PFConfigWebService's web methods called over loopback with SOAP 1.1, as a client calls them, at
	/// the endpoints the agent's worker registers (on the test's own port, setting WebServicePort).
	/// </summary>
	public class PFConfigWebServiceTests
	{
		/// <summary>
		/// Port goes both into the agent's WebServicePort setting and into every request URL, so
		/// client and endpoint agree; Ns qualifies both the body elements and the SOAPAction
		/// header.
		/// </summary>
		const string Port = "18362", Ns = "http://discoveryagent.example/webservices/PFConfigWebService";
		static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		[Fact]
		public void DeviceMethods()
		{
			WithAgent(() =>
			{
				XElement answer = Call("GetPlatformType");
				// The answer holds the result and then the platformType out value; the expected
				// platform follows this process's pointer size because the agent runs in the same
				// process.
				Assert.Equal(new[] { "true", IntPtr.Size == 8 ? "x64" : "x86" }, Values(answer, "GetPlatformTypeResult", "platformType"));
				// The list answer has exactly one child, and that child holds no entries.
				Assert.Empty(Call("GetSecondaryServiceList").Elements().Single().Elements());
			});
		}

		[Fact]
		public void Shutdown_AnsweredThenEveryEndpointUnregistered()
		{
			WithAgent(() =>
			{
				Assert.Equal("true", Values(Call("Shutdown", "type", "PowerOff", "requestor", "test"), "ShutdownResult")[0]);
				// PowerOff becomes a shutdown request that is neither forced nor a reboot, has a
				// 5-second timeout, and names the requestor in its message.
				Assert.Equal("InitiateSystemShutdown machine=\"\" timeout=5 force=0 reboot=0 message=\"ProductFrame-initiated shutdown requested by test\"\n", DiscoveryAgentTests.StateLog("advapi32.log"));
				// The worker clears its statics once every endpoint is closed.
				Assert.True(DiscoveryAgentTests.Wait(() => PFConfigWebService.NetworkInterfaceManager == null));
				Assert.EndsWith("Clear\n", DiscoveryAgentTests.StateLog("soapreceivers.log"));
				// With every endpoint gone, nothing answers, so the WebException carries no
				// response and Post's filter lets it escape.
				Assert.Throws<WebException>(() => Call("GetPlatformType"));
			});
		}

		[Fact]
		public void Registration_FollowsTheAddresses()
		{
			WithAgent(() =>
			{
				// Proves the endpoint answers before its address is taken away.
				Call("GetPlatformType");
				Poller("OnInterfaceDisabled");
				Assert.EndsWith("Remove soap.tcp://127.0.0.1:" + Port + "/PFConfigWebService\n", DiscoveryAgentTests.StateLog("soapreceivers.log"));
				Assert.Throws<WebException>(() => Call("GetPlatformType"));
				// Bringing the address back registers the endpoint again with the service type,
				// and calls are answered once more.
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
				// An unknown element and a body outside an Envelope are Client faults; "maybe"
				// fails as a bool while the request is read; an empty staticIPAddressInfo reaches
				// the method, and the null reference it throws is reported as a Server fault.
				Assert.Equal(new[] { "soap:Client", "Server did not recognize the request element UnknownMethod." }, Fault(Call("UnknownMethod")));
				Assert.StartsWith("Server was unable to read request. ---> ", Fault(Call("EnableInterface", "networkInterfaceId", "ETHERNET1", "bEnable", "maybe"))[1]);
				Assert.Equal(new[] { "soap:Server", "Server was unable to process request. ---> Object reference not set to an instance of an object" }, Fault(Call("EnableStaticIP", "staticIPAddressInfo", "")));
				Assert.Equal(new[] { "soap:Client", "Server was unable to read request. ---> Element 'Envelope' with namespace name 'http://schemas.xmlsoap.org/soap/envelope/' was not found. Line 1, position 2." }, Fault(Post("<GetPlatformType/>", "GetPlatformType")));
			});
		}

		static void WithAgent(Action body)
		{
			using (StateDir state = new StateDir())
				DiscoveryAgentTests.WithAgent(state, body, "WebServicePort", Port);
		}

		/// <summary>The agent's handler of the poller's event for the loopback address.</summary>
		static void Poller(string handler)
		{
			// The handlers are private statics taking (sender, address); the sender is passed as
			// null.
			typeof(Service1).GetMethod(handler, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null, IPAddress.Loopback });
		}

		/// <summary>Calls a web method with the given parameter names and values; returns the Body's element of the answer.</summary>
		static XElement Call(string method, params object[] parameters)
		{
			XNamespace ns = Ns;
			XElement request = new XElement(ns + method);
			// The parameters are name/value pairs, so Call("Shutdown", "type", "PowerOff",
			// "requestor", "test") gives Shutdown with the children type=PowerOff and
			// requestor=test; an odd count throws IndexOutOfRangeException.
			for (int i = 0; i < parameters.Length; i += 2)
				request.Add(new XElement(ns + (string)parameters[i], parameters[i + 1]));
			return Post(new XElement(Soap + "Envelope", new XElement(Soap + "Body", request)).ToString(), method);
		}

		static XElement Post(string envelope, string method)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/PFConfigWebService");
			request.Method = "POST";
			// Every call opens a fresh connection, so no pooled connection carries over from a
			// call made before an endpoint was removed.
			request.KeepAlive = false;
			request.ContentType = "text/xml; charset=utf-8";
			// SOAP 1.1 expects a quoted action, here the namespace, a slash and the method name.
			request.Headers["SOAPAction"] = "\"" + Ns + "/" + method + "\"";
			byte[] body = Encoding.UTF8.GetBytes(envelope);
			using (Stream s = request.GetRequestStream())
				s.Write(body, 0, body.Length);
			HttpWebResponse response;
			try
			{
				// GetResponse throws on a 500. A fault's response is taken from the exception and
				// must have status 500; an exception with no response, as when nothing listens,
				// propagates.
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse)e.Response;
				Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			}
			// Single throws unless the Body has exactly one child, whether the answer is a result
			// or a fault.
			using (response)
				return XElement.Load(response.GetResponseStream()).Element(Soap + "Body").Elements().Single();
		}

		static string[] Values(XElement answer, params string[] names)
		{
			// A missing element gives null in its slot, because casting a null XElement to string
			// yields null.
			return names.Select(n => (string)answer.Element(XName.Get(n, Ns))).ToArray();
		}

		static string[] Fault(XElement answer)
		{
			Assert.Equal(Soap + "Fault", answer.Name);
			// SOAP 1.1 leaves faultcode and faultstring unqualified, so they are looked up with no
			// namespace.
			return new[] { (string)answer.Element("faultcode"), (string)answer.Element("faultstring") };
		}
	}
}
