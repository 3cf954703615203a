using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Some static helper functions that simplify some stuff that client developers might need and want independantly
    /// </summary>
    public class BacnetHelpers
    {
        /// <summary>
        /// Converts and safes a given Bacnet value by its type to a string
        /// </summary>
        /// <param name="obj">Property value that returns from a client request</param>
        /// <param name="errorText">What should be returned as the string if the object doesn't parse or doesn't exist</param>
        /// <returns>The string value of obj or errorText</returns>
        public static string SafeValue(object obj, string errorText)
        {
            return (obj != null) ? obj.ToString() : errorText;
        }

        /// <summary>
        /// Turns the object type an instance into an object Id
        /// </summary>
        /// <param name="objectType">The type of object</param>
        /// <param name="instance">Instance of object</param>
        /// <returns>Id that can be used for BacnetFullAddresses</returns>
        public static int GetObjectId(BacnetObject objectType, int instance)
        {
            // The id packs the type into the bits above 22 and keeps only the low 22 bits of the
            // instance, e.g. type 2, instance 5 gives 8388613; larger instances are cut off.
            return ((int)objectType << 22) | (instance & ((1 << 22) - 1));
        }

        /// <summary>
        /// Recursively finds all the BACnet objects inside a device and calls the callbackFunction for each found object
        /// </summary>
        /// <param name="client">The client that is to be used</param>
        /// <param name="device">The device that should be searched through</param>
        /// <param name="RootObject">The root of the object tree from which all objects should be found</param>
        /// <param name="PropertyId">The property id that contains the objects that stem from RootObject</param>
        /// <param name="path">(Optional) This is a bit odd, but let's you give the enumeration a string that is sent to callbackFunction as an argument</param>
        /// <param name="callbackFunction">A function that gets called for each object that is found</param>
        /// <param name="callbackFunction.client">BacnetClient that is used.</param>
        /// <param name="callbackFunction.device">BacnetDevice that is used as argument by EnumerateDeviceObjects()</param>
        /// <param name="callbackFunction.objectId">Id of the current recurring object</param>
        /// <param name="callbackFunction.path">path that EnumerateDeviceObjects() got as argument</param>
        /// <param name="callbackFunction.arg">arg that EnumerateDeviceObjects() got as argument</param>
        /// <param name="arg">(Optional) An object that will be sent as an argument to the callbackFunction</param>
        public static void EnumerateDeviceObjects(BacnetClient client, BacnetDevice device, int RootObject, int PropertyId, string path, BacnetEnumerateCallback callbackFunction, object arg)
        {
            EnumerateDeviceObjects(client, device, RootObject, PropertyId, path, callbackFunction, arg, new HashSet<int>());
        }

        private static void EnumerateDeviceObjects(BacnetClient client, BacnetDevice device, int RootObject, int PropertyId, string path, BacnetEnumerateCallback callbackFunction, object arg, HashSet<int> visited)
        {
            // An empty path falls back to the device name so nested paths start with it; a null
            // path is left as is.
            if (path == "")
                if (device.Name != "") path = device.Name;
            List<int> objects = new List<int>();
            if (GetObjectList(client, device, RootObject, (BacnetProperty)PropertyId, ref objects))
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    int objectId = objects[i];
                    // Reverses the packing in GetObjectId: the bits above 22 give the object type.
                    BacnetObject objectType = (BacnetObject)(objectId >> 22);
                    // The callback fires for every listed object before any recursion into it, so
                    // parents are reported before their children.
                    if (callbackFunction != null) callbackFunction(client, device, objectId, path, arg);
                    if (((objectType == BacnetObject.SiemensHiearchy) || (objectType == BacnetObject.SiemensBlock)) && visited.Add(objectId))
                    {
                        List<BacnetFullAddress> propertyIds = new List<BacnetFullAddress>();
                        propertyIds.Add(new BacnetFullAddress(device, objectId, BacnetProperty.ObjectName, BacnetValueType.Null, typeof(string), -1));
                        propertyIds.Add(new BacnetFullAddress(device, objectId, BacnetProperty.Description, BacnetValueType.Null, typeof(string), -1));
                        // Name and description are read together; the path uses the description,
                        // falling back to the name, then to an empty string.
                        List<Object> ret = client.ReadPropertyMultipleValue(propertyIds);
                        if (ret != null)
                        {
                            string _path = path + "." + SafeValue(ret[1], SafeValue(ret[0], ""));
                            // Recurses into each hierarchy or block object only once, tracked in
                            // visited.
                            EnumerateDeviceObjects(client, device, objectId, (int)BacnetProperty.PropSubordinateList, _path, callbackFunction, arg, visited);
                            if (objectType == BacnetObject.SiemensBlock)
                                EnumerateDeviceObjects(client, device, objectId, (int)BacnetProperty.PropHierarchicalParent, _path, callbackFunction, arg, visited);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Obtains the object list from RootObject
        /// </summary>
        /// <param name="client">BacnetClient that is used</param>
        /// <param name="device">BacnetDevice that is read from </param>
        /// <param name="rootObject">Root object instance that should contain </param>
        public static bool GetObjectList(BacnetClient client, BacnetDevice device, int rootObject, BacnetProperty propertyId, ref List<int> objects)
        {
            Object val = client.ReadPropertyValue(new BacnetFullAddress(device, rootObject, propertyId, BacnetValueType.Null, typeof(int), -1));
            if (val != null)
            {
                // The exact type is compared, so only a List<Object> of boxed ints or a single int
                // is accepted; any other type returns false with nothing added.
                if (val.GetType() == typeof(List<Object>))
                {
                    List<Object> l = (List<Object>)val;
                    for (int i = 0; i < l.Count; i++)
                        objects.Add((int)l[i]);
                    return true;
                }
                else if (val.GetType() == typeof(int))
                {
                    objects.Add((int)val);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads out the readable plain text name of an object on a device
        /// </summary>
        /// <remarks>
        /// It is required to use FilterObjectList (if present) first, because some devices send additionally
        /// network devices that might share the same instance number as our object - So if FilterObjectList is
        /// not applied, the return value might be something nasty from a network device... or junk.
        /// </remarks>
        /// <param name="device">BacnetDevice from which the information should be retrieved</param>
        /// <param name="ObjectId">Object Id that contains a description or name</param>
        /// <param name="name">true: read and return Object name, false: read and return Object description</param>
        /// <returns>readable name of object if available, empty string when not, null in case of an error (since strings are everything in BACnet)</returns>
        public static string GetObjectNameOrDescription(BacnetClient client, BacnetDevice Device, int ObjectId, bool name)
        {
            BacnetFullAddress bfa = new BacnetFullAddress();
            // Assign copies the device address into the request instead of sharing the device's
            // instance.
            bfa.NetworkAddress.Assign(Device.NetworkAddress);
            bfa.ObjectId = ObjectId;
            bfa.PropertyId = (name) ? BacnetProperty.ObjectName : BacnetProperty.Description;
            bfa.InterpretAs = typeof(string);
            // The result is cast straight to string, so a non-string value from the client throws
            // InvalidCastException.
            string Name = (string)client.ReadPropertyValue(bfa);
            return Name;
        }

        /// <summary>
        /// Reads out multiple properties of multiple devices in one go. It does that for every device connection by each address.
        /// </summary>
        /// <param name="client">BacnetClient with which that operation should be done</param>
        /// <param name="infos">BacnetFullAddress of each property to be received from the network</param>
        /// <returns>All objects that were requested grouped per BacnetNetworkAddress per ObjectId with their respective BacnetProperty s</returns>
        public static BacnetObjectsProperties ReadMultipleProperties(BacnetClient client, List<BacnetFullAddress> infos)
        {
            BacnetObjectsProperties res = new BacnetObjectsProperties();

            List<BacnetFullAddress> SortedInfosAll = new List<BacnetFullAddress>();
            // Works on a copy so the caller's list is not emptied by the grouping below.
            SortedInfosAll.AddRange(infos);
            List<BacnetFullAddress> SortedInfos = new List<BacnetFullAddress>();

            int i = 0;
            BacnetNetworkAddress netaddr = null;
            while (SortedInfosAll.Count > 0)
            {
                // we have to sort it, because ReadPropertyMultiple only works for objects in the same network!

                SortedInfos.Clear();
                i = 0;
                netaddr = null;

                // Takes the first remaining entry's address and moves every entry with an equal
                // address into SortedInfos; i is not advanced after a removal because the next
                // entry shifts into slot i.
                while (i < SortedInfosAll.Count)
                {
                    BacnetNetworkAddress cmp = SortedInfosAll[i].NetworkAddress;
                    if (netaddr != null && !cmp.Compare(netaddr)) i++;
                    else
                    {
                        SortedInfos.Add(SortedInfosAll[i]);
                        netaddr = SortedInfosAll[i].NetworkAddress;
                        SortedInfosAll.Remove(SortedInfosAll[i]);
                    }
                }
                // work through all properties

                if (SortedInfos.Count > 0)
                {
                    BacnetDeviceObjectsProps dev = new BacnetDeviceObjectsProps();
                    // The address is cloned so the stored key does not depend on the request
                    // entries afterwards.
                    BacnetNetworkAddress addr = Client.BacnetNetworkAddress.CloneAddress(SortedInfos[0].NetworkAddress);
                    int reqitems = SortedInfos.Count;

                    while (SortedInfos.Count > 0)
                    {
                        // Clamps the batch to what is left, e.g. 10 items with a batch of 8 read 8
                        // and then 2.
                        if (reqitems > SortedInfos.Count) reqitems = SortedInfos.Count;
                        // read next portion
                        List<BacnetValueType> RetBacnetTypes = new List<BacnetValueType>();
                        List<Object> ret = client.ReadPropertyMultipleValue(SortedInfos, 0, reqitems, ref RetBacnetTypes);
                        if (client.LastStatus == BacnetLastOperStatus.Abort)
                        {
                            // BACnet exception - we try to lower the number of asked values - and hope for the best
                            BacnetAbortReason aex = client.AbortReason;
                            // Only a segmentation abort with more than one item left halves the
                            // batch and retries the same items; e.g. 40 becomes 20, then 10. Other
                            // aborts fall through to the null check.
                            if (aex == BacnetAbortReason.SegmentationNotSupported && reqitems > 1)
                            {
                                reqitems /= 2;
                                continue; // just try again!
                            }
                        }

                        if (ret != null)
                        {
                            // Results are matched to requests by position, so ret and
                            // RetBacnetTypes must have at least reqitems entries in request order.
                            for (int y = 0; y < reqitems; y++)
                            {
                                // Adding the same property twice for one object throws, because
                                // Add rejects duplicate keys.
                                if (dev.ContainsKey(SortedInfos[y].ObjectId))
                                    dev[SortedInfos[y].ObjectId].Add(SortedInfos[y].PropertyId, new BacnetObjectPropertyValue(RetBacnetTypes[y], ret[y]));
                                else
                                {
                                    BacnetObjectProperties objprop = new BacnetObjectProperties();
                                    objprop.Add(SortedInfos[y].PropertyId, new BacnetObjectPropertyValue(RetBacnetTypes[y], ret[y]));
                                    dev.Add(SortedInfos[y].ObjectId, objprop);
                                }
                            }
                            // remove first elements ...
                            SortedInfos.RemoveRange(0, reqitems);
                        }
                        else
                            break;

                    }
                    // A failed read stops this address but still stores whatever was read before
                    // the failure.
                    if (dev != null)
                        res.AddDevice(addr, dev);
                }
            }

            return res;
        }

        /// <summary>
        /// Retrieves the entire ObjectTypeInstance -> ObjectName map that works as an easy lookup table for clients
        /// that use object names instead of ObjectIds and more complex structures.
        /// </summary>
        /// <param name="client">BacnetClient that is used for fetching the map</param>
        /// <param name="device">BacnetDevice whose map is fetched</param>
        /// <returns>A dictionary containing all available ObjectNames from a device, or null if this information can't be obtained.</returns>
        public static Dictionary<string, int> GetObjectNameMap(BacnetClient client, BacnetDevice device)
        {
            List<BacnetFullAddress> re = new List<BacnetFullAddress>();
            re.Add(new BacnetFullAddress(device, device.DeviceId, BacnetProperty.ObjectList, BacnetValueType.ObjId, typeof(int), -1));
            Object ret = client.ReadPropertyValue(re[0]);
            if (ret != null)
            {
                // Assumes the object list comes back as List<Object>; a single int would throw
                // InvalidCastException here.
                List<Object> objs = (List<Object>)ret;
                List<BacnetFullAddress> re1 = new List<BacnetFullAddress>();
                for (int i = 0; i < objs.Count; i++)
                {
                    re1.Add(new BacnetFullAddress(device, (int)objs[i], BacnetProperty.ObjectName, BacnetValueType.CharString, typeof(string), -1));
                }
                Object ret1 = client.ReadPropertyMultipleValue(re1);
                if (ret1 != null)
                {
                    Dictionary<string, int> map = new Dictionary<string, int>();
                    List<Object> name = (List<Object>)ret1;
                    for (int i = 0; i < name.Count; i++)
                        map.Add((string)name[i], (int)objs[i]);
                    return map;
                }
            }
            return null;
        }
    }
}
