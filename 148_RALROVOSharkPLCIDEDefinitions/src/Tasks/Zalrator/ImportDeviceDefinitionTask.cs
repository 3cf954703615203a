/*
 * Imports device definitions from text station images and an ini address file, and builds matching
 * device, group, data point and couple items under the selected channel. The task first reads
 * every "db.*.ini" file in the selected file's directory into a shared station collection. It then
 * reads the selected file as an ini file and copies address, port, password and baud rate onto
 * stations that already exist. Each station's points are expanded into plain group, data point and
 * couple models. Those models are then turned into items through the factory, with each item
 * created inside a synchronous send to the UI context. Progress runs from 0 to 10 percent while
 * files are loaded and from 10 to 100 percent while stations are generated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet;
using System.IO;
using System.Xml;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.Globalization;
using VariableType = RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Zalrator
{
    /// <summary>
    /// Holds no state except the task bundle and the factory captured at type initialization, so
    /// each import call works only through its parameters and the station collection it builds.
    /// </summary>
    public static class ImportDeviceDefinitionTask
    {
        #region Constants

        /// <summary>
        /// Used both as the bundle key and as the key of the task attribute, which binds the import
        /// method to this bundle.
        /// </summary>
        public const string ImportDeviceDefinitionBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Zalrator.ImportDeviceDefinition";
        /// <summary>
        /// Passed through the translation call each time a warning or error is emitted, so every
        /// import trace entry shares this category.
        /// </summary>
        private const string ZalratorImportCategory = "Zalrator import";
        #endregion Constants

        #region Fields

        /// <summary>
        /// Registered through the TaskBundle attribute; the task takes a one-element tuple of
        /// import parameters and returns true only when every station file was loaded and
        /// generation finished without an exception.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<ImportDeviceDefinitionParams>> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<ImportDeviceDefinitionParams>>(ImportDeviceDefinitionBundleKey
            , ImportDeviceDefinitionBundleKey);
        /// <summary>
        /// Read once when the class is initialized and shared by the Create* helpers, which ask it
        /// for items by kind name such as "device" or "group".
        /// </summary>
        static Factory m_Factory = Factory.Current;
        #endregion Fields

        #region Helper methods

        /// <summary>
        /// Buffers the keys read so far from the current ini section; the values are copied to
        /// stations only when a "station" key is reached.
        /// </summary>
        private class HwWorkClass
        {
            public string Address { get; set; }
            public string Port { get; set; }
            public string Password { get; set; }
            public string BaudRate { get; set; }
            public string Offset { get; set; }

            /// <summary>
            /// Runs at every known section header, so keys from one section never leak into the
            /// next; an unknown section header does not call it.
            /// </summary>
            public void Clear()
            {
                Address = "";
                Port = "59";
                Password = "";
                BaudRate = "19200";
                Offset = "0";
            }
        }

        /// <summary>
        /// Replaces each of the seven listed characters with an underscore and leaves the rest
        /// unchanged, e.g. "T-1/2(a)" becomes "T_1_2_a_".
        /// </summary>
        private static string FixName(string input)
        {
            // znaky pro nazev musi byt podporovany
            input = input.Replace('+', '_');
            input = input.Replace('-', '_');
            input = input.Replace('/', '_');
            input = input.Replace('*', '_');
            input = input.Replace(':', '_');
            input = input.Replace('(', '_');
            input = input.Replace(')', '_');

            return input;
        }

        /// <summary>
        /// Splits a line into fieldCount fields on runs of spaces and tabs, keeping a bracketed
        /// part or a quoted part inside a single field; fields that the line does not reach stay
        /// null.
        /// </summary>
        private static string[] GetField(string line, int fieldCount)
        {
            string[] result = new string[fieldCount];
            // The bracket count lets "mi[3, 4]" stay one field even with a space inside, and the
            // citation flag does the same for quoted text.
            int field = 0, pos = 0, bracket = 0;
            bool citation = false;
            char c;

            for (; field < fieldCount && pos < line.Length; pos++)
            {
                // Once the last field is reached, the rest of the line is appended verbatim,
                // including spaces, tabs and quote characters, so a trailing note keeps its inner
                // spaces.
                if (field < fieldCount - 1)
                {
                    c = line[pos];
                    switch (c)
                    {
                        // end of field
                        case '\t':
                        case ' ':
                            // A separator counts only after a non-blank character, outside
                            // brackets and quotes; otherwise the blank is kept as part of the
                            // current field.
                            if (bracket == 0 && !citation && pos > 0 && line[pos - 1] != ' ' && line[pos - 1] != '\t')
                            {
                                field++;

                                // skip multiple separator chars
                                while (pos < line.Length - 2)
                                {
                                    if (line[pos + 1] != ' ' && line[pos + 1] != '\t')
                                        break;
                                    pos++;
                                }

                                break;
                            }

                            result[field] += line[pos];
                            break;

                        // field is array of values - skip all array items as one field
                        case '[':
                            bracket++;
                            result[field] += line[pos];
                            break;
                        case ']':
                            if (bracket > 0)
                                bracket--;
                            result[field] += line[pos];
                            break;

                        // The quote character only toggles the flag and is not copied into the
                        // field, so "\"outdoor temp\"" in a middle field yields outdoor temp.
                        case '"':
                            citation = !citation;
                            break;

                        default:
                            result[field] += line[pos];
                            break;
                    }
                }
                else
                    result[field] += line[pos];
            }

            return result;
        }

        /// <summary>
        /// Accepts "i", "l" and "f" for scalar Integer, Long and Float, or "mi", "ml" and "mf"
        /// followed by "[rows,cols]" for matrices; matching ignores case, and any other text
        /// throws.
        /// </summary>
        private static ZalratorDbnetVariableType ParseVariableType(string definition, out ushort matrixRows, out ushort matrixColumns)
        {
            var lowerCase = definition.ToLowerInvariant();

            // The '[' must follow at least one character, so a bare "[3,4]" is not taken as a
            // matrix and ends in the exception.
            if (lowerCase.IndexOf('[') > 0)
            {
                var splitted = lowerCase.Split('[');

                if (splitted.Length >= 2 && splitted[1].IndexOf(']') > 0 && splitted[1].IndexOf(',') > 0)
                {
                    // Drops the last character, expected to be ']', before splitting; e.g.
                    // "mf[2,3]" gives the parts "2" and "3", so rows is 2 and columns is 3.
                    var matrixDefinition = splitted[1].Substring(0, splitted[1].Length - 1).Split(',');

                    if (matrixDefinition.Length >= 2)
                    {
                        // XmlConvert parses with invariant rules and throws when a part is not a
                        // 16-bit unsigned number, so a malformed size also rejects the line.
                        matrixRows = XmlConvert.ToUInt16(matrixDefinition[0]);
                        matrixColumns = XmlConvert.ToUInt16(matrixDefinition[1]);

                        if (splitted[0] == "mi")
                            return ZalratorDbnetVariableType.MatrixInteger;
                        if (splitted[0] == "ml")
                            return ZalratorDbnetVariableType.MatrixLong;
                        if (splitted[0] == "mf")
                            return ZalratorDbnetVariableType.MatrixFloat;
                    }
                }
            }
            else
            {
                // Scalars report a 0 by 0 matrix, and the point's array size later stays 0 for
                // them.
                matrixRows = 0;
                matrixColumns = 0;

                if (lowerCase == "i")
                    return ZalratorDbnetVariableType.Integer;
                if (lowerCase == "l")
                    return ZalratorDbnetVariableType.Long;
                if (lowerCase == "f")
                    return ZalratorDbnetVariableType.Float;
            }

            // Also reached for a matrix whose prefix is unknown, and for a bracket definition
            // without a comma.
            throw new Exception(GT._("Invalid variable type specified"));
        }

        /// <summary>
        /// Adds one point per data line to stations[stationNumber + offsetStationNumber]; the
        /// offset comes from the number in the file name, so several files can fill distinct
        /// station slots.
        /// </summary>
        private static void LoadStationImage(string filename, bool extendedFormat, int offsetStationNumber, ref ZalratorStations stations)
        {
            // The file is decoded with code page 1250.
            using (StreamReader input = new StreamReader(File.OpenRead(filename), Encoding.GetEncoding(1250)))
            {
                // The default column order is used for plain files and for extended files whose
                // first line is not a valid header.
                Dictionary<ImportDeviceColumn, int> columns = new Dictionary<ImportDeviceColumn, int>();
                columns.Add(ImportDeviceColumn.Name, 0);
                columns.Add(ImportDeviceColumn.WID, 1);
                columns.Add(ImportDeviceColumn.Type, 2);
                columns.Add(ImportDeviceColumn.StationNumber, 3);
                columns.Add(ImportDeviceColumn.Note, 4);

                bool first = true;

                while (!input.EndOfStream)
                {
                    string line = input.ReadLine().Trim();

                    if (line != "")
                    {
                        string[] lineData;

                        if (extendedFormat)
                        {
                            // In the extended format the first non-empty line is always consumed:
                            // it is either a header starting with '!' or it is skipped without
                            // being read as data.
                            if (first)
                            {
                                first = false;

                                // A header needs text after the '!' and at least two
                                // comma-separated names, otherwise the defaults stay in force.
                                if (line.Length <= 1 || line[0] != '!')
                                    continue;

                                string[] headerLine = line.Substring(1).Split(',');

                                if (headerLine.Length <= 1)
                                    continue;

                                columns.Clear();

                                for (int c = 0; c < headerLine.Length; c++)
                                {
                                    ImportDeviceColumn column;

                                    // Column names are matched case-insensitively to
                                    // ImportDeviceColumn, and each name is mapped to its position
                                    // in the data lines; an unknown name throws out of this method
                                    // and aborts the whole import.
                                    if (Enum.TryParse(headerLine[c], true, out column))
                                        columns.Add(column, c);
                                    else
                                        throw new Exception(SH.Format(GT._("Unknown column name {0} in header"), headerLine[c]));
                                }

                                // Name, WID, Type and StationNumber are required because every
                                // data line reads them without a ContainsKey check.
                                if (!columns.ContainsKey(ImportDeviceColumn.Name))
                                    throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Name));

                                if (!columns.ContainsKey(ImportDeviceColumn.WID))
                                    throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.WID));

                                if (!columns.ContainsKey(ImportDeviceColumn.Type))
                                    throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.Type));

                                if (!columns.ContainsKey(ImportDeviceColumn.StationNumber))
                                    throw new Exception(SH.Format(GT._("Missing mandatory column {0}"), ImportDeviceColumn.StationNumber));

                                continue;
                            }

                            // "!end" stops reading the file, and a line starting with '#' is a
                            // comment; both rules apply only to the extended format.
                            if (extendedFormat && line.Trim() == "!end")
                                break;

                            if (extendedFormat && line.Length > 0 && line[0] == '#')
                                continue;
                        }

                        first = false;

                        // Asks for exactly as many fields as there are columns, so the last
                        // column, for example Note in the default order, takes the remaining text.
                        lineData = GetField(line, columns.Count);

                        // Every failure while reading this line, from a missing field to a bad
                        // number, is caught by the empty handler at the end, so the line is
                        // skipped and reading moves on to the next one.
                        try
                        {
                            string name = lineData[columns[ImportDeviceColumn.Name]];

                            if (name == "")
                                throw new Exception(GT._("Empty data point name found"));

                            double multiply = 1.0, addition = 0.0;

                            try
                            {
                                // Columns missing from the header give the identity transform,
                                // multiply 1 and add 0; a value that is present but not an
                                // invariant number raises the data point error.
                                multiply = columns.ContainsKey(ImportDeviceColumn.Multiply) ? XmlConvert.ToDouble(lineData[columns[ImportDeviceColumn.Multiply]]) : 1.0;
                                addition = columns.ContainsKey(ImportDeviceColumn.Addition) ? XmlConvert.ToDouble(lineData[columns[ImportDeviceColumn.Addition]]) : 0.0;
                            }
                            catch (Exception)
                            {
                                throw new Exception(SH.Format(GT._("Invalid transformation definition for data point {0}"), name));
                            }

                            bool dontGenerateMapping = false;

                            // The raw station number goes into the hardware address, cast to a
                            // byte, while the offset number chooses the station slot; e.g. station
                            // 3 in file db.85.ini lands in slot 88.
                            int stationNumber = XmlConvert.ToInt32(lineData[columns[ImportDeviceColumn.StationNumber]]);
                            int stationOffsetedNumber = stationNumber + offsetStationNumber;

                            // Writable and Explode are true for any value other than "0", and
                            // false when their column is absent.
                            bool writable = columns.ContainsKey(ImportDeviceColumn.Writable) ? lineData[columns[ImportDeviceColumn.Writable]] != "0" : false;

                            ushort matrixRows = 0, matrixColumns = 0;
                            ZalratorDbnetVariableType variableType = ParseVariableType(lineData[columns[ImportDeviceColumn.Type]]
                                , out matrixRows, out matrixColumns);

                            // Add parsed point into station element
                            ZalratorHWAddress hwAddress = new ZalratorHWAddress { StationNumber = (byte)stationNumber, Element = XmlConvert.ToUInt16(lineData[columns[ImportDeviceColumn.WID]]), VariableType = variableType, MatrixRowsCount = matrixRows, MatrixColumnsCount = matrixColumns };
                            // The point is stored under its fixed name, but the empty-name check
                            // above runs on the raw name.
                            stations[stationOffsetedNumber].Points.Add(new ZalratorPoint
                            {
                                Name = FixName(name)
                                ,
                                HwAddress = hwAddress
                                ,
                                Writable = writable
                                ,
                                Explode = columns.ContainsKey(ImportDeviceColumn.Explode) ? lineData[columns[ImportDeviceColumn.Explode]] != "0" : false
                                ,
                                DontGenerateReadMapping = dontGenerateMapping
                                ,
                                Multiply = multiply
                                ,
                                Addition = addition
                                ,
                                Note = columns.ContainsKey(ImportDeviceColumn.Note) ? lineData[columns[ImportDeviceColumn.Note]] : ""
                            });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                input.Close();
            }
        }

        /// <summary>
        /// Create a new ZalraTor device in the channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="deviceName"></param>
        /// <param name="deviceParams"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        private static Item CreateDevice(Item channel, string deviceName, DeviceParameters deviceParams, Action<Item, DeviceParameters> callback)
        {
            Item result = null;

            // Item creation and attachment run inside the send to the UI context; result is read
            // after Send returns, so the delegate has run by then.
            GlobalContext.UIContext.Send(_ =>
            {
                result = m_Factory.Create("device", ItemProperties.NameProperty, deviceName) as Item;
                Item device = result;

                var name = deviceName;
                device.SetName(name);
                device.Set(DeviceProperties.DeviceParameters, deviceParams);

                channel.Children.Add(device);
            }, null);

            // The callback runs after the item is attached to the channel, so callers fill its
            // parameter object on an item that already sits in the tree.
            callback?.Invoke(result, deviceParams);

            return result;
        }

        private static Item CreateGroup(Item device, string groupName, GroupParameters groupParams, GroupTypeEnum groupType, Action<Item, GroupParameters> callback)
        {
            Item result = null;

            // The group gets its name, its read or write type and its parameter object before it
            // is added under the device.
            GlobalContext.UIContext.Send(_ =>
            {
                result = m_Factory.Create("group", ItemProperties.NameProperty, groupName) as Item;
                Item group = result;

                var name = groupName;
                group.SetName(name);
                group.Set(DataPointProperties.GroupTypeProperty, groupType);
                group.Set(DataPointProperties.GroupParameters, groupParams);

                device.Children.Add(group);
            }, null);

            callback?.Invoke(result, groupParams);

            return result;
        }

        private static Item CreateDataPoint(Item device, Item group, string dataPointName, DataPointParameters dpParams, Action<Item, DataPointParameters> callBack)
        {
            Item result = null;

            GlobalContext.UIContext.Send(_ =>
            {
                result = m_Factory.Create("datapoint", ItemProperties.NameProperty, dataPointName) as Item;
                Item dataPoint = result;

                var name = dataPointName;
                dataPoint.SetName(name);
                // The data point keeps the group's name, a copy of the group type and a weak
                // reference to the group, but it is added to the device's children, not to the
                // group's.
                dataPoint.Set(DataPointProperties.GroupProperty, group.GetName());
                dataPoint.Set(DataPointProperties.GroupTypeProperty, group.Get(DataPointProperties.GroupTypeProperty));
                DataPointProperties.GroupReferenceProperty.Set(dataPoint, DefferedExtensions.AsWeakKey(group));
                dataPoint.Set(DataPointProperties.DataPointParameters, dpParams);

                device.Children.Add(dataPoint);
            }, null);

            callBack?.Invoke(result, dpParams);

            return result;
        }

        private static Item CreateCouple(Item device, Item read, Item write, string coupleName)
        {
            Item result = null;

            // Runs without a callback; the couple takes its value and transform settings from the
            // read point, so the read point must already be fully configured.
            GlobalContext.UIContext.Send(_ =>
            {
                result = m_Factory.Create("dpcouple", ItemProperties.NameProperty, coupleName) as Item;
                Item dataPoint = result;

                // The name is made unique among the device's children, so a couple may end up with
                // a name other than coupleName.
                var name = SolutionRules.DetermineNonCollidingNewName(dataPoint, device, coupleName);
                dataPoint.SetName(name);

                device.Children.Add(dataPoint);

                // Both points get a weak back-reference to the couple, and the couple stores the
                // name and a weak reference of each point.
                DataPointPropertiesSimpleMode.CoupleReferenceProperty.Set(read, DefferedExtensions.AsWeakKey(dataPoint));
                DataPointCoupleProperties.ReadDataPointName.Set(dataPoint, read.GetName());
                DataPointCoupleProperties.ReadDataPoint.Set(dataPoint, DefferedExtensions.AsWeakKey(read));

                DataPointPropertiesSimpleMode.CoupleReferenceProperty.Set(write, DefferedExtensions.AsWeakKey(dataPoint));
                DataPointCoupleProperties.WriteDataPointName.Set(dataPoint, write.GetName());
                DataPointCoupleProperties.WriteDataPoint.Set(dataPoint, DefferedExtensions.AsWeakKey(write));

                DataPointProperties.CommValueTypeProperty.Set(dataPoint, DataPointProperties.CommValueTypeProperty.Get(read));
                DataPointProperties.TypeProperty.Set(dataPoint, DataPointProperties.TypeProperty.Get(read));
                DataPointProperties.ArrayTypeLength.Set(dataPoint, DataPointProperties.ArrayTypeLength.Get(read));
                DataPointProperties.TransformParametersProperty.Set(dataPoint, DataPointProperties.TransformParametersProperty.Get(read));
                dataPoint.Set(ItemProperties.NoteProperty, "");

            }, null);

            return result;
        }

        /// <summary>
        /// Maps Integer to INT, Long to DINT and Float to REAL, and returns the element type as a
        /// library reference.
        /// </summary>
        private static LibraryElementReference SetVarTypeAndStType(ZalratorPoint point, out uint arraySize)
        {
            var stType = ElementaryType.Int;

            arraySize = 0;

            switch (point.HwAddress.VariableType)
            {
                case ZalratorDbnetVariableType.Integer:
                    stType = ElementaryType.Int;
                    break;

                case ZalratorDbnetVariableType.Long:
                    stType = ElementaryType.Dint;
                    break;

                case ZalratorDbnetVariableType.Float:
                    stType = ElementaryType.Real;
                    break;

                case ZalratorDbnetVariableType.MatrixInteger:
                    stType = ElementaryType.Int;
                    // A matrix that is not exploded becomes one array of rows times columns, e.g.
                    // 3 by 4 gives 12; an exploded matrix returns 0 because each cell gets its own
                    // scalar point.
                    arraySize = (uint)(point.Explode ? 0 : point.HwAddress.MatrixRowsCount * point.HwAddress.MatrixColumnsCount);
                    break;

                case ZalratorDbnetVariableType.MatrixLong:
                    stType = ElementaryType.Dint;
                    arraySize = (uint)(point.Explode ? 0 : point.HwAddress.MatrixRowsCount * point.HwAddress.MatrixColumnsCount);
                    break;

                case ZalratorDbnetVariableType.MatrixFloat:
                    stType = ElementaryType.Real;
                    arraySize = (uint)(point.Explode ? 0 : point.HwAddress.MatrixRowsCount * point.HwAddress.MatrixColumnsCount);
                    break;
            }

            return LibraryElementReference.Create(stType);
        }

        /// <summary>
        /// Create data structures from model
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <param name="channel"></param>
        private static void CreateStructure(ZalratorDeviceModel deviceModel, Item channel, CancellationToken cancellationToken)
        {
            Item device = null;

            // The device is created first so that groups and data points can be attached to it;
            // the callback sets the bus address on the parameter object.
            GlobalContext.UIContext.Send(_ =>
            {
                device = CreateDevice(channel, deviceModel.Name, new ZalratorDbNetDeviceParameters(), (dev, dp) =>
                {
                    ZalratorDbNetDeviceParameters.DeviceAddressProperty.Set(dp, (byte)deviceModel.DbnetAddress);

                    // The link parameters are read from the device just created; only a UDP link
                    // takes the password, host and port, and any other link gets password 0.
                    var lp = DeviceProperties.DeviceLinkParameters.Get(dev);
                    if (lp is DeviceUdpLinkParameters)
                    {
                        ZalratorDbNetDeviceParameters.PasswordProperty.Set(dp, deviceModel.Password);

                        DeviceUdpLinkParameters.DeviceIpAddressProperty.Set(lp, deviceModel.Host);
                        DeviceUdpLinkParameters.DevicePortProperty.Set(lp, (uint)deviceModel.Port);
                    }
                    else
                    {
                        ZalratorDbNetDeviceParameters.PasswordProperty.Set(dp, 0u);
                    }
                });
            }, null);

            // Cancellation is checked once per group, so a partly built device keeps the groups
            // created before the request.
            foreach (var group in deviceModel.Groups)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                Item groupItem = CreateGroup(device, group.Name, new ZalratorDbNetGroupParameters(), group.GroupType, (itm, parms) =>
                {
                    // Write-only groups are marked to send changes only; read-only groups keep the
                    // default.
                    if (group.GroupType == GroupTypeEnum.WriteOnly)
                    {
                        GroupParameters.ChangesOnlyProperty.Set(parms, true);
                    }

                    ZalratorDbNetGroupParameters.FunctionProperty.Set(parms, group.Function);
                    ZalratorDbNetGroupParameters.WIDProperty.Set(parms, group.Wid);
                    ZalratorDbNetGroupParameters.VariableTypeProperty.Set(parms, group.VariableType);
                    ZalratorDbNetGroupParameters.MatrixRowProperty.Set(parms, group.MatrixRow);
                    ZalratorDbNetGroupParameters.MatrixColumnProperty.Set(parms, group.MatrixColumn);
                    ZalratorDbNetGroupParameters.MatrixRowCountProperty.Set(parms, group.MatrixRowCount);
                    ZalratorDbNetGroupParameters.MatrixColumnCountProperty.Set(parms, group.MatrixColumnCount);
                });

                // Data points are created in model order under the device, each linked to the
                // group item just made.
                foreach (var dp in group.DataPoints)
                {
                    Item dataPointItem = CreateDataPoint(device, groupItem, dp.Name, new ZalratorDbNetDataPointParameters(),
                        (itm, parms) =>
                        {
                            itm.Set(DataPointProperties.TypeProperty, dp.StType);
                            // A point with an array size above zero is set up as an array of that
                            // length, otherwise as a built-in scalar.
                            itm.Set(DataPointProperties.CommValueTypeProperty, dp.ArraySize > 0 ? VariableType.Array : VariableType.BuiltIn);
                            itm.Set(DataPointProperties.ArrayTypeLength, dp.ArraySize);
                            ZalratorDbNetDataPointParameters.DataOffsetProperty.Set(parms, (ushort)dp.DataOffset);
                            ZalratorDbNetDataPointParameters.BitOffsetProperty.Set(parms, (byte)dp.BitOffset);
                            ZalratorDbNetDataPointParameters.ByteCountProperty.Set(parms, (ushort)dp.ByteCount);

                            // The linear transform is added only when it changes the value, i.e. k
                            // differs from 1 or q from 0; both are written in invariant format so
                            // the decimal point does not depend on the locale.
                            if (dp.K != 1 || dp.Q != 0)
                            {
                                var point = new TransformParameters(
                                    LibraryElementReference.Create("$lib$.$core$.$v1_0$.$linear$")
                                    , new[] { new ArgumentDefinition
                                    {
                                        Name = "k".AsIdentifier(),
                                        Value = dp.K.ToString(CultureInfo.InvariantCulture)
                                    }
                                    , new ArgumentDefinition
                                    {
                                        Name = "q".AsIdentifier(),
                                        Value = dp.Q.ToString(CultureInfo.InvariantCulture)
                                    } });

                                DataPointProperties.TransformParametersProperty.Set(itm, point);
                            }
                        });

                    // The item reference stored on the model lets the couple loop below find the
                    // created read and write items.
                    dp.DataPoint = ItemReference.Create(dataPointItem);
                }
            }

            // Each couple key is the read point's model and its value holds the write point's
            // model, and both were resolved to items in the loop above.
            foreach (var pair in deviceModel.Couples)
            {
                CreateCouple(device, pair.Key.DataPoint.Element, pair.Value.WriteDataPoint.DataPoint.Element, pair.Value.Name);
            }
        }

        /// <summary>
        /// Create and structure for single data point
        /// </summary>
        /// <param name="point"></param>
        /// <param name="groups"></param>
        /// <param name="couples"></param>
        private static void GenerateDataPointsWithGroups(ZalratorPoint point, out IEnumerable<ZalratorGroupModel> groups, out IDictionary<ZalratorDataPointModel, ZalratorCoupleModel> couples)
        {
            // Builds only plain models and creates no items, so all item creation stays in
            // CreateStructure.
            List<ZalratorGroupModel> _groups = new List<ZalratorGroupModel>();
            Dictionary<ZalratorDataPointModel, ZalratorCoupleModel> _couples = new Dictionary<ZalratorDataPointModel, ZalratorCoupleModel>();

            // An exploded point gets one read group covering the whole matrix and one scalar data
            // point per cell.
            if (point.Explode)
            {
                // ZalraTor point is matrix and exploded will be read array of DataPoints one for each item and group for each DataPoint
                ZalratorGroupModel group = new ZalratorGroupModel
                {
                    Name = "group_" + point.Name,
                    GroupType = GroupTypeEnum.ReadOnly,
                    Function = ZalratorDbNetFunction.Variable,
                    Wid = point.HwAddress.Element,
                    VariableType = point.HwAddress.VariableType,
                    MatrixRow = 0,
                    MatrixColumn = 0,
                    MatrixRowCount = point.HwAddress.MatrixRowsCount,
                    MatrixColumnCount = point.HwAddress.MatrixColumnsCount
                };
                _groups.Add(group);

                // An exploded scalar leaves only the empty read group, because only the matrix
                // types create cells.
                switch (point.HwAddress.VariableType)
                {
                    case ZalratorDbnetVariableType.Integer:
                    case ZalratorDbnetVariableType.Long:
                    case ZalratorDbnetVariableType.Float:
                        break;

                    case ZalratorDbnetVariableType.MatrixInteger:
                    case ZalratorDbnetVariableType.MatrixLong:
                    case ZalratorDbnetVariableType.MatrixFloat:

                        // Cells are walked row by row, and the suffix names the column first,
                        // counting from one; e.g. r=0, c=2 gives "_3x1".
                        for (int r = 0; r < point.HwAddress.MatrixRowsCount; r++)
                            for (int c = 0; c < point.HwAddress.MatrixColumnsCount; c++)
                            {
                                string idx = $"_{c + 1}x{r + 1}";
                                string name = point.Writable ? point.Name + idx + "_read" : point.Name + idx;

                                uint arraySize = 0;
                                var stType = SetVarTypeAndStType(point, out arraySize);

                                // Size is the type size from BackendHelpers divided by 8 and at
                                // least 1, or 0 when the type is not resolved.
                                int size = stType.IsResolved ? Math.Max(1, BackendHelpers.GetTypeSize(stType.Element as ElementaryType) / 8) : 0;

                                // The cell offset is (r * columns + c) * size; e.g. with 3 columns
                                // and size 4, the cell at r=1, c=2 lies at (1*3+2)*4 = 20.
                                ZalratorDataPointModel dataPoint = new ZalratorDataPointModel
                                {
                                    Name = name,
                                    StType = stType,
                                    ArraySize = arraySize,
                                    DataOffset = (UInt16)(((r * point.HwAddress.MatrixColumnsCount) + c) * size),
                                    BitOffset = 0,
                                    ByteCount = size,
                                    K = point.Multiply,
                                    Q = point.Addition,
                                };

                                group.DataPoints.Add(dataPoint);

                                // A writable cell gets its own write-only group addressed to that
                                // single cell by row and column, and a couple that joins the
                                // "_read" point and the "_write" point.
                                if (point.Writable)
                                {
                                    ZalratorGroupModel writegroup = new ZalratorGroupModel
                                    {
                                        Name = "group_" + point.Name + idx,
                                        GroupType = GroupTypeEnum.WriteOnly,
                                        Function = ZalratorDbNetFunction.Variable,
                                        Wid = point.HwAddress.Element,
                                        VariableType = point.HwAddress.VariableType, // Used only for StType variable type
                                        MatrixRow = (ushort)r,
                                        MatrixColumn = (ushort)c,
                                        MatrixRowCount = 1, // Write is allocated per variable
                                        MatrixColumnCount = 1,
                                    };
                                    _groups.Add(writegroup);

                                    string nameWrite = point.Name + idx + "_write";

                                    ZalratorDataPointModel dataPointWrite = new ZalratorDataPointModel
                                    {
                                        Name = nameWrite,
                                        StType = stType, // Is same as read data point StType
                                        ArraySize = arraySize,
                                        DataOffset = 0, // Same as previous read group
                                        BitOffset = 0,
                                        ByteCount = size,
                                        K = point.Multiply,
                                        Q = point.Addition
                                    };

                                    writegroup.DataPoints.Add(dataPointWrite);

                                    // Keyed by the read model, so each read point can be part of
                                    // only one couple.
                                    _couples.Add(dataPoint, new ZalratorCoupleModel
                                    {
                                        Name = point.Name + idx,
                                        WriteDataPoint = dataPointWrite
                                    });
                                }
                            }

                        break;
                }
            }
            else
            {
                // A point that is not exploded is read as a whole through one group: a scalar
                // gives one value and a matrix gives one array of rows times columns.
                ZalratorGroupModel readGroup = new ZalratorGroupModel
                {
                    Name = "group_" + point.Name,
                    GroupType = GroupTypeEnum.ReadOnly,
                    Function = ZalratorDbNetFunction.Variable,
                    Wid = point.HwAddress.Element,
                    VariableType = point.HwAddress.VariableType, // Used only for StType variable type
                    MatrixRow = 0,
                    MatrixColumn = 0,
                    MatrixRowCount = point.HwAddress.MatrixRowsCount,
                    MatrixColumnCount = point.HwAddress.MatrixColumnsCount,
                };
                _groups.Add(readGroup);

                uint arraySize = 0;
                var stType = SetVarTypeAndStType(point, out arraySize);

                int size = stType.IsResolved ? Math.Max(1, BackendHelpers.GetTypeSize(stType.Element as ElementaryType) / 8) : 0;

                // The suffix "_read" is added only when a write partner exists, so read-only
                // points keep the plain name.
                string name = point.Writable ? point.Name + "_read" : point.Name;

                ZalratorDataPointModel dataPoint = new ZalratorDataPointModel
                {
                    Name = name,
                    StType = stType,
                    ArraySize = arraySize,
                    DataOffset = 0, // Dec: 0 Hex: 0x000
                    BitOffset = 0,
                    ByteCount = size,
                    K = point.Multiply,
                    Q = point.Addition
                };

                readGroup.DataPoints.Add(dataPoint);

                // The write group covers the same element and matrix size as the read group, and
                // its name ends in "_write" so it does not clash with the read group.
                if (point.Writable)
                {
                    ZalratorGroupModel writeGroup = new ZalratorGroupModel
                    {
                        Name = "group_" + point.Name + "_write",
                        GroupType = GroupTypeEnum.WriteOnly,
                        Function = ZalratorDbNetFunction.Variable,
                        Wid = point.HwAddress.Element,
                        VariableType = point.HwAddress.VariableType, // Used only for StType variable type
                        MatrixRow = 0,
                        MatrixColumn = 0,
                        MatrixRowCount = point.HwAddress.MatrixRowsCount,
                        MatrixColumnCount = point.HwAddress.MatrixColumnsCount,
                    };
                    _groups.Add(writeGroup);

                    string nameWrite = point.Name + "_write";

                    ZalratorDataPointModel dataPointWrite = new ZalratorDataPointModel
                    {
                        Name = nameWrite,
                        StType = stType, // Is same as read data point StType
                        ArraySize = arraySize,
                        DataOffset = 0, // Same as previous read group
                        BitOffset = 0, // Dec: 0 Hex: 0x0
                        ByteCount = size,
                        K = point.Multiply,
                        Q = point.Addition,
                    };

                    writeGroup.DataPoints.Add(dataPointWrite);

                    // The couple takes the point's plain name, which CreateCouple may still change
                    // to avoid a clash.
                    _couples.Add(dataPoint,
                        new ZalratorCoupleModel
                        {
                            Name = point.Name,
                            WriteDataPoint = dataPointWrite
                        });
                }
            }

            // Add to collection all groups
            groups = _groups;
            couples = _couples;
        }

        /// <summary>
        /// The device name is built from the station key, e.g. key 88 gives "device_88"; link data
        /// is taken from what the ini file stored on the station.
        /// </summary>
        private static void GeneratePoints(Item channel, int serialNumber, ZalratorMap station, CancellationToken cancellationToken)
        {
            List<ZalratorPoint> points = station.Points;

            ZalratorDeviceModel zalratorDeviceModel = new ZalratorDeviceModel()
            {
                Name = "device_" + serialNumber,
                DbnetAddress = station.DbnetAddress,
                Password = station.Password,
                Host = station.Host,
                Port = station.Port
            };

            // Stopping early still builds the structure for the points collected so far.
            for (int i = 0; i < points.Count && !cancellationToken.IsCancellationRequested; i++)
            {
                IEnumerable<ZalratorGroupModel> groups = null;
                IDictionary<ZalratorDataPointModel, ZalratorCoupleModel> pointsCouples = null;

                GenerateDataPointsWithGroups(points[i], out groups, out pointsCouples);

                zalratorDeviceModel.Groups.AddRange(groups);
                zalratorDeviceModel.Couples.AddRange(pointsCouples);
            }

            // Called only after all points are collected, so every couple refers to a data point
            // model that is created in the same pass.
            CreateStructure(zalratorDeviceModel, channel, cancellationToken);
        }

        /// <summary>
        /// Reports against the controller with the import category; the message is expected to be
        /// translated already.
        /// </summary>
        private static void EmitWarning(Item item, Item[] items, string msg)
        {
            CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent
            {
                Item = item,
                SubItems = items,
                Category = GT._(ZalratorImportCategory),
                Message = msg
            });
        }

        /// <summary>
        /// Same shape as EmitWarning but reported as an error.
        /// </summary>
        private static void EmitError(Item item, Item[] items, string msg)
        {
            CommonTaskHelpers.EmitError(new CommonTraceEntryContent
            {
                Item = item,
                SubItems = items,
                Category = GT._(ZalratorImportCategory),
                Message = msg
            });
        }

        /// <summary>
        /// Reads "[udp]" or "[com]" sections of key=value lines; values build up in the work object
        /// and are copied to stations when a "station" key appears, so that key must follow the
        /// settings it should use.
        /// </summary>
        private static void LoadZalratorIni(Item controller, string filename, ref ZalratorStations stations)
        {
            using (StreamReader input = System.IO.File.OpenText(filename))
            {
                // Splitting on every '=' keeps only the text before the second '=' as the value.
                char[] splitter = { '=' };
                string section = "";

                HwWorkClass data = new HwWorkClass();

                while (!input.EndOfStream)
                {
                    string line = input.ReadLine().Trim();

                    if (line != "")
                    {
                        // The section name is taken from between the first and the last character,
                        // and is compared ignoring case.
                        if (line[0] == '[')
                        {
                            // nova sekce - "udp" nebo "com"
                            section = line.Substring(1, line.Length - 2).ToLowerInvariant();

                            // An unknown section only warns and does not clear the work object, so
                            // its keys are still read and add to the previous values.
                            if (section != "udp" && section != "com")
                            {
                                EmitWarning(controller, new Item[0], SH.Format(GT._("Unknown section in hw.ini file '{0}'"), section));
                            }
                            else
                            {
                                // vyprazdnen temp struktury
                                data.Clear();
                            }
                        }
                        else
                        {
                            // An unknown key warns and is otherwise ignored.
                            string[] splittedLine = line.Split(splitter);

                            string key = (splittedLine.Length > 0 ? splittedLine[0].Trim().ToLowerInvariant() : "");
                            string value = (splittedLine.Length >= 2 ? splittedLine[1].Trim() : "");

                            IEnumerable<string> serialNumbers;

                            switch (key)
                            {
                                case "address":
                                    data.Address = value;
                                    break;

                                case "port":
                                    data.Port = value;
                                    break;

                                case "password":
                                    data.Password = value;
                                    break;

                                case "speed":
                                    data.BaudRate = value;
                                    break;

                                case "offset":
                                    data.Offset = value;
                                    break;

                                // The value may list several numbers separated by commas, and each
                                // one is handled in turn with the current section's settings.
                                case "station":
                                    serialNumbers = (value.Contains(",") ? value.Split(',') : new[] { value });

                                    // pokud jsou nalezeny ovladace, zkopiruji se data
                                    int offset = 0;

                                    try
                                    {
                                        // An offset that does not parse is treated as 0.
                                        offset = XmlConvert.ToInt32(data.Offset);
                                    }
                                    catch
                                    {
                                    }

                                    foreach (var sn in serialNumbers)
                                    {
                                        int serialNumber = XmlConvert.ToInt32(sn);
                                        // The bus address is the station number minus the offset;
                                        // e.g. station 88 with offset 85 gives address 3.
                                        int dbnetSerial = serialNumber - offset;

                                        // Only addresses from 1 to 255 are used, and only stations
                                        // already loaded from a db file are updated, so the
                                        // station images must be loaded first.
                                        if (dbnetSerial >= 1 && dbnetSerial <= 255 && stations.Exists(serialNumber))
                                        {
                                            ZalratorMap station = stations[serialNumber];
                                            station.DbnetAddress = (byte)dbnetSerial;
                                            station.Host = data.Address;
                                            station.Port = XmlConvert.ToInt32(data.Port);
                                            // An empty password or baud rate becomes 0; port,
                                            // password and baud rate that do not parse throw and
                                            // end the import.
                                            station.Password = data.Password != null && data.Password != ""
                                                ? XmlConvert.ToUInt32(data.Password) : 0;
                                            station.BaudRate = data.BaudRate != null && data.BaudRate != "" ? XmlConvert.ToUInt32(data.BaudRate) : 0;
                                            station.Udp = section == "udp";
                                        }
                                    }

                                    break;

                                default:
                                    EmitWarning(controller, new Item[0], SH.Format(GT._("Unknown key in hw.ini file '{0}' with value '{1}'"), key, value));
                                    break;
                            }
                        }
                    }
                }

                input.Close();
            }
        }

        #endregion Helper methods

        #region Actual task

        /// <summary>
        /// Loads all db.*.ini station images and hw.ini addresses from the directory of the selected file
        /// and creates a device with groups and data points for each station
        /// </summary>
        /// <param name="param"></param>
        [Task(ImportDeviceDefinitionBundleKey)]
        private static bool ImportDeviceDefinition(ImportDeviceDefinitionParams param)
        {
            // The status is reset here because the final lines overwrite it on both success and
            // failure.
            TaskInstance.Current.OperationStatus = "Importing";
            TaskInstance.Current.CompletionStatus = 0;

            bool result = false;

            // The controller is looked up once and used as the item for every warning and error of
            // this run.
            var controller = param.Device.ParentsFirstOrDefault("controller");
            try
            {
                // Only the directory is used to search for station images, while the selected file
                // itself is read as the ini file.
                if (File.Exists(param.FileName))
                {
                    string file = Path.GetDirectoryName(param.FileName);

                    // generator vytvori strukturu
                    // pri importu jsou sezbirany informace o vsech stanicich
                    // pote probehne generovani item a optimalizace struktury

                    ZalratorStations stations = new ZalratorStations();

                    // 0% - 10%
                    var files = Directory.EnumerateFiles(file, "db.*");
                    // The file list is enumerated twice, once to count and once to load, and the
                    // count is used to scale the first 10 percent of progress.
                    int pos = 0, count = files.Count();
                    if (count > 0)
                    {
                        // All station images are loaded before the ini file, which updates only
                        // stations that already exist.
                        foreach (var f in files)
                        {
                            // "db.85.ini" gives slot offset 85 in the plain format,
                            // "db.ext.85.ini" gives 85 in the extended format, and "db.ini" or
                            // "db.ext.ini" give 0; files not ending in "ini" are skipped.
                            string[] idxarr = Path.GetFileName(f).Split('.');

                            if (idxarr.Length >= 2 && idxarr[idxarr.Length - 1] == "ini")
                            {
                                // 0 - db
                                // 1 - 85
                                // 2 - ini

                                // nebo

                                // 0 - db
                                // 1 - ext
                                // 2 - 85
                                // 3 - ini

                                bool extended = idxarr.Length >= 3 && idxarr[1] == "ext";
                                int index = 0;

                                if (extended)
                                {
                                    index = idxarr.Length >= 4 ? XmlConvert.ToInt32(idxarr[2]) : 0;
                                }
                                else
                                {
                                    index = idxarr.Length >= 3 ? XmlConvert.ToInt32(idxarr[1]) : 0;
                                }

                                LoadStationImage(f, extended, index, ref stations);
                            }

                            // Uses floating-point division, so with 4 files the values are 0, 2.5,
                            // 5 and 7.5.
                            TaskInstance.Current.CompletionStatus = 10.0 * pos / count;
                            pos++;
                        }

                        // definice hw.ini adres
                        LoadZalratorIni(controller, param.FileName, ref stations);

                        if (stations != null)
                        {
                            pos = 0;
                            count = stations.Count();

                            // 10% - 100% je tvorba a optimalizace
                            foreach (var station in stations)
                            {
                                TaskInstance.Current.OperationStatus = SH.Format(GT._("Import channel no. {0}"),
                                    station.Key);

                                // Each station becomes a device under the selected item, which
                                // acts as the channel.
                                GeneratePoints(param.Device, station.Key, station.Value, param.CancellationToken);

                                // Integer arithmetic and the value of pos before the increment, so
                                // with 3 stations the steps are 10, 40 and 70; 100 is set at the
                                // end.
                                TaskInstance.Current.CompletionStatus = 10 + 90 * pos / count;
                                pos++;

                                if (param.CancellationToken.IsCancellationRequested)
                                    break;
                            }

                            result = true;
                        }
                    }
                    else
                    {
                        // Without any db.* file nothing is built and the result stays false, but
                        // no exception is raised.
                        DeployTask.EmitError(param.Device.ParentsFirstOrDefault("controller"), new[] { param.Device },
                            GT._("Cannot find file db.ini or db.ext.ini in selected directory"));
                    }
                }
                else
                {
                    throw new Exception(GT._("Requested file doesn't exists"));
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading, parsing or generation lands here and is reported
                // with its message against the controller.
                result = false;

                EmitError(controller, new Item[] { param.Device }, ex.Message);

                TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                TaskInstance.Current.CompletionStatus = 100;
            }

            // Runs after both success and failure, and sets the final status, result and 100
            // percent completion.
            TaskInstance.Current.OperationStatus = GT._("Operation finished.");
            TaskInstance.Current.OperationResult = (result ? TaskOperationResult.Success : TaskOperationResult.Failure);
            TaskInstance.Current.CompletionStatus = 100;

            return result;
        }

        #endregion Actual task
    }
}
