/*
 * Static helpers for a BACnet client driver: packing and unpacking object identifiers, turning
 * unit codes into short symbols, and reading object lists and batches of properties from devices.
 * EnumerateDeviceObjects gets a device's list through GetObjectList and reports each id to a
 * callback. For Siemens_LaS hierarchy and block objects it also reads their name and description
 * through ReadMultipleProperties, adds one of them to a dotted path and recurses into the object's
 * members. ReadMultipleProperties groups requests by network address and sends them in batches.
 * Batch size depends on the device's segmentation and vendor, and shrinks or is dropped according
 * to the client's last status. The class holds no state of its own.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    public class Helpers
    {
        /// <summary>
        /// Returns errorText only when obj is null; any other value goes through ToString, which
        /// may give an empty string. EnumerateDeviceObjects nests two calls so that the name stands
        /// in for a null description.
        /// </summary>
        public static string SafeValue(object obj, string errorText)
        {
            if (obj == null)
            {
                return errorText;
            }
            return obj.ToString();
        }

        /// <summary>
        /// The object type sits in the upper bits and the instance in the low 22 bits, since
        /// 4194303 is 2^22 - 1. Example: type 2 and instance 5 give (2 &lt;&lt; 22) | 5 = 8388613.
        /// An instance above the mask loses its high bits.
        /// </summary>
        public static int GetObjectId(BacnetObject objectType, int instance)
        {
            return ((int)objectType << 22) | (instance & 4194303);
        }

        /// <summary>
        /// Keeps only the low 22 bits, so 8388613 gives 5. The type is recovered separately by
        /// shifting right 22, as EnumerateDeviceObjects does.
        /// </summary>
        public static int GetObjectInstance(int objectId)
        {
            return objectId & 4194303;
        }

        /// <summary>
        /// Only a few units get a symbol. NoUnitDefined gives an empty string, so no suffix is
        /// shown, and any other unit falls back to its enum member name.
        /// </summary>
        public static string ConvertUnit(BacnetUnit unit)
        {
            switch (unit)
            {
                case BacnetUnit.Hertz:
                    return "Hz";

                case BacnetUnit.Watts:
                    return "W";

                case BacnetUnit.Pascals:
                    return "Pa";

                case BacnetUnit.DegreesCelsius:
                    return "°C";

                case BacnetUnit.DegreesKelvin:
                    return "K";

                case BacnetUnit.Seconds:
                    return "s";

                case BacnetUnit.Percent:
                    return "%";

                case BacnetUnit.NoUnitDefined:
                    return "";

                default:
                    return unit.ToString();
            }
        }

        /// <summary>
        /// Reads the id list held in PropertyId of RootObject and calls callbackFunction once per
        /// id with the current path. For a Siemens_LaS device, each hierarchy or block object also
        /// gets a path segment and a recursive walk of its members. After that walk the callback
        /// receives id -1 with the parent path, marking the end of the object's subtree. If the
        /// list cannot be read, nothing is reported. deviceName is passed through unchanged at
        /// every depth.
        /// </summary>
        public static void EnumerateDeviceObjects(BacnetClient client, BacnetDevice device, int RootObject,
            BacnetProperty PropertyId, string deviceName, string path, BacnetEnumerateCallback callbackFunction,
            ExportNames exportNames, object arg)
        {
            // An empty path is seeded with the device name when the device has one; otherwise the
            // given path is kept, even if it is empty.
            if (path == "" && device.Name != "")
            {
                path = device.Name;
            }

            var objectIds = new List<int>();

            if (GetObjectList(client, device, RootObject, PropertyId, ref objectIds))
            {
                for (int i = 0; i < objectIds.Count; i++)
                {
                    int objId = objectIds[i];

                    // The inverse of GetObjectId's shift: the upper bits give the object type.
                    BacnetObject type = (BacnetObject)(objId >> 22);

                    if (callbackFunction != null)
                    {
                        callbackFunction(client, device, objId, deviceName, path, arg);
                    }

                    if (device.VendorId == VendorId.Siemens_LaS)
                    {
                        if (type == BacnetObject.SiemensHiearchy || type == BacnetObject.SiemensBlock)
                        {
                            var props = new List<BacnetFullAddress>();
                            // Array index -1 asks for the whole property value, unlike the 0 and
                            // 1..n indexes used for element reads in GetObjectList.
                            props.Add(new BacnetFullAddress(device, objId, BacnetProperty.ObjectName, BacnetValueType.Null, typeof(string), -1));
                            props.Add(new BacnetFullAddress(device, objId, BacnetProperty.Description, BacnetValueType.Null, typeof(string), -1));

                            // The result is keyed first by network address and then by object id,
                            // so the lookup below uses the address of the first request.
                            ObjectsProperties values = ReadMultipleProperties(client, props);

                            if (values != null)
                            {
                                ObjectProperties objProps = values[props[0].NetworkAddress][objId];
                                string newPath = "";

                                switch (exportNames)
                                {
                                    // Automatic prefers Description and uses ObjectName only when
                                    // the description value is null; an empty description stays
                                    // empty. Example: description null and name "AHU1" give path +
                                    // ".AHU1".
                                    case ExportNames.Automatic:
                                        newPath = path + "." + SafeValue(objProps[BacnetProperty.Description].Value, SafeValue(objProps[BacnetProperty.ObjectName].Value, ""));
                                        break;

                                    case ExportNames.Name:
                                        // "???" stands in for a null value, so the path still gets
                                        // a segment.
                                        newPath = path + "." + SafeValue(objProps[BacnetProperty.ObjectName].Value, "???");
                                        break;

                                    case ExportNames.Description:
                                        newPath = path + "." + SafeValue(objProps[BacnetProperty.Description].Value, "???");
                                        break;
                                }

                                // Recursing into the member list lets nested hierarchies extend
                                // newPath further.
                                EnumerateDeviceObjects(client, device, objId, BacnetProperty.SiemensLaS_BlockHeirarchyMembers,
                                    deviceName, newPath, callbackFunction, exportNames, arg);

                                if (type == BacnetObject.SiemensBlock)
                                {
                                    // Blocks also enumerate the ids held in the base type name
                                    // property, under the same newPath as their members.
                                    EnumerateDeviceObjects(client, device, objId, BacnetProperty.SiemensLaS_BaseTypeTypeName,
                                        deviceName, newPath, callbackFunction, exportNames, arg);
                                }
                            }

                            // This end marker is sent for every hierarchy or block object, even
                            // when its name and description could not be read.
                            if (callbackFunction != null)
                            {
                                callbackFunction(client, device, -1, deviceName, path, arg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends ids to objects without clearing it, and returns true on success. Devices that
        /// can transmit segmented replies get the whole array in one read. Other devices get a
        /// length read at index 0 and then one read per element 1..length, so no single reply has
        /// to carry the whole list.
        /// </summary>
        public static bool GetObjectList(BacnetClient client, BacnetDevice device, int rootObject,
          BacnetProperty propertyId, ref List<int> objects)
        {
            switch (device.Segmentation)
            {
                case BacnetSegmentation.Transmit:
                case BacnetSegmentation.Both:
                    object result = client.ReadPropertyValue(new BacnetFullAddress(device, rootObject, propertyId,
                        BacnetValueType.Null, typeof(int), -1));
                    if (result != null)
                    {
                        // The whole-array read gives a List<object> of ids, or a bare int for a
                        // single element. The type check is exact, so any other type leads to
                        // false.
                        if (result.GetType() == typeof(List<object>))
                        {
                            var ids = (List<object>)result;
                            for (int i = 0; i < ids.Count; i++)
                            {
                                // Each element is unboxed as int; an element of another boxed type
                                // throws InvalidCastException.
                                objects.Add((int)ids[i]);
                            }
                            return true;
                        }
                        else if (result.GetType() == typeof(int))
                        {
                            objects.Add((int)result);
                            return true;
                        }
                    }
                    // A null result or an unexpected type falls through to return false, with
                    // objects unchanged.
                    break;


                case BacnetSegmentation.Receive:
                case BacnetSegmentation.NoSegmentation:
                    {
                        // In BACnet, array index 0 returns the element count, not an element.
                        object lengthResult = client.ReadPropertyValue(new BacnetFullAddress(device, rootObject, propertyId,
                            BacnetValueType.Null, typeof(int), 0));

                        if ((lengthResult != null) && (lengthResult.GetType() == typeof(int)))
                        {
                            int length = (int)lengthResult;

                            BacnetFullAddress elementAddress = new BacnetFullAddress(device, rootObject, propertyId,
                                BacnetValueType.Null, typeof(int), 1);

                            for (int i = 1; i <= length; i++)
                            {
                                // The same address object is reused, and only its index changes
                                // between reads.
                                elementAddress.ArrayIndex = i;
                                object elementResult = client.ReadPropertyValue(elementAddress);

                                // Elements that fail to read or are not int are skipped silently,
                                // so the method still returns true with fewer ids. Example: length
                                // 3 where element 2 times out adds two ids.
                                if ((elementResult != null) && (elementResult.GetType() == typeof(int)))
                                {
                                    objects.Add((int)elementResult);
                                }
                            }

                            return true;
                        }
                        break;
                    }
            }
            // Reached for other segmentation values or a failed read; in either case objects has
            // not been changed.
            return false;
        }

        /// <summary>
        /// Copies the device's network address into a fresh address and reads ObjectName when name
        /// is true, otherwise Description. The result is cast to string, so null passes through and
        /// a non-string value throws.
        /// </summary>
        public static string GetObjectNameOrDescription(BacnetClient client, BacnetDevice Device, int ObjectId, bool name)
        {
            BacnetFullAddress infos = new BacnetFullAddress();
            infos.NetworkAddress.Assign(Device.NetworkAddress);
            infos.ObjectId = ObjectId;
            infos.PropertyId = name ? BacnetProperty.ObjectName : BacnetProperty.Description;
            infos.InterpretAs = typeof(string);

            string nameOrDescription = (string)client.ReadPropertyValue(infos);

            return nameOrDescription;
        }

        /// <summary>
        /// Works on a copy of the list, so the caller's list keeps its items. Each pass of the
        /// outer loop takes all remaining requests that share the first request's address. It reads
        /// them into one ObjectsPropertiesDevice and adds that to the result. Null is returned only
        /// for a reject that halving cannot cure, and it discards everything read so far.
        /// </summary>
        public static ObjectsProperties ReadMultipleProperties(BacnetClient client, List<BacnetFullAddress> infos)
        {
            ObjectsProperties result = new ObjectsProperties();

            var local_infos = new List<BacnetFullAddress>();
            local_infos.AddRange(infos);

            var pending_infos = new List<BacnetFullAddress>();
            BacnetNetworkAddress current_address = null;

            while (local_infos.Count > 0)
            {
                int start_index = 0;

                pending_infos.Clear();
                current_address = null;

                // A taken entry is removed, so start_index stays put and the next entry slides
                // into it; only non-matching entries advance the index. Example: addresses A, B,
                // A: the first pass takes both A entries and leaves B for the second pass.
                while ((local_infos.Count > 0) && (start_index < local_infos.Count))
                {
                    BacnetNetworkAddress addr = local_infos[start_index].NetworkAddress;

                    // current_address is set by the first entry taken in this pass, so the pass
                    // only takes requests that share that address.
                    if ((current_address != null) && (!addr.Compare(current_address)))
                    {
                        start_index++;
                        continue;
                    }

                    pending_infos.Add(local_infos[start_index]);
                    current_address = local_infos[start_index].NetworkAddress;
                    local_infos.Remove(local_infos[start_index]);
                }

                if (pending_infos.Count > 0)
                {
                    ObjectsPropertiesDevice props = new ObjectsPropertiesDevice();
                    // Cloned so that the key stored in the result is a separate object from the
                    // request's address.
                    BacnetNetworkAddress infos_addr = BacnetNetworkAddress.CloneAddress(pending_infos[0].NetworkAddress);

                    // count starts at the full group and is capped each round by the remaining
                    // requests. It is also capped at 50 for Honeywell or 100 otherwise when the
                    // device sends segmented replies, and set to 1 when it cannot. The first
                    // pending request's device decides.
                    int count = pending_infos.Count;

                    while (pending_infos.Count > 0)
                    {
                        if (count > pending_infos.Count)
                        {
                            count = pending_infos.Count;
                        }

                        if (pending_infos[0].Device.Segmentation == BacnetSegmentation.Transmit ||
                            pending_infos[0].Device.Segmentation == BacnetSegmentation.Both)
                        {
                            if (pending_infos[0].Device.VendorId == VendorId.Honeywell)
                            {
                                count = Math.Min(count, 50);
                            }
                            else
                            {
                                count = Math.Min(count, 100);
                            }
                        }
                        else
                        {
                            count = 1;
                        }

                        if (count > 1)
                        {
                            // On success the first count requests are removed; on failure they
                            // stay, and the status switch below chooses between retrying with a
                            // smaller count, dropping the address or returning null.
                            bool status = client.ReadPropertyMultipleValue(pending_infos, 0, count, ref props);

                            if (status)
                            {
                                pending_infos.RemoveRange(0, count);
                            }
                        }
                        else
                        {
                            // A single read always removes its request, even when the value is
                            // null. The value and its reported type are stored under the object id
                            // and property.
                            int objId = pending_infos[0].ObjectId;
                            BacnetProperty propId = pending_infos[0].PropertyId;
                            BacnetValueType type = BacnetValueType.Null;
                            object value = client.ReadPropertyValue(pending_infos[0], out type);

                            if (!props.ContainsKey(objId))
                            {
                                props.Add(objId, new ObjectProperties());
                            }

                            props[objId][propId] = new ObjectPropertyValue(type, value);

                            pending_infos.RemoveAt(0);
                        }

                        switch (client.LastStatus)
                        {
                            // A timeout discards the address's remaining requests, ending its
                            // inner loop; whatever was already read is still added to the result.
                            case BacnetLastOperStatus.Timeout:
                                if (pending_infos.Count > 0)
                                {
                                    int i = 0;
                                    while (i < local_infos.Count)
                                    {
                                        if (local_infos[i].NetworkAddress == pending_infos[0].NetworkAddress)
                                        {
                                            local_infos.RemoveAt(i);
                                        }
                                        else
                                        {
                                            i++;
                                        }
                                    }
                                    pending_infos.Clear();
                                }
                                break;

                            // SegmentationNotSupported halves the batch and retries the same
                            // requests, for example 100, 50, 25. Since count is only ever capped
                            // downward, the smaller size holds for the rest of this address. Other
                            // abort reasons drop the address's remaining requests.
                            case BacnetLastOperStatus.Abort:
                                switch (client.AbortReason)
                                {
                                    case BacnetAbortReason.SegmentationNotSupported:
                                        if (count > 1)
                                        {
                                            count = count / 2;
                                        }
                                        break;

                                    default:
                                        pending_infos.Clear();
                                        break;
                                }
                                break;

                            // BufferOverflow halves a batch the same way, but on a single read it
                            // abandons the whole call. Any other reject reason also returns null.
                            case BacnetLastOperStatus.Reject:
                                switch (client.RejectionReason)
                                {
                                    case BacnetRejectionReason.BufferOverflow:
                                        if (count > 1)
                                        {
                                            count = count / 2;
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                        break;

                                    default:
                                        return null;
                                }
                                break;
                        }
                    }

                    if (props != null)
                    {
                        // The device entry is added even when requests were dropped, so callers
                        // may find object ids or properties missing.
                        result.AddDevice(infos_addr, props);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the device's Object_List in one whole-array request whatever the segmentation,
        /// unlike GetObjectList. It then batch-reads every object's ObjectName and maps each name
        /// to its id. Returns null when the list read gives null or the batch read is rejected.
        /// </summary>
        public static Dictionary<string, int> GetObjectNameMap(BacnetClient client, BacnetDevice device)
        {
            BacnetFullAddress address = new BacnetFullAddress(device, device.DeviceId, BacnetProperty.ObjectList,
                BacnetValueType.ObjId, typeof(int), -1);

            object value = client.ReadPropertyValue(address);

            if (value != null)
            {
                var objects = (List<object>)value;
                List<BacnetFullAddress> props = new List<BacnetFullAddress>();

                for (int i = 0; i < objects.Count; i++)
                {
                    props.Add(new BacnetFullAddress(device, (int)objects[i], BacnetProperty.ObjectName,
                        BacnetValueType.CharString, typeof(string), -1));
                }

                ObjectsProperties result = ReadMultipleProperties(client, props);

                if (result != null)
                {
                    // All requests target one device, so the result holds a single address entry.
                    ObjectsPropertiesDevice deviceObjects = result[props[0].NetworkAddress];
                    Dictionary<string, int> nameMap = new Dictionary<string, int>();

                    for (int i = 0; i < objects.Count; i++)
                    {
                        int objId = (int)objects[i];
                        // Objects missing from the reply, for example after a timeout or abort
                        // dropped their requests, and objects with a null name are left out of the
                        // map.
                        if (!deviceObjects.ContainsKey(objId))
                        {
                            continue;
                        }
                        string name = (string)deviceObjects[objId][BacnetProperty.ObjectName].Value;
                        if (name == null)
                        {
                            continue;
                        }
                        // Two objects with the same name make Add throw ArgumentException.
                        nameMap.Add(name, objId);
                    }

                    return nameMap;
                }
            }

            return null;
        }
    }
}
