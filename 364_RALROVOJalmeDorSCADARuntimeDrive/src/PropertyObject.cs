/*
 * Three nested dictionaries hold property values read from devices. Devices are keyed by the
 * string form of their network address, objects by packed object id, and properties by
 * BacnetProperty. Each property value is paired with its BACnet value type. ObjectsProperties adds
 * an address-typed Add and indexer that key by address.ToString(), so two addresses printing the
 * same text share one device entry. ToString renders the whole tree as indented text.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    #region Using Directives

    #region Namespaces

    #region Using System

    using System;
    using System.Collections.Generic;

    #endregion Using System

    #region Using System.Text


    #endregion Using System.Text

    #region Using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes

    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes; 

    #endregion Using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes

    #endregion Namespaces

    #endregion Using Directives

    /// <summary>
    /// Object property + value class
    /// </summary>
    public class ObjectPropertyValue
    {
        #region Public Fields

        #region Public Instance Fields

        /// <summary>
        /// The property type.
        /// </summary>
        public BacnetValueType Type;

        /// <summary>
        /// The property's value.
        /// </summary>
        public object Value;

        #endregion Public Instance Fields

        #endregion Public Fields

        #region Constructors
        public ObjectPropertyValue(BacnetValueType type, object value)
        {
            Type = type;
            Value = value;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // A null value prints as "?", for example "? / <type>".
            return (Value != null ? Value.ToString() : "?") + " / " + Type.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Properties of an object's instance
    /// </summary>
    public class ObjectProperties : Dictionary<BacnetProperty, ObjectPropertyValue>
    {

    }

    /// <summary>
    /// Dictionary of object instance + its properties
    /// </summary>
    public class ObjectsPropertiesDevice : Dictionary<int, ObjectProperties>
    {

    }

    /// <summary>
    /// Dictionary of devices + its object instances + its properties
    /// </summary>
    public class ObjectsProperties : Dictionary<string, ObjectsPropertiesDevice>
    {
        #region Publics
        #region Methods

        #region Public Instance Methods

        public void AddDevice(BacnetNetworkAddress address, ObjectsPropertiesDevice objects)
        {
            // A second device whose address prints the same text throws, as Dictionary.Add does
            // for a duplicate key. A null address throws when ToString is called on it.
            base.Add(address.ToString(), objects);
        }

        #endregion Public Instance Methods

        #endregion Methods

        #region Properties

        #region Indexers

        /// <summary>
        /// This indexer is read-only. An address with no entry throws KeyNotFoundException, like
        /// the base string indexer.
        /// </summary>
        public ObjectsPropertiesDevice this[BacnetNetworkAddress address]
        {
            get
            {
                return base[address.ToString()];
            }
        }

        #endregion Indexers

        #endregion Properties
        #endregion --Publics--

        #region --Overrides--

        /// <summary>
        /// Gets the dictionary as a printable string
        /// </summary>
        public override string ToString()
        {
            string text = "";
            // Any exception while rendering ends the walk, for example a null property value entry
            // dereferenced for its Type. The text built so far is returned with the message
            // appended.
            try
            {
                foreach (KeyValuePair<string, ObjectsPropertiesDevice> pair in this)
                {
                    text += "Device: " + pair.Key + "\r\n";
                    foreach (KeyValuePair<int, ObjectProperties> objectEntry in pair.Value)
                    {
                        // The key is split like a device id. Example: 0x02000005 prints as the
                        // BacnetObject for 8, then "/5".
                        text += "\tObject: " + ((BacnetObject)(objectEntry.Key >> 22)).ToString() + "/" + (objectEntry.Key & 0x3FFFFF) + "\r\n";
                        // A null property dictionary prints a "No properties" line instead of
                        // throwing.
                        if (objectEntry.Value != null)
                        {
                            foreach (KeyValuePair<BacnetProperty, ObjectPropertyValue> propVal in objectEntry.Value)
                            {
                                text += "\t\tProperty: " + propVal.Key.ToString() + ", Value = " + propVal.Value.Type + "/" + (propVal.Value.Value != null ? propVal.Value.Value.ToString() : "null") + "\r\n";
                            }
                        }
                        else
                            text += "\t\tNo properties\r\n";
                    }
                }
            }
            catch (Exception excpt)
            {
                text += "\n/\\/\\/\\ Exception: " + excpt.Message + "\n";
            }
            return text;
        }
        #endregion --Overrides--

    }//~end class
}
