/*
 * Validates a file while reading it. The schemas go into the reader settings, and a handler keeps
 * only the first validation message. The root element's local name is checked against the expected
 * type, then the reader runs to the end or to the first error. Schema loading, parse and file
 * errors become the message instead of an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace IxmeZo.ProductFrame.Utilities
{
    /// <summary>
    /// Validates an XML document against XML schemas.
    /// </summary>
    public class XmlValidator
    {
        /// <summary>
        /// True when the file's root element is the named type and the file is valid against the
        /// schemas together; otherwise false, with the first error in strErrorMessage.
        /// </summary>
        public bool ValidateAgainstXMLSchema(string strTypeName, string strXmlFile, string[] arrSchemaXsds, ref string strErrorMessage)
        {
            string firstError = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
            {
                if (firstError == null)
                {
                    firstError = e.Message + " (line " + e.Exception.LineNumber + ", position " + e.Exception.LinePosition + ")";
                }
            };
            try
            {
                foreach (string schemaFile in arrSchemaXsds)
                {
                    // A null target namespace takes each schema's own targetNamespace; a missing
                    // or broken schema fails here and, as an IOException, XmlException or
                    // XmlSchemaException, ends up as the message.
                    settings.Schemas.Add(null, schemaFile);
                }
                using (XmlReader reader = XmlReader.Create(strXmlFile, settings))
                {
                    // With strTypeName "Config" and a root <Settings>, this sets "The root element
                    // Settings is not a Config." and the loop below never reads.
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName != strTypeName)
                    {
                        firstError = "The root element " + reader.LocalName + " is not a " + strTypeName + ".";
                    }
                    // Reading drives validation, so this empty loop is the validation pass; it
                    // stops at the first error.
                    while (firstError == null && reader.Read())
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, such as an access error, is rethrown with its original
                // stack.
                if (!(e is XmlException || e is XmlSchemaException || e is IOException))
                {
                    throw;
                }
                firstError = e.Message;
            }
            if (firstError == null)
            {
                return true;
            }
            strErrorMessage = firstError;
            return false;
        }
    }
}
