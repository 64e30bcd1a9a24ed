/*
 * Holds the ID of a property set and its ordered list of property names, and is the object an
 * editor plugin returns to describe the properties it edits. The constructors wrap a given array,
 * default to an empty ID with no names, or rebuild another definition's list from new PropertyName
 * objects. AddPropertyName refuses a Name that is already in the list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxmeZo.ProductFrame.PropertySets
{
	public class PropertySetDefinition
	{
		#region Constructors and Operators
		public PropertySetDefinition()
            : this("")
		{
		}
		public PropertySetDefinition(string strID)
            : this(strID, new PropertyName[] { })
		{
		}
        public PropertySetDefinition(string strID, PropertyName[] propertyNames)
        {
            m_Id = strID;
            m_PropertyNames = new List<PropertyName>();
            m_PropertyNames.AddRange(propertyNames);
        }
		public PropertySetDefinition(PropertySetDefinition propSetDefinition)
		{
			m_Id = propSetDefinition.m_Id;
            m_PropertyNames = new List<PropertyName>();
            foreach (PropertyName propName in propSetDefinition.m_PropertyNames)
            {
                // Each entry is built as a new PropertyName from the source entry, so the two
                // definitions hold different objects rather than shared references.
                m_PropertyNames.Add(new PropertyName(propName));
            }
		}
		#endregion
		#region Public Methods
		[XmlAttribute()]
		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}
        public PropertyName[] PropertyNames
        {
            // Returns a new array on each call, so adding or replacing items in it leaves the
            // definition's own list unchanged.
            get { return m_PropertyNames.ToArray(); }
            set
            {
                m_PropertyNames.Clear();
                m_PropertyNames.AddRange(value);
            }
        }
        public void AddPropertyName(PropertyName propertyNameToAdd)
        {
            foreach (PropertyName propName in m_PropertyNames)
            {
                // The comparison is ordinal and case-sensitive, so "Width" and "width" can both be
                // added.
                if (propName.Name == propertyNameToAdd.Name)
                {
                    throw new Exception("Cannot AddPropertyName to Property Names; property " + propertyNameToAdd.Name + " already exists within the property names.");
                }
            }
            m_PropertyNames.Add(propertyNameToAdd);
        }
        public void RemovePropertyName(PropertyName propertyNameToRemove)
        {
            foreach (PropertyName propName in m_PropertyNames)
            {
                if (propName.Name == propertyNameToRemove.Name)
                {
                    m_PropertyNames.Remove(propName);
                    // Leaving the loop right after Remove is required, because continuing a
                    // foreach over a List that has changed throws InvalidOperationException.
                    break;
                }
            }
        }
		#endregion

		#region Private Fields
		private string m_Id;
        private List<PropertyName> m_PropertyNames;
		#endregion		
	}

}
