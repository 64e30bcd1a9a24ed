/*
 * Stores one property set's values as name-value pairs keyed by property name, tagged with the ID
 * of their set, and is the object an editor plugin receives and returns.
 * CreateFromPropertySetDefinition seeds one empty value per defined name and takes the
 * definition's ID. The class writes itself to XML as a single element whose attributes are
 * PropertySetId plus one attribute per property, and reads that same shape back.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Xml.Schema;

namespace IxmeZo.ProductFrame.PropertySets
{
    /// <summary>
    /// Represents a container of name-value pairs used for holding property values for a set of properties.
    /// </summary>
    [Serializable]
    public class PropertySetValueCollection : IXmlSerializable
    {
        #region Constructors and Operators
        public PropertySetValueCollection()
            : this("Undefined")
        {
        }
        public PropertySetValueCollection(string strPropertySetId)
        {
            m_PropertySetId = strPropertySetId;
            m_PropertyNameValueCollection = new NameValueCollection();
        }
        public PropertySetValueCollection(PropertySetValueCollection psvc)
            : this(psvc.m_PropertySetId)
        {
            // The new collection is still empty here, so adding all of psvc's entries gives a
            // separate NameValueCollection with the same keys and values.
            m_PropertyNameValueCollection.Add(psvc.m_PropertyNameValueCollection);
        }
        public static PropertySetValueCollection CreateFromPropertySetDefinition(PropertySetDefinition psDef)
        {
            PropertySetValueCollection psvc = new PropertySetValueCollection();
            foreach (PropertyName pd in psDef.PropertyNames)
            {
                // Keys are checked here without regard to case, so a definition holding both
                // "Width" and "width", which AddPropertyName allows, makes this call throw.
                psvc.AddPropertyValue(pd.Name, "");
            }
            // Set after the loop, replacing the "Undefined" ID given by the parameterless
            // constructor.
            psvc.PropertySetId = psDef.Id;
            return psvc;
        }
        #endregion

        #region Public Methods
        [XmlAttribute()]
        public string PropertySetId
        {
            get { return m_PropertySetId; }
            set { m_PropertySetId = value; }
        }

        [XmlIgnore()]
        public NameValueCollection PropertyNameValueCollection
        {
            get { return m_PropertyNameValueCollection; }
            set { m_PropertyNameValueCollection = value; }
        }
        /// <summary>
        /// Throws when the key is already present in any letter case, so each property holds a single
        /// value and NameValueCollection, which ignores case, never joins two values under one key.
        /// </summary>
        public void AddPropertyValue(string strPropertyId, string strPropertyValue)
        {
            foreach (string strKey in m_PropertyNameValueCollection.Keys)
            {
                if (string.Equals(strKey, strPropertyId, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception("Error during AddPropertyValue:  " + strPropertyId + " is already in the collection.");
                }
            }
            m_PropertyNameValueCollection.Add(strPropertyId, strPropertyValue);
        }
        public void RemovePropertyValue(string strPropertyId)
        {
            foreach (string strKey in m_PropertyNameValueCollection.Keys)
            {
                // This test is case-sensitive, so "width" does not remove a key stored as "Width";
                // the break is needed because changing the collection while its Keys are
                // enumerated throws.
                if (strKey == strPropertyId)
                {
                    m_PropertyNameValueCollection.Remove(strPropertyId);
                    break;
                }
            }
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // A new collection replaces the old one, so values from an earlier read or earlier
            // additions do not carry over.
            m_PropertyNameValueCollection = new NameValueCollection();
            m_PropertySetId = reader.GetAttribute("PropertySetId");
            // Starting from the element, this visits each attribute in turn; every attribute other
            // than PropertySetId becomes a property, with the attribute's text as its value.
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name != "PropertySetId")
                {
                    m_PropertyNameValueCollection.Add(reader.Name, reader.Value);
                }
            }
            // Moves the reader off the attributes to the next node, so the calling serializer
            // continues after this element's start tag.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("PropertySetId", m_PropertySetId);
            foreach (string strKey in m_PropertyNameValueCollection.Keys)
            {
                string strValue = m_PropertyNameValueCollection[strKey];
                // For example, ID "Panel" holding Width "10" is written as PropertySetId="Panel"
                // Width="10", so each key must be a valid XML attribute name.
                writer.WriteAttributeString(strKey, strValue);
            }
        }
        #endregion

        #region Private Fields
        private string m_PropertySetId;
        private NameValueCollection m_PropertyNameValueCollection;
        #endregion
    }
}
