/*
 * Imports a delimited text file of Modbus data points and builds device, group, data point and
 * couple items under a channel of the solution document. The task entry reads the file into a
 * station image keyed by station number. For each station it then packs points into contiguous
 * blocks per device address and function code, and creates the items on the UI context. The column
 * header must parse without errors before any data line is used. A group item must exist before
 * its data points are created, because CreateDataPoint reads the group's type and name.
 * GeneratePoints overwrites AddedDevices on the shared parameters object each time, so the task
 * entry gathers them across stations.
 */
#region Using directives

using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using System.IO;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Modbus
{
    /// <summary>
    /// Stateless apart from the cached document factory; every member is static and is reached
    /// through the task method registered under ImportDeviceDefinitionBundleKey.
    /// </summary>
    public static class ImportDeviceDefinitionTask
    {
        #region Public definitions

        /// <summary>
        /// The same key string serves as both the bundle's localizable id and its key, and it
        /// matches the Task attribute on ImportDeviceDefinition, which binds that method to this
        /// bundle.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<ImportDeviceDefinitionParams>> Bundle =
    new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<ImportDeviceDefinitionParams>>(
        /*__LOCID__*/ImportDeviceDefinitionBundleKey, ImportDeviceDefinitionBundleKey);
        /// <summary>
        /// Shared by the bundle definition above and the Task attribute below; changing it in one
        /// place alone would leave the task method unattached to its bundle.
        /// </summary>
        public const string ImportDeviceDefinitionBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ImportDeviceDefinition";

        /// <summary>
        /// Read once from Factory.Current when the class is initialized, then reused by every
        /// Create helper to build document items by kind name.
        /// </summary>
        private static RALROVO.ApplicationModel.Infrastructure.Document.Factory m_Factory = RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current;

        /// <summary>
        /// Maps each of + - / * : ( ) to an underscore and leaves every other character unchanged,
        /// e.g. "Temp-1(A)" becomes "Temp_1_A_".
        /// </summary>
        private static string FixName(string input)
        {
            input = input.Replace('+', '_');
            input = input.Replace('-', '_');
            input = input.Replace('/', '_');
            input = input.Replace('*', '_');
            input = input.Replace(':', '_');
            input = input.Replace('(', '_');
            input = input.Replace(')', '_');
            return input;
        }
        #endregion

        /// <summary>
        /// Orders points by starting element only; points with the same element compare equal, and
        /// List.Sort is not stable, so their relative order after sorting is not fixed.
        /// </summary>
        private static int CompareModbusPoints(ModbusPoint v1, ModbusPoint v2)
        {
            if (v1.HwAddress.Element == v2.HwAddress.Element) return 0;
            if (v1.HwAddress.Element > v2.HwAddress.Element) return 1;
            return -1;
        }

        /// <summary>
        /// Returns, per device address, the list of register blocks to poll. Groups built from
        /// different function codes for the same address end up in the same list. Each group still
        /// holds points of a single function code, because grouping runs inside the function-code
        /// loop.
        /// </summary>
        private static Dictionary<byte, List<ModbusPointsGroup>> ProcessDatapoints(ModbusMap dataPoints, ImportDeviceDefinitionParams importParam)
        {
            Dictionary<byte, List<ModbusPointsGroup>> result = new Dictionary<byte, List<ModbusPointsGroup>>();
            foreach (var functionCode in dataPoints.Registers.Keys)
            {
                List<ModbusPoint> mergedList = dataPoints.Registers[functionCode];
                // Sorts the list held inside the station image in place; the contiguity test below
                // depends on ascending element order.
                mergedList.Sort(CompareModbusPoints);

                // Splits the sorted points by station number. Appending in sorted order keeps each
                // station's sublist sorted as well.
                Dictionary<byte, List<ModbusPoint>>  decomposition = new Dictionary<byte, List<ModbusPoint>>();
                for (int i = 0; i < mergedList.Count; i++)
                {
                    if (!decomposition.ContainsKey(mergedList[i].HwAddress.StationNumber))
                    {
                        decomposition.Add(mergedList[i].HwAddress.StationNumber, new List<ModbusPoint> { mergedList[i] });
                    }
                    else
                    {
                        decomposition[mergedList[i].HwAddress.StationNumber].Add(mergedList[i]);
                    }
                }

                // Groups built for this function code only; they are folded into result at the end
                // of the iteration.
                Dictionary<byte, List<ModbusPointsGroup>> structure = new Dictionary<byte, List<ModbusPointsGroup>>();

                foreach (var decompositionItem in decomposition)
                {
                    byte deviceId = decompositionItem.Key;
                    structure.Add(deviceId, new List<ModbusPointsGroup>());
                    var points = decompositionItem.Value;
                    // The count check is always true, since a station entry is only created
                    // together with its first point.
                    if(points.Count >= 1)
                    {
                        List<ModbusPoint> list = new List<ModbusPoint>();
                        structure[deviceId].Add(new ModbusPointsGroup() { StartAddress = points[0].HwAddress.Element, ElementCount = points[0].HwAddress.Count, Points = list });
                        list.Add(points[0]);
                        for (int i = 1; i < points.Count; i++)
                        {
                            // A point extends the current block only if it starts right after the
                            // previous point's last address, e.g. previous last 11 and next
                            // element 12. A point at element 14 opens a new block, as does any
                            // point once the block's ElementCount reaches MaxElementCount.
                            if (points[i].HwAddress.Element == points[i-1].LastAddress+1 
                                && structure[deviceId][structure[deviceId].Count-1].ElementCount < importParam.MaxElementCount)
                            {
                                // Only LastAddress is advanced here; StartAddress stays at the
                                // first point's element, and CreateDataPoint later derives offsets
                                // from it.
                                structure[deviceId][structure[deviceId].Count - 1].LastAddress = points[i].LastAddress;
                                structure[deviceId][structure[deviceId].Count - 1].Points.Add(points[i]);
                            }
                            else
                            {
                                // The new block starts at this point's element and its own count,
                                // mirroring how the first block is seeded above.
                                list = new List<ModbusPoint>();
                                structure[deviceId].Add(new ModbusPointsGroup() { StartAddress = points[i].HwAddress.Element, ElementCount = points[i].HwAddress.Count, Points = list });
                                list.Add(points[i]);
                            }
                        }
                    }
                }
                // Optional second pass that joins neighbouring blocks across unused addresses,
                // trading wasted registers for fewer requests.
                if (importParam.MergeOverEmptySpace)
                {
                    foreach (var clusterItem in structure)
                    {
                        var cluster = clusterItem.Value;

                        // Relaxes the fill threshold geometrically with integer maths, e.g.
                        // starting at 60 gives passes at 60, 45, 33, 24 and 18, then 13 stops the
                        // loop. A starting value below 15 runs no pass.
                        for (int mergeThreshold = importParam.MergePercentThreshold; mergeThreshold >= 15; mergeThreshold = mergeThreshold * 3 / 4)
                        {
                            int i = 0;
                            // Index i is only advanced when no merge happens, so a freshly merged
                            // block is tested again against its new right neighbour.
                            while (i < cluster.Count - 1)
                            {
                                // Span from this block's start to the next block's end, gap
                                // included, e.g. start 0 and next last 9 gives 10.
                                int newElementCount = cluster[i + 1].LastAddress - cluster[i].StartAddress + 1;
                                // Merges when the span stays under MaxElementCount and the used
                                // share meets the threshold. For example, 4 + 4 used elements over
                                // a span of 10 gives 80 percent, which passes at 60.
                                if (newElementCount < importParam.MaxElementCount && ((100 * (cluster[i].UsedElements + cluster[i + 1].UsedElements)) / newElementCount) >= mergeThreshold)
                                {
                                    // The merged block keeps its StartAddress, so points taken
                                    // over from the right neighbour get larger offsets rather than
                                    // new ones.
                                    cluster[i].LastAddress = cluster[i + 1].LastAddress;
                                    cluster[i].Points.AddRange(cluster[i + 1].Points);
                                    cluster.RemoveAt(i + 1);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                    }
                }
                // Folds this function code's blocks into the overall result, appending when the
                // device address was already seen for another function code.
                foreach(var resultValue in structure)
                {
                    if (result.ContainsKey(resultValue.Key))
                    {
                        result[resultValue.Key].AddRange(resultValue.Value);
                    }
                    else
                    {
                        result.Add(resultValue.Key, resultValue.Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the cell at the header-mapped position. The default is returned when the column
        /// is absent from the header, the row has fewer cells, or the cell is exactly empty.
        /// Whitespace is not trimmed, so " " is returned as-is.
        /// </summary>
        static string GetField(Dictionary<ImportDeviceColumn, int> fileMap, ImportDeviceColumn field, string[] values, string defaultValue)
        {
            if (fileMap.ContainsKey(field))
            {
                int pos = fileMap[field];
                if (pos < values.Length)
                {
                    // An empty cell counts as missing, so e.g. an empty K cell yields "1" rather
                    // than failing conversion.
                    return values[pos] == "" ? defaultValue : values[pos];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Always assigns a new station and error list before reading, so both outs are non-null
        /// whenever the method returns normally. Header problems end the read early. Row problems
        /// are collected and reading continues, except for the integer conversions outside the try,
        /// whose exceptions leave the method.
        /// </summary>
        private static void LoadStationImage(string filename, System.Text.Encoding fileEncoding, char delimiter, out ModbusStation station, out  List<string> errors)
        {
            station = new ModbusStation();
            errors = new List<string>();
           
            // Decodes with the caller's encoding; the using block disposes the reader even when a
            // conversion throws.
            using (StreamReader r = new StreamReader(filename, fileEncoding))
            {
                // The first non-empty line is taken as the header whether or not it starts with
                // "#".
                bool isHeadLine = true;
                Dictionary<ImportDeviceColumn, int> fileMap = new Dictionary<ImportDeviceColumn, int>();
                char[] splitChar = new char[] { delimiter };
                // Zero-based count of every physical line, header and blank ones included, so the
                // line numbers in messages start at 0.
                int lineCnt = 0;
                while (!r.EndOfStream)
                {
                    string line = r.ReadLine();

                    // Only exactly empty lines are skipped; a whitespace-only line is parsed as a
                    // header or data row.
                    if (line != "")
                    {
                        if(!isHeadLine)
                        { 
                            // Data lines starting with "#" are comments and produce no point.
                            if (!line.StartsWith("#"))
                            {
                                // Plain split on the delimiter, so quoted cells containing the
                                // delimiter are not supported and shift later columns.
                                string[] values = line.Split(splitChar);
                                string name = GetField(fileMap, ImportDeviceColumn.Name, values, "");
                                if (name == "")
                                {
                                    // The row is still imported after this error, but the error
                                    // list stops the task before any item is created.
                                    errors.Add(SH.Format( GT._("Empty data point name found on line {0}"), lineCnt));
                                }

                                double multiply = 1;
                                double addition = 0;

                                try
                                {
                                    // XmlConvert parses with invariant rules, so decimals need a
                                    // dot, e.g. "0.5", whatever the user's locale.
                                    multiply = System.Xml.XmlConvert.ToDouble(GetField(fileMap, ImportDeviceColumn.K, values, "1"));
                                    addition = System.Xml.XmlConvert.ToDouble(GetField(fileMap, ImportDeviceColumn.Q, values, "0"));

                                    // A non-empty X1 switches to two-point scaling and overrides K
                                    // and Q.
                                    if (GetField(fileMap, ImportDeviceColumn.X1, values, "") != "")
                                    {
                                        double x1 = System.Xml.XmlConvert.ToDouble(GetField(fileMap, ImportDeviceColumn.X1, values, "0"));
                                        double x2 = System.Xml.XmlConvert.ToDouble(GetField(fileMap, ImportDeviceColumn.X2, values, "1"));
                                        double y1 = System.Xml.XmlConvert.ToDouble(GetField(fileMap, ImportDeviceColumn.Y1, values, "0"));
                                        double y2 = System.Xml.XmlConvert.ToDouble(GetField(fileMap, ImportDeviceColumn.Y2, values, "1"));

                                        // Slope from the two points, e.g. X1=0, X2=10, Y1=0,
                                        // Y2=100 gives multiply 10 and addition 0.
                                        multiply = (y2 - y1) / (x2 - x1);
                                        addition = y1;
                                    }
                                }
                                catch(Exception)
                                {
                                    // If only a later conversion failed, values parsed before it
                                    // (such as K) are kept.
                                    errors.Add(SH.Format(GT._("Invalid transformation definition for data point {0}"), name));
                                }
                                bool dontGenerateReadMapping = false;

                                // Parsed outside the try, so a non-numeric station number throws
                                // out of this method into the task's catch. This int keys the
                                // station's channel map. When the column is absent, the key is 0
                                // while the address below defaults to 1.
                                int stationNumber = System.Xml.XmlConvert.ToInt32(GetField(fileMap, ImportDeviceColumn.StationNumber, values, "0"));

                                if (!station.Channels.ContainsKey(stationNumber)) station.Channels.Add(stationNumber, new ModbusMap());

                                string writable = GetField(fileMap, ImportDeviceColumn.Writable, values, "");
                                // Any text other than "0" or empty marks the point writable, e.g.
                                // "1" or "yes".
                                bool writableBool = writable != "0" && writable != "";

                                string funcStr = GetField(fileMap, ImportDeviceColumn.Function, values, "ReadHoldingRegister");
                                ModbusElement func = ModbusElement.HoldingRegister;
                                // Case-insensitive; Enum.TryParse also accepts numeric strings and
                                // sets func to the enum's default value on failure.
                                if(!Enum.TryParse<ModbusElement>(funcStr, true, out func))
                                {
                                    errors.Add(SH.Format(GT._("Invalid function {0} for data point {1}"), funcStr, name));
                                }
                                string stTypeStr = GetField(fileMap, ImportDeviceColumn.StType, values, "Int");
                                ElementaryType.Kind stTypeKind = ElementaryType.Kind.INT;
                                ElementaryType type = ElementaryType.Int;
                                // On failure type stays ElementaryType.Int, but the recorded error
                                // stops the import anyway.
                                if (!Enum.TryParse<ElementaryType.Kind>(stTypeStr, true, out stTypeKind))
                                {
                                    errors.Add(SH.Format(GT._("Invalid ST type {0} for data point {1}"), stTypeStr, name));
                                }
                                else
                                {
                                    type = ElementaryType.GetType(stTypeKind);
                                }

                                // Element, Count and ByteOrder also convert outside the try, so
                                // malformed numbers there throw rather than add an error. A
                                // missing Count cell becomes "0" and is caught by the range check
                                // below.
                                ModbusHWAddress hwAddress = new ModbusHWAddress()
                                {
                                    StationNumber = System.Xml.XmlConvert.ToByte(GetField(fileMap, ImportDeviceColumn.StationNumber, values, "1")),
                                    Element = System.Xml.XmlConvert.ToUInt16(GetField(fileMap, ImportDeviceColumn.Element, values, "0")),
                                    Count = System.Xml.XmlConvert.ToUInt16(GetField(fileMap, ImportDeviceColumn.Count, values, "0")),
                                    Function = func,
                                    StType = type,
                                    ByteOrder = System.Xml.XmlConvert.ToInt32(GetField(fileMap, ImportDeviceColumn.ByteOrder, values, "0"))
                                };
                                // A point may span 1 to 8 elements; anything else is reported but
                                // still stored.
                                if (hwAddress.Count < 1 || hwAddress.Count > 8)
                                {
                                    errors.Add(SH.Format(GT._("Invalid count {0} for data point {1}"), hwAddress.Count, name));
                                }

                                // Points are bucketed per function code, which ProcessDatapoints
                                // later walks key by key.
                                if (!station.Channels[stationNumber].Registers.ContainsKey(hwAddress.Function)) station.Channels[stationNumber].Registers.Add(hwAddress.Function, new List<ModbusPoint>());
                                station.Channels[stationNumber].Registers[hwAddress.Function].Add(new ModbusPoint()
                                {
                                    Name = FixName(name),
                                    HwAddress = hwAddress,
                                    Writable = writableBool,
                                    DontGenerateReadMapping = dontGenerateReadMapping,
                                    Multiply = multiply,
                                    Addition = addition
                                    });
                            }
                        }
                        else
                        {
                            // Each header cell is matched case-insensitively to a column name and
                            // mapped to its zero-based position.
                            string[] values = line.Split(splitChar);
                            for (int i = 0; i < values.Length; i++)
                            {
                                ImportDeviceColumn col;
                                if(Enum.TryParse<ImportDeviceColumn>(values[i], true, out col))
                                { 
                                    // A column named twice makes Dictionary.Add throw, ending the
                                    // whole read through the task's catch.
                                    fileMap.Add(col, i);
                                }
                                else
                                {
                                    errors.Add(SH.Format(GT._("Unknown column name {0} in header"), values[i]));
                                }
                            }

                            // Name, Element, Count, Function and StType are required; the other
                            // columns fall back to GetField defaults.
                            if(!fileMap.ContainsKey(ImportDeviceColumn.Name))
                            {
                                errors.Add(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Name));
                            }
                            if (!fileMap.ContainsKey(ImportDeviceColumn.Element))
                            {
                                errors.Add(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Element));
                            }
                            if (!fileMap.ContainsKey(ImportDeviceColumn.Count))
                            {
                                errors.Add(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Count));
                            }
                            if (!fileMap.ContainsKey(ImportDeviceColumn.Function))
                            {
                                errors.Add(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Function));
                            }
                            if (!fileMap.ContainsKey(ImportDeviceColumn.StType))
                            {
                                errors.Add(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.StType));
                            }
                            // Any header error ends reading here, so data rows are never parsed
                            // against a partial column map.
                            if (errors.Count > 0) return;
                            isHeadLine = false;
                        }
                    }
                    lineCnt++;
                }
                r.Close();
            }
        }

        /// <summary>
        /// Creates a device item under the channel with a name that does not clash with siblings,
        /// stores the Modbus device address in its parameters and attaches it. Any exception inside
        /// the UI call yields null.
        /// </summary>
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item CreateDevice(RALROVO.ApplicationModel.Infrastructure.Document.Item channel, string deviceName, byte deviceAddress)
        {
            RALROVO.ApplicationModel.Infrastructure.Document.Item dev = null;

            // dev is read right after Send returns, so this relies on Send running the delegate
            // before it returns.
            GlobalContext.UIContext.Send(state =>
            {
                try
                {
                    dev = m_Factory.Create("device", RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty, deviceName) as RALROVO.ApplicationModel.Infrastructure.Document.Item;
                    // Renaming after creation is needed because the requested name may already
                    // exist under the channel.
                    string deviceNameApprovedName = SolutionRules.DetermineNonCollidingNewName(dev, channel, deviceName);
                    dev.SetName(deviceNameApprovedName);

                    RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusDeviceParameters devParams = new RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusDeviceParameters();
                    RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusDeviceParameters.DeviceAddressProperty.Set(devParams, deviceAddress);
                    dev.Set<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceParameters>(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceProperties.DeviceParameters, devParams);
                    channel.Children.Add(dev);
                }
                catch (Exception)
                {
                    dev = null;
                }
            },null);

            return dev;
        }

        /// <summary>
        /// Builds a polling group item under the device. Without a point it covers the whole block
        /// (StartAddress and ElementCount); with a point it covers only that point's element and
        /// count. Returns null on any exception.
        /// </summary>
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item CreateGroup(RALROVO.ApplicationModel.Infrastructure.Document.Item device, string groupName, ModbusPointsGroup group, GroupTypeEnum groupType, ModbusPoint point = null)
        {
            RALROVO.ApplicationModel.Infrastructure.Document.Item grp = null;

            GlobalContext.UIContext.Send(state =>
            {
                try
                {
                    grp = m_Factory.Create("group", RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty, groupName) as RALROVO.ApplicationModel.Infrastructure.Document.Item;
                    string dataPointNameApprovedName = SolutionRules.DetermineNonCollidingNewName(grp, device, groupName);
                    grp.SetName(dataPointNameApprovedName);

                    ModbusGroupParameters groupParams = new ModbusGroupParameters();

                    // A write group is always created for a single point, so its starting register
                    // is that point's element.
                    ModbusGroupParameters.StartingRegisterProperty.Set(groupParams, (uint)(point != null ? point.HwAddress.Element  : group.StartAddress) );
                    ModbusGroupParameters.ElementQuantityProperty.Set(groupParams, point != null ? point.HwAddress.Count : group.ElementCount );

                    // All points in a block share one function code, so the first point stands for
                    // the group.
                    ModbusElement funcType = point != null ? point.HwAddress.Function : group.Points[0].HwAddress.Function;

                    // Read groups map each element kind to its read function code.
                    if (groupType == GroupTypeEnum.ReadOnly)
                    {
                        switch (funcType)
                        {
                            case ModbusElement.Coil: ModbusGroupParameters.ModbusFunctionProperty.Set(groupParams, ModbusFunctionCodeEnum.ReadCoils); break;
                            case ModbusElement.DiscreteInput: ModbusGroupParameters.ModbusFunctionProperty.Set(groupParams, ModbusFunctionCodeEnum.ReadDiscreteInputs); break;
                            case ModbusElement.HoldingRegister: ModbusGroupParameters.ModbusFunctionProperty.Set(groupParams, ModbusFunctionCodeEnum.ReadHoldingRegisters); break;
                            case ModbusElement.InputRegister: ModbusGroupParameters.ModbusFunctionProperty.Set(groupParams, ModbusFunctionCodeEnum.ReadInputRegister); break;
                        }
                    }
                    else
                    {
                        // Write groups set a function only for holding registers and coils; for
                        // other kinds the property keeps its constructed value.
                        switch (funcType)
                        {
                            case ModbusElement.HoldingRegister: ModbusGroupParameters.ModbusFunctionProperty.Set(groupParams, ModbusFunctionCodeEnum.WriteMultipleRegisters); break;
                            case ModbusElement.Coil: ModbusGroupParameters.ModbusFunctionProperty.Set(groupParams, ModbusFunctionCodeEnum.WriteMultipleCoils); break;
                        }
                    }

                    // Only write-only groups send changes only.
                    GroupParameters.ChangesOnlyProperty.Set(groupParams, groupType == GroupTypeEnum.WriteOnly);


                    grp.Set<GroupTypeEnum>(DataPointProperties.GroupTypeProperty, groupType);
                    grp.Set<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.GroupParameters>(DataPointProperties.GroupParameters, groupParams);
                    device.Children.Add(grp);
                }
                catch (Exception)
                {
                    grp = null;
                }
            },null);

            return grp;
        }

        /// <summary>
        /// Creates one data point under the device and binds it to group by name and weak
        /// reference. Byte and bit offsets come from the point's position within pointsGroup, and a
        /// linear transform is added when scaling is not identity. Returns null on any exception.
        /// </summary>
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item CreateDataPoint(RALROVO.ApplicationModel.Infrastructure.Document.Item device, RALROVO.ApplicationModel.Infrastructure.Document.Item group, string dataPointName, ModbusPointsGroup pointsGroup, ModbusPoint point)
        {
            RALROVO.ApplicationModel.Infrastructure.Document.Item dp = null;

            GlobalContext.UIContext.Send(state =>
                {
                    try
                    {
                        // Read or write direction is taken from the group's stored type, so the
                        // group must already carry it.
                        bool write = DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.WriteOnly;

                        // Names get a direction suffix when both directions exist, e.g. a writable
                        // "Temp" yields "Temp_read" and "Temp_write", and CreateCouple later takes
                        // plain "Temp".
                        string dataPointNameRawName = dataPointName + (write ? "_write" : "");
                        if (!write && point.Writable) dataPointNameRawName += "_read";
                    
                        dp = m_Factory.Create("datapoint", RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty, dataPointNameRawName) as RALROVO.ApplicationModel.Infrastructure.Document.Item;
                        string dataPointNameApprovedName = SolutionRules.DetermineNonCollidingNewName(dp, device, dataPointNameRawName);
                        dp.SetName(dataPointNameApprovedName);
                        // The data point is a child of the device, not of the group; the group
                        // link is carried by the properties set below.
                        device.Children.Add(dp);

                        RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusDataPointParameters dpParams = new RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusDataPointParameters();

                        ElementaryType type = point.HwAddress.StType;

                        // A write group holds only this point, so its offset is 0. In a read
                        // group, booleans use a byte index of the element distance divided by 8,
                        // and other types use 2 bytes per register. For example, element 21 in a
                        // block starting at 10 gives byte 1 as a boolean, or byte 22 otherwise.
                        int dataOffset = write ? 0 : type == ElementaryType.Bool ? ((point.HwAddress.Element - pointsGroup.StartAddress) >> 3) : ((point.HwAddress.Element - pointsGroup.StartAddress) * 2);
                        // Completes the boolean position: distance 11 gives bit 3 within byte 1.
                        int bitOffset = !write && type == ElementaryType.Bool ? ((point.HwAddress.Element - pointsGroup.StartAddress) & 0x7) : 0;
                        // The type size is divided by 8 to get a byte count; Math.Max keeps it at
                        // least 1 when that rounds to 0.
                        int bytesToUse = Math.Max(1, BackendHelpers.GetTypeSize(type) / 8);
                        // A zero ByteOrder column picks a default pattern by byte count (above 4,
                        // above 2, above 1, otherwise 1); any non-zero value from the file is used
                        // unchanged.
                        int byteOrder = point.HwAddress.ByteOrder == 0 ? bytesToUse > 4 ? 78563412 : bytesToUse > 2 ? 3412 : bytesToUse > 1 ? 12 : 1 : point.HwAddress.ByteOrder;

                        ModbusDataPointParameters.DataOffsetProperty.Set(dpParams, (ushort) dataOffset);
                        ModbusDataPointParameters.BitOffsetProperty.Set(dpParams, (byte) bitOffset);
                        ModbusDataPointParameters.ByteCountProperty.Set(dpParams, (ushort) bytesToUse);
                        ModbusDataPointParameters.ByteOrderProperty.Set(dpParams, byteOrder);

                        if (write)
                        {
                            // Write points also record their own byte count as the gap between
                            // written values.
                            ModbusDataPointParameters.WriteOffsetGapProperty.Set(dpParams, (ushort) bytesToUse);
                        }

                        dp.Set<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointParameters>(DataPointProperties.DataPointParameters, dpParams);

                        // Identity scaling (multiply 1, addition 0) gets no transform at all.
                        if (point.Multiply != 1 || point.Addition != 0)
                        {
                            // Formats k and q with the invariant culture, e.g. 0.5 becomes "0.5",
                            // matching how the file values were parsed.
                            TransformParameters transform = new TransformParameters(LibraryElementReference.Create("$lib$.$core$.$v1_0$.$linear$"),
                                new[]
                                {
                                new ArgumentDefinition() { Name = CanonicalIdentifier.Create("k"), Value = point.Multiply.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                                new ArgumentDefinition() { Name = CanonicalIdentifier.Create("q"), Value = point.Addition.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                                }
                                );
                            DataPointProperties.TransformParametersProperty.Set(dp, transform);
                        }

                        // This note is written to the parameters object, while the item's own note
                        // is cleared further down.
                        RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NoteProperty.Set(dpParams, SH.Format(GT._("Element: {0}"), point.HwAddress.Element));
                        dp.Set<LibraryElementReference>(DataPointProperties.TypeProperty, LibraryElementReference.Create(type));
                        dp.Set<IOBinaryParsingBaseParameters.VariableType>(DataPointProperties.CommValueTypeProperty, type == RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Bool ? IOBinaryParsingBaseParameters.VariableType.Bit : IOBinaryParsingBaseParameters.VariableType.BuiltIn);
                        dp.Set<string>(DataPointProperties.GroupProperty, group.GetName());
                        dp.Set<GroupTypeEnum>(DataPointProperties.GroupTypeProperty, DataPointProperties.GroupTypeProperty.Get(group));
                        // A weak key lets the data point refer to its group item without holding
                        // it strongly.
                        DataPointProperties.GroupReferenceProperty.Set(dp, DefferedExtensions.AsWeakKey<object>(group));
                        dp.Set<string>(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NoteProperty, "");
                    }
                    catch (Exception)
                    {
                        dp = null;
                    }
                },null);

            return dp;
        }


        /// <summary>
        /// Creates a couple item that pairs a read and a write data point by name and weak
        /// reference. The couple takes its communication type, data type and transform from the
        /// read point. Returns null on any exception, including a null read or write item.
        /// </summary>
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item CreateCouple(RALROVO.ApplicationModel.Infrastructure.Document.Item device, RALROVO.ApplicationModel.Infrastructure.Document.Item read, RALROVO.ApplicationModel.Infrastructure.Document.Item write, string coupleName)
        {
            RALROVO.ApplicationModel.Infrastructure.Document.Item dp = null;

            GlobalContext.UIContext.Send(state =>
            {
                try
                {
                    dp = m_Factory.Create("dpcouple", RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty, coupleName) as RALROVO.ApplicationModel.Infrastructure.Document.Item;
                    string dataPointNameApprovedName = SolutionRules.DetermineNonCollidingNewName(dp, device, coupleName);
                    dp.SetName(dataPointNameApprovedName);
                    device.Children.Add(dp);

                    // Names are stored alongside the weak keys so the pairing stays readable by
                    // name.
                    DataPointCoupleProperties.ReadDataPointName.Set(dp, read.GetName());
                    DataPointCoupleProperties.ReadDataPoint.Set(dp, DefferedExtensions.AsWeakKey(read));
                    DataPointCoupleProperties.WriteDataPointName.Set(dp, write.GetName());
                    DataPointCoupleProperties.WriteDataPoint.Set(dp, DefferedExtensions.AsWeakKey(write));

                    // Copying from the read point keeps the couple's value type and scaling in
                    // line with what is polled.
                    DataPointProperties.CommValueTypeProperty.Set(dp, DataPointProperties.CommValueTypeProperty.Get(read));
                    DataPointProperties.TypeProperty.Set(dp, DataPointProperties.TypeProperty.Get(read));
                    DataPointProperties.TransformParametersProperty.Set(dp, DataPointProperties.TransformParametersProperty.Get(read));
                    dp.Set<string>(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NoteProperty, "");
                }
                catch (Exception)
                {
                    dp = null;
                }
            },null);

            return dp;
        }

        /// <summary>
        /// Turns the packed structure into document items: one device per address, one read group
        /// per non-empty block, a data point per point, and for writable points an extra write
        /// group, write data point and couple. The host and port arguments are not read here.
        /// </summary>
        private static void GeneratePoints(ImportDeviceDefinitionParams importDeviceDefinitionParams, string host, int port, Dictionary<byte, List<ModbusPointsGroup>> structure)
        {
            List<RALROVO.ApplicationModel.Infrastructure.Document.Item> addedChildren = new List<RALROVO.ApplicationModel.Infrastructure.Document.Item>();

            foreach (var structureEntry in structure)
            {
                byte deviceAddress = structureEntry.Key;
                List<ModbusPointsGroup> groups = structureEntry.Value;
                // Devices are named after their address, e.g. "device_3"; CreateDevice adjusts the
                // name if it clashes.
                RALROVO.ApplicationModel.Infrastructure.Document.Item device = CreateDevice(importDeviceDefinitionParams.Channel, "device_" + deviceAddress, deviceAddress);
                addedChildren.Add(device);
                for (int i = 0; i < groups.Count; i++)
                {
                    // Blocks from ProcessDatapoints always hold at least one point, but the check
                    // keeps an empty one from reaching Points[0].
                    if (groups[i].Points.Count > 0)
                    {
                        ModbusElement funcType = groups[i].Points[0].HwAddress.Function;
                        // Read group names combine function and start address, e.g.
                        // "group_HoldingRegister_100".
                        string groupName = string.Format("group_{0}_{1}", funcType, groups[i].StartAddress);
                        RALROVO.ApplicationModel.Infrastructure.Document.Item group = CreateGroup(device, groupName, groups[i], GroupTypeEnum.ReadOnly);
                        var points = groups[i].Points;

                        for (int j = 0; j < points.Count; j++)
                        {
                            // Progress goes to the console only; the task's CompletionStatus is
                            // not updated in this loop.
                            System.Console.WriteLine(String.Format("{0}/{1} {2}/{3} Creating {4}", i + 1, groups.Count, j + 1, points.Count, points[j].Name));
                            // The read point is created for every point; the write side below
                            // depends on it having succeeded.
                            var readPoint = CreateDataPoint(device, group, points[j].Name, groups[i], points[j]);
                            if (readPoint != null)
                            {
                                // Writable points get their own single-point write group rather
                                // than sharing the read block.
                                if (points[j].Writable)
                                {
                                    // The element is used in the name so each writable point's
                                    // write group differs, e.g. "group_Coil_7_write".
                                    string writeGroupName = string.Format("group_{0}_{1}_write", funcType, points[j].HwAddress.Element);
                                    RALROVO.ApplicationModel.Infrastructure.Document.Item groupWrite = CreateGroup(device, writeGroupName, groups[i], GroupTypeEnum.WriteOnly, points[j]);
                                    var writePoint = CreateDataPoint(device, groupWrite, points[j].Name, groups[i], points[j]);
                                    CreateCouple(device, readPoint, writePoint, points[j].Name);
                                }
                            }
                            else
                            {
                                // A failed point is reported and skipped, and the loop continues
                                // with the next point.
                                DeployTask.EmitError(importDeviceDefinitionParams.Channel, null, SH.Format(GT._("Failed to create datapoint '{0}'"), points[j].Name));
                            }
                        }
                    }
                }
            }
            // This is overwritten on every call, so for a multi-channel import the caller gathers
            // each channel's devices.
            importDeviceDefinitionParams.AddedDevices = addedChildren.ToArray();
        }



        #region Private definitions
        /// <summary>
        /// Task entry for the bundle. It checks the file, loads the station image, and either
        /// reports every load error or packs and generates points station by station. The task's
        /// status, result and completion are set on every exit path, and it returns whether items
        /// were generated.
        /// </summary>
        [Task(ImportDeviceDefinitionBundleKey)]
        static bool ImportDeviceDefinition(ImportDeviceDefinitionParams importDeviceDefinitionParams)
        {
            // Resets progress before work starts so the UI shows the task as running.
            TaskInstance.Current.OperationStatus = "Configuring";
            TaskInstance.Current.CompletionStatus = 0.0;

            bool result = false;
            try
            {
                // A missing file is turned into an exception so it is reported through the same
                // catch as conversion failures.
                if (File.Exists(importDeviceDefinitionParams.FileName))
                {
                    ModbusStation station;
                    List<string> errors;
                    // Parse exceptions from the loader skip all generation and land in the catch
                    // below.
                    LoadStationImage(importDeviceDefinitionParams.FileName, importDeviceDefinitionParams.FileEncoding, importDeviceDefinitionParams.Delimiter, out station, out errors);
                    if(station != null)
                    {
                        // Any row or header error blocks generation entirely, so no partial import
                        // is written.
                        if(errors.Count == 0)
                        {
                            // Collects devices across stations, because GeneratePoints replaces
                            // AddedDevices on each call.
                            var allAddedDevices = new List<RALROVO.ApplicationModel.Infrastructure.Document.Item>();
                            foreach(var channel in station.Channels)
                            {
                                var structure = ProcessDatapoints(channel.Value, importDeviceDefinitionParams);
                                GeneratePoints(importDeviceDefinitionParams, "", 0, structure);
                                allAddedDevices.AddRange(importDeviceDefinitionParams.AddedDevices);
                            }
                            // Leaves the caller the full list of devices created by this run.
                            importDeviceDefinitionParams.AddedDevices = allAddedDevices.ToArray();
                            result = true;
                        }
                        else
                        {
                            // Each error is emitted separately; result stays false and the final
                            // status lines mark the task as an error.
                            foreach(string err in errors)
                            {
                                CommonTaskHelpers.EmitError("Modbus import", err);
                            }
                        }
                    }
                }
                else
                {
                    // Caught just below and reported on the channel's controller.
                    throw new Exception(GT._("Requested file doesn't exists"));
                }
            }
            catch (Exception ex)
            {
                result = false;
                // Reports on the nearest "controller" ancestor of the channel, passing the channel
                // as the affected item.
                DeployTask.EmitError(importDeviceDefinitionParams.Channel.ParentsFirstOrDefault("controller"), new[] { importDeviceDefinitionParams.Channel }, ex.Message);

                TaskInstance.Current.OperationResult = TaskOperationResult.Error;
                TaskInstance.Current.CompletionStatus = 100.0;
            }

            // Runs after both success and failure, so the result set here replaces the one set in
            // the catch with the same value.
            TaskInstance.Current.OperationStatus = GT._("Operation finished.");
            TaskInstance.Current.OperationResult = result ? TaskOperationResult.Success : TaskOperationResult.Error;
            TaskInstance.Current.CompletionStatus = 100.0;
            return result;
        }


        #endregion
    }
}
