// Stand-in for System.Management (WMI) off Windows, where Mono leaves it unimplemented. It holds
// only the members that NetworkAdapterManager, K2ConfigWCFService and the discovery
// agent call, and answers them from a repository file: WMI_REPOSITORY, else
// $STUBS_STATE_DIR/wmi.xml (stubs/wmi.xml is a sample). WQL "SELECT ... FROM class [WHERE p = v
// AND ...]" and object paths (Class.Key="v",...) read it; Put and the methods below change it, and
// each method call is recorded in wmi.log beside it. Win32Shutdown is recorded only, and so is
// Microsoft_IPMI's RequestResponse (its BMC answers completion code 0, no data). Like Windows, the
// Win32_NetworkAdapterConfiguration methods also write the adapter's Tcpip\Parameters registry key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    /// <summary>
    /// Objects made from a path stay unbound until Properties, GetMethodParameters or Put is used;
    /// they then load their instance from the repository once. Objects from a searcher or a
    /// ManagementClass are built from instances already read. Every Repository call reloads the
    /// file under a single lock, and Update and Invoke save the whole document back, so edits made
    /// to the file between calls are seen. Each object keeps its key property values, and Put and
    /// InvokeMethod find their instance again by those keys.
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class InvokeMethodOptions
    {
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ConnectionOptions Options { get; set; } = new ConnectionOptions();
    }

    public class PropertyData
    {
        internal readonly string Type;
        internal bool Changed;
        object value;

        internal PropertyData(string name, string type, object value)
        {
            Name = name;
            Type = type;
            this.value = value;
        }

        public string Name { get; private set; }

        public object Value
        {
            get { return value; }
            set { this.value = Repository.ToCim(value, Type); Changed = true; }
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        internal readonly List<PropertyData> List = new List<PropertyData>();

        public int Count { get { return List.Count; } }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        internal PropertyData Find(string name)
        {
            PropertyData p = List.Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p == null)
                throw new ManagementException("Not found");
            return p;
        }
    }

    public class ManagementBaseObject : Component
    {
        internal readonly PropertyDataCollection properties = new PropertyDataCollection();

        internal ManagementBaseObject()
        {
        }

        public virtual PropertyDataCollection Properties { get { return properties; } }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            set { Properties.Find(propertyName).Value = value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            // As WMI's, a disposed object has released its values; one with a path (a
            // ManagementObject) reads its instance again.
            if (disposed && !(this is ManagementObject))
                throw new ObjectDisposedException(GetType().Name);
            return Properties.Find(propertyName).Value;
        }

        bool disposed;

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            base.Dispose(disposing);
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        string path;
        internal string ClassName;
        internal readonly Dictionary<string, string> Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject(string path)
        {
            this.path = path;
        }

        internal ManagementObject(string className, XElement instance)
        {
            Load(className, instance);
        }

        public ManagementScope Scope { get; set; } = new ManagementScope();

        public override PropertyDataCollection Properties
        {
            get { Bind(); return properties; }
        }

        void Load(string className, XElement instance)
        {
            ClassName = className;
            foreach (XElement p in instance.Elements("property"))
            {
                properties.List.Add(new PropertyData((string)p.Attribute("name"), (string)p.Attribute("type"), Repository.Read(p)));
                if ((bool?)p.Attribute("key") == true)
                    Keys[(string)p.Attribute("name")] = p.Value;
            }
        }

        void Bind()
        {
            if (path == null)
                return;
            string className;
            Load(null, Repository.Resolve(path, out className));
            ClassName = className;
            path = null;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            Bind();
            string[] names;
            if (!Repository.Methods.TryGetValue(ClassName + "." + methodName, out names))
                throw new ManagementException("Invalid method");
            ManagementBaseObject inParameters = new ManagementBaseObject();
            foreach (string name in names)
                inParameters.properties.List.Add(new PropertyData(name, null, null));
            return inParameters;
        }

        /// <summary>
        /// The options argument is ignored in this stub, whereas the library's InvokeMethod applies
        /// it to the call.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            uint returnValue = Repository.Invoke(this, methodName, inParameters ?? GetMethodParameters(methodName));
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters.properties.List.Add(new PropertyData("ReturnValue", "uint32", returnValue));
            if (methodName == "RequestResponse")
            {
                outParameters.properties.List.Add(new PropertyData("CompletionCode", "uint8", (byte)0));
                outParameters.properties.List.Add(new PropertyData("ResponseDataSize", "uint32", 0u));
                outParameters.properties.List.Add(new PropertyData("ResponseData", "uint8[]", new byte[0]));
            }
            return outParameters;
        }

        /// <summary>
        /// Put returns nothing in this stub, unlike the library's, which returns the path of the
        /// instance it wrote. Only properties whose Value was set since loading are written back to
        /// the file.
        /// </summary>
        public void Put()
        {
            Bind();
            Repository.Update(this);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(null)
        {
            // A namespace before the class (root\WMI:Class) is taken as given: there is one repository.
            ClassName = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.Instances(ClassName));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> list;

        internal ManagementObjectCollection(List<ManagementObject> list)
        {
            this.list = list;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className, string condition)
            : base("select * from " + className + (string.IsNullOrEmpty(condition) ? "" : " where " + condition))
        {
        }
    }

    public class ManagementObjectSearcher : Component
    {
        readonly ObjectQuery query;

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        /// <summary>
        /// Only one class is understood, optionally filtered by conditions joined with AND that use
        /// =, &lt;&gt; or !=. In this stub, WQL's OR, LIKE, ordering comparisons and parentheses
        /// all end in Invalid query. The comparison is between the property's text form and the
        /// value, ignoring case.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query.QueryString, @"^\s*select\s+(?<p>.+?)\s+from\s+(?<c>\w+)(?:\s+where\s+(?<w>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw new ManagementException("Invalid query");
            List<ManagementObject> found = Repository.Instances(m.Groups["c"].Value);
            if (m.Groups["w"].Success)
            {
                foreach (string condition in Regex.Split(m.Groups["w"].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match c = Regex.Match(condition, @"^\s*(?<p>\w+)\s*(?<op>=|<>|!=)\s*(?:'(?<v>[^']*)'|""(?<v>[^""]*)""|(?<v>\S+))\s*$");
                    if (!c.Success)
                        throw new ManagementException("Invalid query");
                    bool equal = c.Groups["op"].Value == "=";
                    found = found.FindAll(o => equal == string.Equals(Repository.Text(o[c.Groups["p"].Value]), c.Groups["v"].Value, StringComparison.OrdinalIgnoreCase));
                }
            }
            string selected = m.Groups["p"].Value.Trim();
            if (selected != "*")
            {
                string[] names = selected.Split(',').Select(n => n.Trim()).ToArray();
                foreach (ManagementObject o in found)
                    o.properties.List.RemoveAll(p => !names.Contains(p.Name, StringComparer.OrdinalIgnoreCase));
            }
            return new ManagementObjectCollection(found);
        }
    }

    /// <summary>The repository file: classes holding instances of typed properties.</summary>
    internal static class Repository
    {
        static readonly object sync = new object();

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "boolean", typeof(bool) }, { "uint8", typeof(byte) }, { "uint16", typeof(ushort) },
            { "uint32", typeof(uint) }, { "uint64", typeof(ulong) }, { "sint32", typeof(int) },
        };

        internal static readonly Dictionary<string, string[]> Methods = new Dictionary<string, string[]>
        {
            { "Win32_NetworkAdapterConfiguration.EnableStatic", new[] { "IPAddress", "SubnetMask" } },
            { "Win32_NetworkAdapterConfiguration.SetGateways", new[] { "DefaultIPGateway", "GatewayCostMetric" } },
            { "Win32_NetworkAdapterConfiguration.EnableDHCP", new string[0] },
            { "Win32_NetworkAdapterConfiguration.SetDNSDomain", new[] { "DNSDomain" } },
            { "Win32_NetworkAdapterConfiguration.SetDNSServerSearchOrder", new[] { "DNSServerSearchOrder" } },
            { "Win32_OperatingSystem.Win32Shutdown", new[] { "Flags", "Reserved" } },
            { "Microsoft_IPMI.RequestResponse", new[] { "Command", "Lun", "NetworkFunction", "RequestData", "RequestDataSize", "ResponderAddress" } },
        };

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("WMI_REPOSITORY") ?? Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".", "wmi.xml"); }
        }

        static XDocument Load()
        {
            if (!File.Exists(FilePath))
                throw new ManagementException("WMI repository not found: " + FilePath);
            return XDocument.Load(FilePath, LoadOptions.PreserveWhitespace);
        }

        static IEnumerable<XElement> Class(XDocument doc, string className)
        {
            XElement c = doc.Root.Elements("class").FirstOrDefault(e => string.Equals((string)e.Attribute("name"), className, StringComparison.OrdinalIgnoreCase));
            if (c == null)
                throw new ManagementException("Invalid class");
            return c.Elements("instance");
        }

        static XElement Find(XDocument doc, string className, IDictionary<string, string> keys)
        {
            XElement found = Class(doc, className).FirstOrDefault(i => keys.Count > 0 && keys.All(k => i.Elements("property").Any(p =>
                string.Equals((string)p.Attribute("name"), k.Key, StringComparison.OrdinalIgnoreCase) && string.Equals(p.Value, k.Value, StringComparison.OrdinalIgnoreCase))));
            if (found == null)
                throw new ManagementException("Not found");
            return found;
        }

        static XElement Property(XElement instance, string name)
        {
            XElement p = instance.Elements("property").FirstOrDefault(e => string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            if (p == null)
                throw new ManagementException("Not found");
            return p;
        }

        internal static List<ManagementObject> Instances(string className)
        {
            lock (sync)
                return Class(Load(), className).Select(i => new ManagementObject(className, i)).ToList();
        }

        /// <summary>The instance an object path names: [\\server\namespace:]Class.Key="value"[,Key=number].</summary>
        internal static XElement Resolve(string path, out string className)
        {
            Match m = Regex.Match(path ?? "", @"^(?:\\\\[^\\]*\\[^:]*:)?(?<c>\w+)(?:\.(?<k>.+))?$");
            if (!m.Success)
                throw new ManagementException("Invalid object path");
            className = m.Groups["c"].Value;
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (Match k in Regex.Matches(m.Groups["k"].Value, @"(?<n>\w+)=(?:""(?<v>(?:\\.|[^""\\])*)""|(?<v>[^,]+))"))
                keys[k.Groups["n"].Value] = Regex.Replace(k.Groups["v"].Value, @"\\(.)", "$1");
            lock (sync)
                return Find(Load(), className, keys);
        }

        internal static object Read(XElement p)
        {
            string type = (string)p.Attribute("type");
            if (type.EndsWith("[]"))
                return p.Elements("value").Any() ? ToCim(p.Elements("value").Select(v => v.Value).ToArray(), type) : null;
            return p.IsEmpty ? null : ToCim(p.Value, type);
        }

        static void Write(XElement p, object value)
        {
            value = ToCim(value, (string)p.Attribute("type"));
            p.RemoveNodes();
            if (value is Array)
                p.Add(((Array)value).Cast<object>().Select(v => new XElement("value", Text(v))));
            else if (value != null)
                p.Value = Text(value);
        }

        internal static string Text(object value)
        {
            if (value is Array)
                return string.Join(",", ((Array)value).Cast<object>().Select(Text));
            if (value is Enum)
                value = Convert.ToInt64(value);
            return value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value as the CIM type holds it; an empty array is held as null.</summary>
        internal static object ToCim(object value, string type)
        {
            if (value == null || type == null)
                return value;
            Type t = types[type.TrimEnd('[', ']')];
            if (!type.EndsWith("[]"))
                return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            Array source = value as Array ?? new[] { value };
            if (source.Length == 0)
                return null;
            Array result = Array.CreateInstance(t, source.Length);
            for (int i = 0; i < source.Length; i++)
                result.SetValue(Convert.ChangeType(source.GetValue(i), t, CultureInfo.InvariantCulture), i);
            return result;
        }

        internal static void Update(ManagementObject o)
        {
            lock (sync)
            {
                XDocument doc = Load();
                XElement instance = Find(doc, o.ClassName, o.Keys);
                foreach (PropertyData p in o.properties.List.Where(d => d.Changed))
                {
                    Write(Property(instance, p.Name), p.Value);
                    p.Changed = false;
                }
                doc.Save(FilePath, SaveOptions.DisableFormatting);
            }
        }

        /// <summary>What Windows also writes to the adapter's TCP/IP parameters in the registry (MONO_REGISTRY_PATH here).</summary>
        static void WriteTcpipParameters(XElement instance, string method, ManagementBaseObject args)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + Property(instance, "SettingID").Value))
            {
                switch (method)
                {
                    case "EnableStatic":
                        key.SetValue("EnableDHCP", 0);
                        key.SetValue("IPAddress", (string[])ToCim(args["IPAddress"], "string[]"));
                        key.SetValue("SubnetMask", (string[])ToCim(args["SubnetMask"], "string[]"));
                        break;
                    case "SetGateways":
                        key.SetValue("DefaultGateway", (string[])ToCim(args["DefaultIPGateway"], "string[]") ?? new string[0]);
                        key.SetValue("DefaultGatewayMetric", (string[])ToCim(args["GatewayCostMetric"], "string[]") ?? new string[0]);
                        break;
                    case "EnableDHCP":
                        key.SetValue("EnableDHCP", 1);
                        break;
                    case "SetDNSDomain":
                        key.SetValue("Domain", Text(args["DNSDomain"]) ?? "");
                        break;
                    case "SetDNSServerSearchOrder":
                        key.SetValue("NameServer", Text(args["DNSServerSearchOrder"]) ?? "");
                        break;
                }
            }
        }

        static bool Addresses(string[] values)
        {
            IPAddress ignored;
            return values != null && values.All(v => IPAddress.TryParse(v, out ignored));
        }

        /// <summary>Carries out a method on the instance as WMI does and returns its ReturnValue.</summary>
        internal static uint Invoke(ManagementObject o, string method, ManagementBaseObject args)
        {
            lock (sync)
            {
                XDocument doc = Load();
                XElement instance = Find(doc, o.ClassName, o.Keys);
                if (!Methods.ContainsKey(o.ClassName + "." + method))
                    throw new ManagementException("Invalid method");
                uint result = 0;
                switch (method)
                {
                    case "EnableStatic":
                        string[] addresses = ToCim(args["IPAddress"], "string[]") as string[], masks = ToCim(args["SubnetMask"], "string[]") as string[];
                        if (!(bool)Read(Property(instance, "IPEnabled")))
                            result = 84;
                        else if (!Addresses(addresses))
                            result = 70;
                        else if (!Addresses(masks) || masks.Length != addresses.Length)
                            result = 66;
                        else
                        {
                            Write(Property(instance, "IPAddress"), addresses);
                            Write(Property(instance, "IPSubnet"), masks);
                            Write(Property(instance, "DHCPEnabled"), false);
                        }
                        break;
                    case "SetGateways":
                        string[] gateways = ToCim(args["DefaultIPGateway"], "string[]") as string[];
                        if (gateways != null && !Addresses(gateways))
                            result = 71;
                        else
                        {
                            Write(Property(instance, "DefaultIPGateway"), gateways);
                            Write(Property(instance, "GatewayCostMetric"), args["GatewayCostMetric"]);
                        }
                        break;
                    case "EnableDHCP":
                        Write(Property(instance, "DHCPEnabled"), true);
                        break;
                    case "SetDNSDomain":
                        Write(Property(instance, "DNSDomain"), args["DNSDomain"]);
                        break;
                    case "SetDNSServerSearchOrder":
                        string[] servers = ToCim(args["DNSServerSearchOrder"], "string[]") as string[];
                        if (servers != null && !Addresses(servers))
                            result = 70;
                        else
                            Write(Property(instance, "DNSServerSearchOrder"), servers);
                        break;
                }
                if (result == 0 && o.ClassName == "Win32_NetworkAdapterConfiguration")
                    WriteTcpipParameters(instance, method, args);
                doc.Save(FilePath, SaveOptions.DisableFormatting);
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), "wmi.log"),
                    string.Format("{0}.{1} {2}({3}) = {4}\n", o.ClassName, string.Join(",", o.Keys.Select(k => k.Key + "=\"" + k.Value + "\"")), method,
                        string.Join(", ", args.properties.List.Select(p => p.Name + "=" + Text(p.Value))), result));
                return result;
            }
        }
    }
}
