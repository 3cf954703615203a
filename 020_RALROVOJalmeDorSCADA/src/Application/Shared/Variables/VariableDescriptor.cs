/*
 * Describes one variable by connection name, variable name, GUID, current value, type and
 * validity, and converts types between the remote VariableType enum, the local AlvoTixVariableType
 * enum and .NET type full names. The ==, != and Equals members treat two descriptors as equal when
 * GUID, Name and ConnectionString all match. GetHashCode uses only the GUID, which equal
 * descriptors always share. SaveToXML writes a "v" element with namespaced attributes and
 * LoadFromXML reads it back. The loaded descriptor always has an empty ConnectionString, so it
 * compares unequal to the one that was saved until that field is set. VariableStrings is a plain
 * name/connection pair that the container uses to count variables it cannot find.
 */
using System;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    /// <summary>
    /// Contains variable descriptor strings - variable name and connection string.
    /// </summary>
    public class VariableStrings
    {
        /// <summary>
        /// The variable name.
        /// </summary>
        public string VariableName;
        /// <summary>
        /// The connection string.
        /// </summary>
        public string ConnectionString;

        /// <summary>
        /// Creates a new variable strings with the specified variable name and connection string.
        /// </summary>
        /// <param name="variableName">Variable name.</param>
        /// <param name="connectionString">Connection string.</param>
        public VariableStrings(string variableName, string connectionString)
        {
            this.VariableName = variableName;
            this.ConnectionString = connectionString;
        }
    }
    /// <summary>
    /// Variable descriptor.
    /// </summary>
    public class VariableDescriptor
    {
        #region SUBTYPES
        /// <summary>
        /// Enumarates all variable types of AlvoTixDataAccess.
        /// </summary>
        public enum AlvoTixVariableType
        {
            Double,
            Bool,
            Int64,
            String,
            DateTime,
            TPG,
            ByteArray,
            /// <summary>
            /// Has no counterpart in VariableType. Retrieve assigns it when a GUID also appears in
            /// the alarm listing.
            /// </summary>
            Alarm,
            /// <summary>
            /// The fallback for every unmapped remote type or unknown .NET type name. It maps to
            /// System.Object and back.
            /// </summary>
            Undefined
        }
        #endregion

        #region STATIC MEMBERS
        /// <summary>
        /// Contains empty variable.
        /// </summary>
        private static readonly VariableDescriptor m_empty = new VariableDescriptor(string.Empty, string.Empty, System.Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
        #endregion

        #region HIDING
        /// <summary>
        /// The five-argument constructor passes true, so only LoadFromXML and the six-argument
        /// constructor produce invalid descriptors.
        /// </summary>
        private bool m_valid = true;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets empty variable descriptor.
        /// </summary>
        public static VariableDescriptor Empty
        {
            get
            {
                // Always the same shared instance, and its fields are public and writable. It has
                // empty name and connection string plus Guid.Empty, so == against it also matches
                // any descriptor that carries those three values.
                return m_empty; ;
            }
        }

        public bool IsValid
        {
            get
            {
                return m_valid;
            }
            set
            {
                m_valid = value;
            }
        }
        #endregion

        #region FIELDS
        /// <summary>
        /// Connection string.
        /// </summary>
        public string ConnectionString;
        /// <summary>
        /// Name of the variable.
        /// </summary>
        public string Name;
        /// <summary>
        /// Descriptors GUID.
        /// </summary>
        public System.Guid GUID;
        /// <summary>
        /// Value of variable.
        /// </summary>
        public object Value;
        /// <summary>
        /// Variable type.
        /// </summary>
        public AlvoTixVariableType Type;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Creates default variable descriptor.
        /// </summary>
        public VariableDescriptor(string connectionString, string name, System.Guid guid, object value, AlvoTixVariableType variableType) :
            this(connectionString, name, guid, value, variableType, true)
        { 
        }

        /// <summary>
        /// Creates default variable descriptor.
        /// </summary>
        public VariableDescriptor(string connectionString, string name, System.Guid guid, object value, AlvoTixVariableType variableType, bool valid)
        {
            ConnectionString = connectionString;
            Name = name;
            GUID = guid;
            Value = value;
            Type = variableType;
            m_valid = valid;
        }
        #endregion

        #region EQUAL
        /// <summary>
        /// The casts to object force reference comparison with null. Without them, the null checks
        /// would call this operator again and recurse.
        /// </summary>
        public static bool operator ==(VariableDescriptor vd1, VariableDescriptor vd2)
        {
            if ((object)vd1 == null && (object)vd2 == null)
                return true;
            else if ((object)vd1 == null || (object)vd2 == null)
                return false;
            else
                return vd1.GUID == vd2.GUID && vd1.Name == vd2.Name && vd1.ConnectionString == vd2.ConnectionString;
        }

        /// <summary>
        /// Exact negation of ==, including the null cases.
        /// </summary>
        public static bool operator !=(VariableDescriptor vd1, VariableDescriptor vd2)
        {
            if ((object)vd1 == null && (object)vd2 == null)
                return false;
            else if ((object)vd1 == null || (object)vd2 == null)
                return true;
            else
                return vd1.GUID != vd2.GUID || vd1.Name != vd2.Name || vd1.ConnectionString != vd2.ConnectionString;
        }

        /// <summary>
        /// Checks for "value" equality - GUID, ConnString and Name are equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Calls Name.Equals and ConnectionString.Equals on the other descriptor, so a null
            // Name or ConnectionString there throws. Non-descriptor arguments fall back to
            // reference equality.
            VariableDescriptor vd = obj as VariableDescriptor;
            if (vd != null)
                return vd.GUID.Equals(GUID) && vd.Name.Equals(Name) && vd.ConnectionString.Equals(ConnectionString);
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Consistent with Equals because equal descriptors share a GUID. Placeholders created with
        /// Guid.Empty all share one hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return GUID.GetHashCode(); ;
        }
        #endregion // EQUAL

        #region VARIABLE TYPES
        /// <summary>
        /// Determines if the variable type is alarm state.
        /// </summary>
        /// <param name="typeFullName"></param>
        /// <returns></returns>
        public static bool IsAlarmType(string typeFullName)
        {
            // Compares against AlarmStateVariable. The type converters below use AlarmState
            // instead.
            return typeFullName == typeof(AlarmStateVariable).FullName;
        }
        #endregion // VARIABLE TYPES

        #region SAVING AND LOADING
        /// <summary>
        /// Loads variable descriptor from XML.
        /// </summary>
        /// <param name="xmlnode">The xml node to load from.</param>
        /// <returns>Loaded variable descriptor.</returns>
        public static VariableDescriptor LoadFromXML(XmlNode xmlnode)
        {
            // Defaults that are kept when the matching attribute is absent: empty name,
            // Guid.Empty, null value, Undefined type and valid.
            string name = string.Empty;
            Guid guid = Guid.Empty;
            string obj = null;
            VariableDescriptor.AlvoTixVariableType vt = VariableDescriptor.AlvoTixVariableType.Undefined;
            bool isValid = true;

            XmlAttribute item = null;

            // Attributes are looked up by local name plus namespace URI. An attribute written
            // under a different namespace counts as missing.
            item = xmlnode.Attributes.GetNamedItem("sId", "http://schemas.example/xml/esgid") as XmlAttribute;
            if (item!=null)
                name = item.Value;

            item = xmlnode.Attributes.GetNamedItem("guid", "http://schemas.example/xml/esgid") as XmlAttribute;
            if (item!=null)
                guid = XmlConvert.ToGuid(item.Value);

            item = xmlnode.Attributes.GetNamedItem("isValid", "http://schemas.example/xml/esgid") as XmlAttribute;
            if (item != null)
                isValid = XmlConvert.ToBoolean(item.Value);

            item = xmlnode.Attributes.GetNamedItem("type", "http://schemas.example/xml/esghmi") as XmlAttribute;
            if (item != null)
                try
                {
                    // Unknown names already return Undefined. The catch covers exceptions thrown
                    // during the comparison.
                    vt = VariableDescriptor.SystemTypeToAlvoTixVariableType(item.Value);
                }
                catch
                {
                    vt = VariableDescriptor.AlvoTixVariableType.Undefined;
                }

            // The value attribute is read first, then any child element whose local name is
            // "value" overrides it. The last such child wins. The value always stays a string and
            // is not converted to the stored type.
            item = xmlnode.Attributes.GetNamedItem("value", "http://schemas.example/xml/esghmi") as XmlAttribute;
            if (item != null)
                obj = item.Value;

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                if (node.LocalName == "value")
                    obj = node.InnerText;
            }

            // The connection string is left empty.
            return new VariableDescriptor(string.Empty, name, guid, obj, vt, isValid);
        }

        /// <summary>
        /// Saves variable descriptor into XML.
        /// </summary>
        /// <param name="xmlWriter"></param>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            // Attributes use the same names and namespaces that LoadFromXML looks up.
            // Name.EndsWith throws if Name is null.
            xmlWriter.WriteStartElement("v");
            xmlWriter.WriteAttributeString("sId", "http://schemas.example/xml/esgid", Name);
            xmlWriter.WriteAttributeString("guid", "http://schemas.example/xml/esgid", System.Xml.XmlConvert.ToString(GUID));
            // Stores the .NET full name of the mapped type, for example Double becomes
            // "System.Double". SystemTypeToAlvoTixVariableType turns that back into the same enum
            // value.
            xmlWriter.WriteAttributeString("type", "http://schemas.example/xml/esghmi", AlvoTixVariableTypeToSystemType(Type).FullName);
            xmlWriter.WriteAttributeString("isValid", "http://schemas.example/xml/esgid", System.Xml.XmlConvert.ToString(m_valid));
            // Only variables whose name ends with "inner_string_default" keep their value. Others
            // reload with a null value. A non-string Value is passed as null through the "as
            // string" cast.
            if (Name.EndsWith("inner_string_default"))
                xmlWriter.WriteElementString("value", "http://schemas.example/xml/esghmi", Value as string);
            xmlWriter.WriteEndElement();
        }
        #endregion
        #region STATIC HELPERS
        /// <summary>
        /// Returns default variable descriptor.
        /// </summary>
        /// <returns>Default variable descriptor.</returns>
        public static VariableDescriptor GetDefaultInstance()
        {
            // Returns the shared Empty instance, not a copy.
            return VariableDescriptor.Empty;
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <returns>Cloned variable descriptor.</returns>
        public VariableDescriptor VirtualClone()
        {
            // Copies every field including validity. Value is copied by reference, so a mutable
            // value object is shared with the clone.
            return new VariableDescriptor(this.ConnectionString, this.Name, this.GUID, this.Value, this.Type, this.m_valid);
        }
        #endregion

        /// <summary>
        /// Converts variable descriptor to string.
        /// </summary>
        /// <returns>Variable descriptor in string format.</returns>
        public override string ToString()
        {
            return string.Format("svc://{0}/{1}", ConnectionString, Name);
        }

        #region TYPE CONVERTERS
        /// <summary>
        /// Converts AlvoTixDataAccess variable type to System.Type.
        /// </summary>
        /// <param name="variableType">AlvoTixDataAccess variable type to convert.</param>
        /// <returns>Converted System.Type.</returns>
        public static Type AlvoTixVariableTypeToSystemType(VariableDescriptor.AlvoTixVariableType variableType)
        {
            // Undefined and any other unlisted value map to System.Object.
            switch (variableType)
            {
                case VariableDescriptor.AlvoTixVariableType.Alarm:
                    return typeof(AlarmState);
                case VariableDescriptor.AlvoTixVariableType.Bool:
                    return typeof(bool);
                case VariableDescriptor.AlvoTixVariableType.ByteArray:
                    return typeof(ByteArrayValue);
                case VariableDescriptor.AlvoTixVariableType.DateTime:
                    return typeof(DateTime);
                case VariableDescriptor.AlvoTixVariableType.Double:
                    return typeof(double);
                case VariableDescriptor.AlvoTixVariableType.Int64:
                    return typeof(Int64);
                case VariableDescriptor.AlvoTixVariableType.String:
                    return typeof(string);
                case VariableDescriptor.AlvoTixVariableType.TPG:
                    return typeof(TPGValue);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Converts remote access variable type to AlvoTixDataAccess variable type.
        /// </summary>
        /// <param name="varType">Remote access variable type to convert.</param>
        /// <returns>Converted AlvoTixDataAccess variable type.</returns>
        public static VariableDescriptor.AlvoTixVariableType VariableTypeToAlvoTixVariableType(VariableType varType)
        {
            // Unlisted remote types map to Undefined. Alarm is never produced here.
            switch (varType)
            {
                case VariableType.Bool:
                    return VariableDescriptor.AlvoTixVariableType.Bool;
                case VariableType.ByteArray:
                    return VariableDescriptor.AlvoTixVariableType.ByteArray;
                case VariableType.DateTime:
                    return VariableDescriptor.AlvoTixVariableType.DateTime;
                case VariableType.Double:
                    return VariableDescriptor.AlvoTixVariableType.Double;
                case VariableType.Int64:
                    return VariableDescriptor.AlvoTixVariableType.Int64;
                case VariableType.String:
                    return VariableDescriptor.AlvoTixVariableType.String;
                case VariableType.TPG:
                    return VariableDescriptor.AlvoTixVariableType.TPG;
                default:
                    return VariableDescriptor.AlvoTixVariableType.Undefined;
            }
        }

        /// <summary>
        /// Converts .net full type name to AlvoTixDataAccess variable type.
        /// </summary>
        /// <param name="typeFullName">.net full type name to be converted.</param>
        /// <returns>AlvoTix variable type - converted .net type.</returns>
        public static VariableDescriptor.AlvoTixVariableType SystemTypeToAlvoTixVariableType(string typeFullName)
        {
            // Reverses AlvoTixVariableTypeToSystemType for every enum value. System.Object and any
            // unknown name both give Undefined, so a save and reload round trip keeps the type.
            if (typeFullName == typeof(AlarmState).FullName)
                return VariableDescriptor.AlvoTixVariableType.Alarm;

            if (typeFullName == typeof(bool).FullName)
                return VariableDescriptor.AlvoTixVariableType.Bool;

            if (typeFullName == typeof(ByteArrayValue).FullName)
                return VariableDescriptor.AlvoTixVariableType.ByteArray;

            if (typeFullName == typeof(DateTime).FullName)
                return VariableDescriptor.AlvoTixVariableType.DateTime;

            if (typeFullName == typeof(double).FullName)
                return VariableDescriptor.AlvoTixVariableType.Double;

            if (typeFullName == typeof(Int64).FullName)
                return VariableDescriptor.AlvoTixVariableType.Int64;

            if (typeFullName == typeof(string).FullName)
                return VariableDescriptor.AlvoTixVariableType.String;

            if (typeFullName == typeof(TPGValue).FullName)
                return VariableDescriptor.AlvoTixVariableType.TPG;

            if (typeFullName == typeof(object).FullName)
                return VariableDescriptor.AlvoTixVariableType.Undefined;

            return VariableDescriptor.AlvoTixVariableType.Undefined;
        }
        #endregion
    }
}
