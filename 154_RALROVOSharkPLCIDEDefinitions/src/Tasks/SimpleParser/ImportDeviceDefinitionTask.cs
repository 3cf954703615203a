/*
 * Imports a delimited text file of device data points into the solution tree under the item passed
 * as the task's device. LoadDeviceMap reads a header row that maps column names to positions, then
 * turns each data row into a point stored in a DeviceMap under its numeric data type.
 * ProcessDatapoints sorts each type's points by address and packs them into address-range groups,
 * first by contiguity and then by merging dense neighbours, never past a per-type size limit.
 * GeneratePoints creates one device, a read group and data point per packed group and point, and
 * for writable points an extra write group, write data point and a couple joining both. Every tree
 * change runs inside GlobalContext.UIContext.Send, and ImportDeviceDefinition reports any failure
 * against the controller ancestor and sets the task status.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser
{
    /// <summary>
    /// Task importing a device definition from a delimited text file
    /// </summary>
    public static class ImportDeviceDefinitionTask
    {
        /// <summary>
        /// Bundle key to task used for import of a device definition
        /// </summary>
        public const string ImportDeviceDefinitionBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.SimpleParser.ImportDeviceDefinition";

        /// <summary>
        /// Factory captured once when the class is initialised; it builds every item here from the
        /// kind names "device", "group", "datapoint" and "dpcouple".
        /// </summary>
        static Factory m_Factory = Factory.Current;

        /// <summary>
        /// Replaces each of the characters + - / * : ( ) ° with an underscore and leaves all
        /// others, spaces and dots included, as they are. For example "Temp(°C)" becomes
        /// "Temp__C_".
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
            input = input.Replace('°', '_');
            
            return input;
        }

        /// <summary>
        /// Upper bound on how many elements one packed group may span for a given numeric data
        /// type: 100 for type 2, 50 for type 10 and 20 for any other. ProcessDatapoints uses it
        /// both when chaining contiguous points and when merging groups.
        /// </summary>
        private static int GetMaximumElementCount(int dataType)
        {
            switch (dataType)
            {
                case 2:
                    return 100;

                case 10:
                    return 50;

                default:
                    return 20;
            }
        }

        /// <summary>
        /// Orders points by ascending HwAddress.Address. Points with equal addresses compare as 0,
        /// and List.Sort is not stable, so their relative order after sorting is not guaranteed.
        /// </summary>
        private static int ComparePoints(SimpleParserPoint v1, SimpleParserPoint v2)
        {
            if (v1.HwAddress.Address == v2.HwAddress.Address)
            {
                return 0;
            }
            else if (v1.HwAddress.Address > v2.HwAddress.Address)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// Builds the final group list one data type at a time, so points of different types never
        /// share a group. A type with an empty list adds no groups.
        /// </summary>
        private static List<SimpleParserPointsGroup> ProcessDatapoints(DeviceMap deviceMap)
        {
            var generatedGroups = new List<SimpleParserPointsGroup>();
            foreach (var item in deviceMap.Elements)
            {
                var lst = item.Value;
                int MaxElementCount = GetMaximumElementCount(item.Key);

                // Sorting first is what lets the contiguity test below compare each point only
                // with its predecessor.
                lst.Sort(ComparePoints);
                var pointGroups = new List<SimpleParserPointsGroup>();

                // The first point always opens a group. Each later point joins the last group only
                // if it starts right after the previous point's LastAddress and that group's
                // ElementCount is still below the limit; otherwise it opens a new group. For
                // example, with points at 10 (length 1), 11 (length 2, last 12) and 13, all three
                // chain, while a point at 20 opens a new group.
                if (lst.Count >= 1)
                {
                    var points = new List<SimpleParserPoint>();
                    pointGroups.Add(new SimpleParserPointsGroup() { StartAddress = lst[0].HwAddress.Address, ElementCount = lst[0].HwAddress.Length, Points = points });
                    points.Add(lst[0]);
                    for (int i = 1; i < lst.Count; i++)
                    {
                        if (lst[i].HwAddress.Address == lst[i - 1].LastAddress + 1 &&
                            pointGroups.Last().ElementCount < MaxElementCount)
                        {
                            pointGroups.Last().LastAddress = lst[i].LastAddress;
                            pointGroups.Last().Points.Add(lst[i]);
                        }
                        else
                        {
                            points = new List<SimpleParserPoint>();
                            pointGroups.Add(new SimpleParserPointsGroup() { StartAddress = lst[i].HwAddress.Address, ElementCount = lst[i].HwAddress.Length, Points = points });
                            points.Add(lst[i]);
                        }
                    }

                    // Merge passes with a falling density threshold: 75, 56, 42, 31, 23, 17, since
                    // each value is multiplied by 3/4 and truncated until it drops below 15.
                    // Strict neighbours are joined first and looser ones only in later passes.
                    for (int i = 75; i >= 15; i = (int)((float)i * 3f/4f))                    
                    {
                        // pg advances only when no merge happens, so a merged group is tested
                        // again against its new right-hand neighbour in the same pass.
                        for (int pg = 0; pg < pointGroups.Count - 1; )
                        {
                            // Span in elements from the first group's start to the second group's
                            // last address. Pairs whose span reaches the type's maximum are never
                            // merged.
                            var coveredElements = pointGroups[pg + 1].LastAddress - pointGroups[pg].StartAddress + 1;
                            if (coveredElements < MaxElementCount)
                            {
                                // Integer density percentage of used over covered elements. For
                                // example, groups 0..3 and 6..9 with 4 used elements each give 800
                                // / 10 = 80, which merges at threshold 75.
                                var efficiency = 100 * (pointGroups[pg].UsedElements + pointGroups[pg + 1].UsedElements);
                                if (efficiency / coveredElements >= i)
                                {
                                    // The merged group keeps its StartAddress, takes the right
                                    // group's LastAddress and appends its points, so the points
                                    // stay in address order.
                                    pointGroups[pg].LastAddress = pointGroups[pg + 1].LastAddress;
                                    pointGroups[pg].Points.AddRange(pointGroups[pg + 1].Points);
                                    pointGroups.RemoveAt(pg + 1);
                                }
                                else
                                {
                                    pg++;
                                }
                            }
                            else
                            {
                                pg++;
                            }
                        }
                    }
                    generatedGroups.AddRange(pointGroups);
                }
            }

            return generatedGroups;
        }

        /// <summary>
        /// Reads one cell by column. It returns defaultValue when the header had no such column,
        /// when the row has too few cells, or when the cell is an empty string. A cell holding only
        /// spaces is returned as is.
        /// </summary>
        private static string GetField(Dictionary<ImportDeviceColumn, int> fileMap, ImportDeviceColumn field, string[] values, string defaultValue)
        {
            if (fileMap.ContainsKey(field))
            {
                var pos = fileMap[field];
                if (pos < values.Length)
                {
                    return values[pos] == "" ? defaultValue : values[pos];
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// The first non-empty line is the header and every later non-empty line is a data point. A
        /// line that is exactly empty is skipped in both phases. Any error is thrown as an
        /// exception and ends the whole import.
        /// </summary>
        private static void LoadDeviceMap(string filename, char delimiter, out DeviceMap deviceMap)
        {
            deviceMap = new DeviceMap();

            using (StreamReader sr = File.OpenText(filename))
            {
                var header = true;
                var headerMapping = new Dictionary<ImportDeviceColumn, int>();
                var delim = new char[] { delimiter };

                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (line != "")
                    {
                        if (!header)
                        {
                            // Cells are split on the single delimiter with no quoting support, so
                            // a delimiter inside a value shifts the cells after it.
                            var lineParts = line.Split(delim);

                            //name
                            var name = GetField(headerMapping, ImportDeviceColumn.Name, lineParts, "");

                            if (name == "")
                            {
                                throw new Exception(GT._("Empty data point name found"));
                            }

                            //transformation
                            double transformation_k = 1, transformation_q = 0;
                            // K and Q default to 1 and 0, an identity transform. XmlConvert parses
                            // with invariant formatting, so decimals need a dot. Any parse failure
                            // in this block is rethrown with the point's name.
                            try
                            {
                                transformation_k = XmlConvert.ToDouble(GetField(headerMapping, ImportDeviceColumn.K, lineParts, "1"));
                                transformation_q = XmlConvert.ToDouble(GetField(headerMapping, ImportDeviceColumn.Q, lineParts, "0"));

                                // A non-empty X1 cell switches to two-point calibration, and the
                                // result overrides K and Q. For example, x1=0, x2=10, y1=0, y2=100
                                // gives k = 100/10 = 10 and q = 0 - 0*10 = 0.
                                if (GetField(headerMapping, ImportDeviceColumn.X1, lineParts, "") != "")
                                {
                                    double x1 = XmlConvert.ToDouble(GetField(headerMapping, ImportDeviceColumn.X1, lineParts, "0"));
                                    double x2 = XmlConvert.ToDouble(GetField(headerMapping, ImportDeviceColumn.X2, lineParts, "1"));
                                    double y1 = XmlConvert.ToDouble(GetField(headerMapping, ImportDeviceColumn.Y1, lineParts, "0"));

                                    transformation_k = (XmlConvert.ToDouble(GetField(headerMapping, ImportDeviceColumn.Y2, lineParts, "1")) - y1) / (x2 - x1); //(y2 - y1) / (x2 - x1);
                                    transformation_q = y1 - x1 * transformation_k; //y1 - x1 * k = y2 - x2 * k;
                                }
                            }
                            catch (Exception)
                            {
                                throw new Exception(SH.Format(GT._("Invalid transformation definition for data point {0}"), name));
                            }

                            bool notGenWrite = false;

                            //writable
                            var str_writable = GetField(headerMapping, ImportDeviceColumn.Writable, lineParts, "");
                            // Any Writable value other than "0" or an empty or missing cell counts
                            // as writable, so "no" or "false" also makes the point writable.
                            bool writable = !(str_writable == "0" || str_writable == "");

                            //type
                            //Type
                            int type = XmlConvert.ToInt32(GetField(headerMapping, ImportDeviceColumn.DataType, lineParts, "Type"));

                            //type name
                            //lreal
                            var tn = GetField(headerMapping, ImportDeviceColumn.StType, lineParts, "lreal");
                            ElementaryType.Kind t;
                            // The ST type name is matched case-insensitively against
                            // ElementaryType.Kind and defaults to lreal when the cell is empty.
                            // Unknown names throw with the point's name.
                            if (!Enum.TryParse<ElementaryType.Kind>(tn, true, out t))
                            {
                                throw new Exception(SH.Format(GT._("Invalid ST type {0} for data point {1}"), tn, name));
                            }

                            var et = ElementaryType.GetType(t);

                            // A missing address cell gives 0, a missing length gives 1 and a
                            // missing byte order gives 0. A byte order of 0 is later replaced in
                            // CreateDataPoint by a default chosen from the type's byte size.
                            var hwAddress = new SimpleParserHWAddress()
                            {
                                Address = XmlConvert.ToInt32(GetField(headerMapping, ImportDeviceColumn.Address, lineParts, "0")),
                                Length = XmlConvert.ToInt32(GetField(headerMapping, ImportDeviceColumn.Length, lineParts, "1")),
                                DataType = type,
                                StType = et,
                                ByteOrder = XmlConvert.ToInt32(GetField(headerMapping, ImportDeviceColumn.ByteOrder, lineParts, "0")),
                            };

                            // Points are bucketed by numeric data type; ProcessDatapoints later
                            // packs each bucket on its own.
                            if (!deviceMap.Elements.ContainsKey(type))
                            {
                                deviceMap.Elements.Add(type, new List<SimpleParserPoint>());
                            }

                            deviceMap.Elements[type].Add(new SimpleParserPoint()
                            {
                                Name = FixName(name),
                                HwAddress = hwAddress,
                                Writable = writable,
                                DontGenerateReadMapping = notGenWrite,
                                Multiply = transformation_k,
                                Addition = transformation_q
                            });
                        }
                        else
                        {
                            // Each header cell must parse case-insensitively as an
                            // ImportDeviceColumn, or the import stops. A repeated column name
                            // makes Dictionary.Add throw.
                            var lineParts = line.Split(delim);
                            for (int i = 0; i < lineParts.Length; i++)
                            {
                                ImportDeviceColumn column;
                                if (Enum.TryParse<ImportDeviceColumn>(lineParts[i], true, out column))
                                {
                                    headerMapping.Add(column, i);
                                }
                                else
                                {
                                    throw new Exception(SH.Format(GT._("Unknown column name {0} in header"), lineParts[i]));
                                }
                            }

                            // Name, Address, DataType and StType are mandatory. K, Q, X1, X2, Y1,
                            // Y2, Writable, Length and ByteOrder fall back to defaults through
                            // GetField.
                            if(!headerMapping.ContainsKey(ImportDeviceColumn.Name))
                            {
                                throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Name));
                            }
                            if (!headerMapping.ContainsKey(ImportDeviceColumn.Address))
                            {
                                throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Address));
                            }
                            if (!headerMapping.ContainsKey(ImportDeviceColumn.DataType))
                            {
                                throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.DataType));
                            }
                            if (!headerMapping.ContainsKey(ImportDeviceColumn.StType))
                            {
                                throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.StType));
                            }

                            header = false;
                        }                        
                    }
                }
                sr.Close();
            }            
        }
        
        /// <summary>
        /// Creates the device item on the UI context, renames it to avoid collisions under the
        /// channel, attaches SimpleParser device parameters with the given key count, and adds it
        /// to the channel. The device variable is assigned inside the callback and returned after
        /// Send.
        /// </summary>
        private static Item CreateDevice(Item channel, string deviceName, uint keysCount)
        {
            Item device = null;
            GlobalContext.UIContext.Send((s) =>
            {
                device = m_Factory.Create("device", ItemProperties.NameProperty, deviceName) as Item;

                string newName = SolutionRules.DetermineNonCollidingNewName(device, channel, deviceName);
                device.SetName(newName);

                var model = new SimpleParserDeviceParameters();
                SimpleParserDeviceParameters.KeysCountProperty.Set(model, keysCount);
                device.Set(DeviceProperties.DeviceParameters, (DeviceParameters)model);
                channel.Children.Add(device);
            }, null);

            return device;
        }

        /// <summary>
        /// Creates a group under the device whose three keys are its start address, its last
        /// address and the data type of its first point. These are the three keys GeneratePoints
        /// declares on the device.
        /// </summary>
        private static Item CreateGroup(Item device, string groupName, SimpleParserPointsGroup group, GroupTypeEnum groupType, SimpleParserPoint point = null)
        {
            Item pg1 = null;
            GlobalContext.UIContext.Send((s) =>
            {                 
                pg1 = m_Factory.Create("group", ItemProperties.NameProperty, groupName) as Item;

                string newName = SolutionRules.DetermineNonCollidingNewName(pg1, device, groupName);
                pg1.SetName(newName);

                var model = new SimpleParserGroupParameters();
                SimpleParserGroupParameters.Key1ValueProperty.Set(model, group.StartAddress.ToString());
                SimpleParserGroupParameters.Key2ValueProperty.Set(model, (group.LastAddress).ToString());
                if (group.Points != null && group.Points.Count > 0)
                {
                    SimpleParserGroupParameters.Key3ValueProperty.Set(model, group.Points[0].HwAddress.DataType.ToString());
                }

                // ChangesOnly is switched on only for write-only groups.
                GroupParameters.ChangesOnlyProperty.Set(model, groupType == GroupTypeEnum.WriteOnly);
                pg1.Set(DataPointProperties.GroupTypeProperty, groupType);
                pg1.Set(DataPointProperties.GroupParameters, (GroupParameters)model);
                device.Children.Add(pg1);
            }, null);

            return pg1;
        }

        /// <summary>
        /// Creates one data point inside the given group and configures where its bytes sit within
        /// the group's data. It is called twice for a writable point, once with its read group and
        /// once with its write group.
        /// </summary>
        private static Item CreateDataPoint(Item device, Item group, string dataPointName, SimpleParserPointsGroup pointsGroup, SimpleParserPoint point)
        {
            Item dataPoint = null;
            GlobalContext.UIContext.Send((s) =>
            {
                try
                {
                    var isWrite = DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.WriteOnly;
                    // Name suffix: "_write" in a write group, "_read" for a writable point in a
                    // read group, and none otherwise. For example, writable "Temp" yields
                    // "Temp_read" and "Temp_write", and CreateCouple then uses plain "Temp".
                    var fullDataPointName = dataPointName + (isWrite ? "_write" : "");
                    if (!isWrite && point.Writable)
                    {
                        fullDataPointName += "_read";
                    }

                    dataPoint = m_Factory.Create("datapoint", ItemProperties.NameProperty, fullDataPointName) as Item;

                    string newName = SolutionRules.DetermineNonCollidingNewName(dataPoint, device, fullDataPointName);
                    dataPoint.SetName(newName);
                    // The point is added to the device before it is configured, so if a later step
                    // throws it stays in the tree half configured while the catch below reports
                    // the error.
                    device.Children.Add(dataPoint);

                    var st = point.HwAddress.StType;

                    // Byte size of the ST type, at least 1. For example, a 64-bit lreal gives 8.
                    int len = Math.Max(1, BackendHelpers.GetTypeSize(st) / 8);
                    // Read points sit at their element distance from the group start times the
                    // byte size; for example, start 100, address 103 and len 8 give offset 24. A
                    // write point starts at 0 because each one has its own group.
                    int byteOffset = isWrite ? 0 : (point.HwAddress.Address - pointsGroup.StartAddress) * len;
                    // Only Bool points get a bit offset, the element distance modulo 8. For
                    // example, 103 - 100 = 3 gives bit 3.
                    int bitOffset = point.HwAddress.StType == ElementaryType.Bool ? (point.HwAddress.Address - pointsGroup.StartAddress) & 7 : 0;
                    // An explicit ByteOrder is kept. A value of 0 is replaced according to len:
                    // above 4 gives 78563412, 3 to 4 gives 3412, 2 gives 12 and 1 gives 1.
                    int byteOrder = point.HwAddress.ByteOrder == 0 ? (len > 4 ? 78563412 : (len > 2 ? 3412 : (len > 1 ? 12 : 1))) : point.HwAddress.ByteOrder;

                    var model = new SimpleParserDataPointParameters();
                    SimpleParserDataPointParameters.VariableParserTypeProperty.Set(model, VariableParserType.Binary);
                    // Offsets and sizes are cast to ushort and byte, which truncates values that
                    // do not fit.
                    SimpleParserDataPointParameters.DataOffsetProperty.Set(model, (ushort)byteOffset);
                    SimpleParserDataPointParameters.BitOffsetProperty.Set(model, (byte)bitOffset);
                    SimpleParserDataPointParameters.ByteCountProperty.Set(model, (ushort)len);
                    SimpleParserDataPointParameters.ByteOrderProperty.Set(model, byteOrder);
                    if (isWrite)
                    {
                        SimpleParserDataPointParameters.WriteOffsetGapProperty.Set(model, (ushort)len);
                    }
                    dataPoint.Set(DataPointProperties.DataPointParameters, (DataPointParameters)model);

                    // A transform is attached only when K and Q differ from the identity 1 and 0.
                    // Both arguments are written with invariant culture so they use a dot decimal.
                    if (point.Multiply != 1.0 || point.Addition != 0.0)
                    {
                        var transformModel = new TransformParameters(
                        LibraryElementReference.Create("$lib$.$core$.$v1_0$.$linear$"), new[] {
                        new ArgumentDefinition()
                        {
                            Name = "k".AsIdentifier(),
                            Value = point.Multiply.ToString(CultureInfo.InvariantCulture)
                        },
                    new ArgumentDefinition()
                    {
                        Name = "q".AsIdentifier(),
                        Value = point.Addition.ToString(CultureInfo.InvariantCulture)
                    } });

                        DataPointProperties.TransformParametersProperty.Set(dataPoint, (TransformParameters)transformModel);
                    }

                    // The element address note goes on the parameter model; the data point's own
                    // note is cleared at the end.
                    ItemProperties.NoteProperty.Set(model, SH.Format(GT._("Element: {0}"), point.HwAddress.Address));
                    dataPoint.Set(DataPointProperties.TypeProperty, LibraryElementReference.Create(st));

                    dataPoint.Set(DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn);
                    dataPoint.Set(DataPointProperties.GroupProperty, group.GetName());
                    dataPoint.Set(DataPointProperties.GroupTypeProperty, DataPointProperties.GroupTypeProperty.Get(group));
                    // The group is linked by name, by type and through a weak-key reference.
                    DataPointProperties.GroupReferenceProperty.Set(dataPoint, DefferedExtensions.AsWeakKey<object>(group));

                    dataPoint.Set(ItemProperties.NoteProperty, "");
                }
                catch
                {
                    var controllerNode = device.ParentsFirstOrDefault("controller");
                    DeployTask.EmitError(controllerNode, new Item[] { device }, $"{GT._("Invalid data point")} {dataPointName}");
                }
            }, null);

            return dataPoint;
        }

        /// <summary>
        /// Creates a couple item that joins the read and write data points through weak keys. It
        /// copies the communication value type, the data type and the transform from the read
        /// point, so both sides share one ST type and scaling.
        /// </summary>
        private static Item CreateCouple(Item device, Item read, Item write, string coupleName)
        {
            Item dataPoint = null;
            GlobalContext.UIContext.Send((s) =>
            {
            dataPoint = m_Factory.Create("dpcouple", ItemProperties.NameProperty, coupleName) as Item;

            string newName = SolutionRules.DetermineNonCollidingNewName(dataPoint, device, coupleName);
                dataPoint.SetName(newName);
            device.Children.Add(dataPoint);

            DataPointCoupleProperties.ReadDataPoint.Set(dataPoint, DefferedExtensions.AsWeakKey(read));
            DataPointCoupleProperties.WriteDataPoint.Set(dataPoint, DefferedExtensions.AsWeakKey(write));

            DataPointProperties.CommValueTypeProperty.Set(dataPoint, DataPointProperties.CommValueTypeProperty.Get(read));
            DataPointProperties.TypeProperty.Set(dataPoint, DataPointProperties.TypeProperty.Get(read));
            DataPointProperties.TransformParametersProperty.Set(dataPoint, DataPointProperties.TransformParametersProperty.Get(read));

            dataPoint.Set(ItemProperties.NoteProperty, "");
            }, null);

            return dataPoint;
        }

        /// <summary>
        /// Builds the whole tree under one device named "device" with 3 keys. Groups are named by
        /// index in two digits, so index 5 gives "group05" and index 123 gives "group123".
        /// </summary>
        private static void GeneratePoints(Item channel, string host, int port, List<SimpleParserPointsGroup> pointsGroup)
        {
            var device = CreateDevice(channel, "device", 3);
            
            for (int i = 0; i < pointsGroup.Count; i++)
            {
                var groupName = "group" + i.ToString("D2");

                var pg1 = CreateGroup(device, groupName, pointsGroup[i], GroupTypeEnum.ReadOnly);

                var lst = pointsGroup[i].Points;
                for (int d = 0; d < lst.Count; d++)
                {
                    Console.WriteLine($"{i + 1}/{pointsGroup.Count} {d + 1}/{lst.Count} Creating {lst[d].Name}");

                    var dataPoint = CreateDataPoint(device, pg1, lst[d].Name, pointsGroup[i], lst[d]);

                    // A writable point gets its own write-only group, named for example
                    // "group03_2_write", together with a write data point and a couple joining
                    // both.
                    if (lst[d].Writable)
                    {
                        var pg2 = CreateGroup(device, groupName + "_" + d.ToString() + "_write", pointsGroup[i], GroupTypeEnum.WriteOnly, lst[d]);
                        var dataPointW = CreateDataPoint(device, pg2, lst[d].Name, pointsGroup[i], lst[d]);

                        var dataPointCouple = CreateCouple(device, dataPoint, dataPointW, lst[d].Name);
                    }
                }
            }
        }


        /// <summary>
        /// Task entry point registered under the bundle key. It returns true only when the file
        /// exists and parsing, grouping and item creation all finish without an exception escaping.
        /// </summary>
        [TaskAttribute(ImportDeviceDefinitionBundleKey)]
        static
        bool
        ImportDeviceDefinition(ImportDeviceDefinitionParams param)
        {
            TaskInstance.Current.OperationStatus = "Configuring";
            TaskInstance.Current.CompletionStatus = 0;

            var ret = false;

            try
            {
                // A missing file is turned into an exception so it reaches the same error path as
                // a parse failure.
                if (File.Exists(param.FileName))
                {
                    LoadDeviceMap(param.FileName, param.Delimiter, out DeviceMap deviceMap);

                    if (deviceMap != null)
                    {
                        var pointGroups = ProcessDatapoints(deviceMap);
                        GeneratePoints(param.Device, "", 0, pointGroups);

                        ret = true;
                    }
                }
                else
                {
                    throw new Exception(GT._("Requested file doesn't exists"));
                }
                
            }
            catch(Exception ex)
            {
                ret = false;
                var controllerNode = param.Device.ParentsFirstOrDefault("controller");
                DeployTask.EmitError(controllerNode, new Item[] { param.Device }, ex.Message);
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                TaskInstance.Current.CompletionStatus = 100;                
            }
            // These final assignments run on both paths and set the result from ret, so a failure
            // still ends with Failed and 100 percent completion.
            TaskInstance.Current.OperationStatus = GT._("Operation finished.");
            TaskInstance.Current.OperationResult = ret ? TaskOperationResult.Succeeded : TaskOperationResult.Failed;
            TaskInstance.Current.CompletionStatus = 100;

            return ret;
        }

        #region Bundles definition
        /// <summary>
        /// Bundle definition that exposes the task under ImportDeviceDefinitionBundleKey, which is
        /// used for both of its key arguments; the single ImportDeviceDefinitionParams value
        /// carries the file name, delimiter and target device.
        /// </summary>
        [TaskBundle]
        static public readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<ImportDeviceDefinitionParams>> Bundle = new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<ImportDeviceDefinitionParams>>(ImportDeviceDefinitionBundleKey, ImportDeviceDefinitionBundleKey);        
        #endregion
    }
}
