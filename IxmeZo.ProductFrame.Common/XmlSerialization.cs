/*
 * Thin wrappers over XmlSerializer with in-memory readers and writers; the caller casts what
 * DeserializeFromString returns.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace IxmeZo.ProductFrame.Common
{
    /// <summary>
    /// Turns the XML-serialisable ProductFrame types into XML text and back.
    /// </summary>
    public static class XmlSerialization
    {
        public static object DeserializeFromString(string xml, Type type)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static void SerializeToString(object value, ref string xml)
        {
            using (StringWriter writer = new StringWriter())
            {
                // The serializer is built for the runtime type, so a derived instance serializes
                // as itself. A null value throws at GetType, and StringWriter makes the XML
                // declaration say utf-16.
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                xml = writer.ToString();
            }
        }
    }
}
