/*
 * Runs one of two checks, picked by the first argument, and reports through the console and the
 * exit code. The manifest check validates the file against two schemas, deserializes it only if
 * that passes, then checks its intercab references against the given folder; it exits 1 or 2 at
 * the stage that fails. The values check builds a property set definition from the arguments,
 * round-trips it through XML, then fills a value collection made from the read-back definition and
 * round-trips that too.
 */
namespace SubsystemCheck
{
    using System;
    using System.IO;
    using IxmeZo.ProductFrame.Common;
    using IxmeZo.ProductFrame.Deployment;
    using IxmeZo.ProductFrame.PropertySets;
    using IxmeZo.ProductFrame.Utilities;

    /// <summary>
    /// Uses the ProductFrame common library as a deployment tool does.
    /// "manifest file folder": validates a subsystem manifest against out/Deployment's schemas, then
    /// its intercab references against the unpacked package folder and its MSI.
    /// "values id [*]name=value ...": a property set definition (* marks a password) and its value
    /// collection, each written to XML and read back.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Any first argument other than "manifest" takes the values path; with no arguments at
            // all, args[0] throws IndexOutOfRangeException.
            return args[0] == "manifest" ? CheckManifest(args[1], args[2]) : RoundTripValues(args);
        }

        static int CheckManifest(string file, string folder)
        {
            SubsystemValidator validator = new SubsystemValidator();
            // The schemas are looked up in a Deployment folder beside the executable, whatever the
            // working directory is.
            string schemas = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Deployment");
            string error = "";
            if (!validator.ValidateManifestSchema(file, Path.Combine(schemas, "SubsystemManifest.xsd"), Path.Combine(schemas, "PackageManifest.xsd"), ref error))
            {
                Console.WriteLine("Schema: invalid: " + error);
                return 1;
            }
            Console.WriteLine("Schema: valid");
            SubsystemManifest manifest = (SubsystemManifest)XmlSerialization.DeserializeFromString(File.ReadAllText(file), typeof(SubsystemManifest));
            if (!validator.ValidateIntercabReferences(manifest, folder, ref error))
            {
                Console.Write("Intercab references: invalid:\n" + error.Replace("\r\n", "\n"));
                return 2;
            }
            Console.WriteLine("Intercab references: valid");
            return 0;
        }

        static int RoundTripValues(string[] args)
        {
            PropertySetDefinition definition = new PropertySetDefinition(args[1]);
            try
            {
                for (int i = 2; i < args.Length; i++)
                {
                    // Only the text before the first '=' is the name; a leading '*' marks a
                    // password and is stripped, so "*pin=x" adds the name "pin" with password set
                    // to true.
                    string name = args[i].Split('=')[0];
                    definition.AddPropertyName(new PropertyName(name.TrimStart('*'), name.StartsWith("*")));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Refused: " + e.Message);
                return 1;
            }
            string xml = null;
            XmlSerialization.SerializeToString(definition, ref xml);
            Console.WriteLine(xml);
            // The definition is replaced by its read-back copy, so the value collection below is
            // built from what came back out of the XML.
            definition = (PropertySetDefinition)XmlSerialization.DeserializeFromString(xml, typeof(PropertySetDefinition));
            Console.WriteLine("Read back: " + definition.Id + ": " + string.Join(", ", (object[])definition.PropertyNames));

            PropertySetValueCollection values = PropertySetValueCollection.CreateFromPropertySetDefinition(definition);
            for (int i = 2; i < args.Length; i++)
            {
                // Splitting into at most two parts keeps any later '=' in the value: "a=b=c" sets
                // a to "b=c", and a bare "a" sets a to an empty string. The '*' is stripped again
                // so that the key matches the defined name.
                string[] pair = args[i].Split(new char[] { '=' }, 2);
                values.PropertyNameValueCollection[pair[0].TrimStart('*')] = pair.Length > 1 ? pair[1] : "";
            }
            XmlSerialization.SerializeToString(values, ref xml);
            Console.WriteLine(xml);
            values = (PropertySetValueCollection)XmlSerialization.DeserializeFromString(xml, typeof(PropertySetValueCollection));
            Console.WriteLine("Read back: " + values.PropertySetId);
            foreach (string key in values.PropertyNameValueCollection.Keys)
            {
                Console.WriteLine("  " + key + "=" + values.PropertyNameValueCollection[key]);
            }
            return 0;
        }
    }
}
