// Part of the WSE 3.0 stand-in (see SoapReceivers.cs): one registered endpoint, served over HTTP with
// HttpListener. The WebService type's [WebMethod]s are reflected as ASP.NET reflects them for
// document/literal SOAP 1.1, through System.Web.Services' LogicalMethodInfo and XmlSerializer's
// members mappings: the request's Body holds <Method xmlns="the service's namespace"> with the in
// parameters, the answer's Body <MethodResponse> with <MethodResult> and the out parameters; a
// failure answers 500 with a soap:Fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Microsoft.Web.Services3.Messaging
{
    sealed class SoapHttpReceiver
    {
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        sealed class Method
        {
            public LogicalMethodInfo Info;
            public XmlSerializer Request, Response;
        }

        readonly Type type;
        readonly string ns;
        readonly Dictionary<string, Method> methods = new Dictionary<string, Method>();
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        int active;
        bool closing;

        public SoapHttpReceiver(Uri address, Type type)
        {
            this.type = type;
            ns = ((WebServiceAttribute)Attribute.GetCustomAttribute(type, typeof(WebServiceAttribute)) ?? new WebServiceAttribute()).Namespace;
            XmlReflectionImporter importer = new XmlReflectionImporter(ns);
            List<Method> list = new List<Method>();
            List<XmlMapping> mappings = new List<XmlMapping>();
            foreach (MethodInfo info in type.GetMethods())
            {
                WebMethodAttribute web = (WebMethodAttribute)Attribute.GetCustomAttribute(info, typeof(WebMethodAttribute));
                if (web == null)
                    continue;
                Method method = new Method { Info = LogicalMethodInfo.Create(new[] { info })[0] };
                string name = string.IsNullOrEmpty(web.MessageName) ? info.Name : web.MessageName;
                List<XmlReflectionMember> results = new List<XmlReflectionMember>();
                if (method.Info.ReturnType != typeof(void))
                    results.Add(Member(name + "Result", method.Info.ReturnType, method.Info.ReturnTypeCustomAttributeProvider));
                foreach (ParameterInfo p in method.Info.OutParameters)
                    results.Add(Member(p.Name, p.ParameterType, p));
                List<XmlReflectionMember> parameters = new List<XmlReflectionMember>();
                foreach (ParameterInfo p in method.Info.InParameters)
                    parameters.Add(Member(p.Name, p.ParameterType, p));
                // Every method is mapped as a wrapped document/literal message. ASP.NET would also
                // honour [SoapDocumentMethod] or [SoapRpcMethod] settings such as bare parameters,
                // encoded use or another request element name, and this stub ignores them.
                mappings.Add(importer.ImportMembersMapping(name, ns, parameters.ToArray(), true));
                mappings.Add(importer.ImportMembersMapping(name + "Response", ns, results.ToArray(), true));
                mappings[mappings.Count - 2].SetKey(name + ":Request");
                mappings[mappings.Count - 1].SetKey(name + ":Response");
                methods[name] = method;
                list.Add(method);
            }
            XmlSerializer[] serializers = XmlSerializer.FromMappings(mappings.ToArray());
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Request = serializers[2 * i];
                list[i].Response = serializers[2 * i + 1];
            }
            listener.Prefixes.Add("http://" + address.Authority + address.AbsolutePath.TrimEnd('/') + "/");
            listener.Start();
            listener.BeginGetContext(Accept, null);
        }

        static XmlReflectionMember Member(string name, Type type, ICustomAttributeProvider attributes)
        {
            return new XmlReflectionMember { MemberName = name, MemberType = type.IsByRef ? type.GetElementType() : type, XmlAttributes = new XmlAttributes(attributes) };
        }

        /// <summary>Stops taking requests and closes the listener once the requests in hand are answered.</summary>
        public void Close()
        {
            lock (gate)
            {
                closing = true;
                while (active > 0 && Monitor.Wait(gate, 10000))
                {
                }
            }
            listener.Close();
        }

        void Accept(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Accept, null);
            }
            catch (Exception)
            {
                return;
            }
            lock (gate)
            {
                if (closing)
                {
                    context.Response.Abort();
                    return;
                }
                active++;
            }
            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
            finally
            {
                lock (gate)
                {
                    active--;
                    Monitor.PulseAll(gate);
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            Method method = null;
            object[] results = null;
            SoapException fault = null;
            try
            {
                object[] values;
                try
                {
                    XmlReader reader = XmlReader.Create(context.Request.InputStream);
                    reader.ReadStartElement("Envelope", SoapNamespace);
                    // SOAP headers are skipped unread, so none is bound to a SoapHeader member and
                    // mustUnderstand is never checked, unlike in ASP.NET.
                    if (reader.IsStartElement("Header", SoapNamespace))
                        reader.Skip();
                    reader.ReadStartElement("Body", SoapNamespace);
                    reader.MoveToContent();
                    // The method is chosen by the Body's first element, and the SOAPAction HTTP
                    // header is never read; ASP.NET routes by SOAPAction by default.
                    if (reader.NamespaceURI != ns || !methods.TryGetValue(reader.LocalName, out method))
                        throw new SoapException("Server did not recognize the request element " + reader.Name + ".", SoapException.ClientFaultCode);
                    values = (object[])method.Request.Deserialize(reader);
                }
                catch (Exception e)
                {
                    throw e as SoapException ?? new SoapException("Server was unable to read request. ---> " + Message(e), SoapException.ClientFaultCode);
                }
                IDisposable service = (IDisposable)Activator.CreateInstance(type);
                try
                {
                    results = method.Info.Invoke(service, values);
                }
                catch (Exception e)
                {
                    throw new SoapException("Server was unable to process request. ---> " + Message(e), SoapException.ServerFaultCode);
                }
                finally
                {
                    service.Dispose();
                }
            }
            catch (SoapException e)
            {
                fault = e;
            }
            MemoryStream body = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                writer.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
                writer.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
                writer.WriteStartElement("Body", SoapNamespace);
                if (fault == null)
                {
                    method.Response.Serialize(writer, results);
                }
                else
                {
                    // The fault carries only faultcode and faultstring, where ASP.NET also writes
                    // a detail element.
                    writer.WriteStartElement("Fault", SoapNamespace);
                    writer.WriteStartElement("faultcode", "");
                    writer.WriteQualifiedName(fault.Code.Name, fault.Code.Namespace);
                    writer.WriteEndElement();
                    writer.WriteElementString("faultstring", "", fault.Message);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            HttpListenerResponse response = context.Response;
            response.StatusCode = fault == null ? 200 : 500;
            response.ContentType = "text/xml; charset=utf-8";
            response.Close(body.ToArray(), false);
        }

        static string Message(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e.Message;
        }
    }
}
