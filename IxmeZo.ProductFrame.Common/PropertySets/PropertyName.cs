/*
 * Holds a property name and a flag marking it as a password, which XmlSerializer writes as XML
 * attributes, and turns them into display text.
 */
using System;
using System.Xml.Serialization;

namespace IxmeZo.ProductFrame.PropertySets
{
	/// <summary>
	/// Summary description for PropertyName.
	/// </summary>
	public class PropertyName
	{
		private String m_Name;
		private bool m_bPassword;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor; it yields the name "Undefined" with
		/// the flag off.
		/// </summary>
		public PropertyName()
			: this("Undefined")
		{
		}

		public PropertyName(String strName)
			: this(strName, false)
		{
		}

		public PropertyName(String strName, bool bPassword)
		{
			m_Name = strName;
			m_bPassword = bPassword;
		}

		/// <summary>
		/// Copies both fields; a null argument throws NullReferenceException.
		/// </summary>
		public PropertyName(IxmeZo.ProductFrame.PropertySets.PropertyName existingPropertyName)
		{
			m_Name = existingPropertyName.m_Name;
			m_bPassword = existingPropertyName.m_bPassword;
		}

		[ XmlAttribute ]
		public String Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		[ XmlAttribute ]
		public bool Password
		{
			get
			{
				return m_bPassword;
			}
			set
			{
				m_bPassword = value;
			}
		}

		public override string ToString()
		{
			// For example, "Key" with the flag set gives "Key [Password]".
			return m_Name + (m_bPassword ? " [Password]" : "");
		}
	}
}
