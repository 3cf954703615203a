using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Container for all BACnet property types for one BACnet object with them values
    /// </summary>
    public class BacnetObjectPropertyValue
    {
        /// <summary>
        /// Type of the Value
        /// </summary>
        public BacnetValueType Type;
        /// <summary>
        /// Value of the property, casting etc is up to the client
        /// </summary>
        public Object Value;

        /// <summary>
        /// Sets the property with type and value.
        /// </summary>
        /// <param name="type">Valuetype of the property</param>
        /// <param name="value">Value of the property</param>
        public BacnetObjectPropertyValue(BacnetValueType type, Object value)
        {
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Display in a ToString() manner
        /// </summary>
        public override string ToString()
        {
            // A null Value prints as "?" so the type part is still shown, e.g. "? / Null".
            return ((Value != null) ? Value.ToString() : "?") + " / " + Type.ToString();
        }
    }

    /// <summary>
    /// All requested objects from a device and it's description as a key
    /// </summary>
    public class BacnetObjectProperties : Dictionary<BacnetProperty, BacnetObjectPropertyValue>
    {
    }

    /// <summary>
    /// All requested objects from a device and it's description as a key
    /// </summary>
    public class BacnetDeviceObjectsProps : Dictionary<int, BacnetObjectProperties>
    {
    }

    /// <summary>
    /// All requested objects from all given devices and their objects in a Hashmap that represent their BacnetNetworkAdddress
    /// </summary>
    public class BacnetObjectsProperties : Dictionary<string, BacnetDeviceObjectsProps>
    {
        /// <summary>
        /// Devices are keyed by the address string, so two addresses with equal ToString text
        /// collide; Add throws on a duplicate key.
        /// </summary>
        public void AddDevice(BacnetNetworkAddress address, BacnetDeviceObjectsProps objects)
        {
            this.Add(address.ToString(), objects);
        }

        /// <summary>
        /// Looks up by the same string form used in AddDevice; an unknown address throws
        /// KeyNotFoundException.
        /// </summary>
        public BacnetDeviceObjectsProps this[BacnetNetworkAddress address]
        {
            get { return base[address.ToString()]; }
        }
    }
}
