/*
 * Builds BACnet client devices on a channel from a CSV EDE export. ImportCsvEdeFile reads up to
 * four sibling files (object types, state texts, units and the EDE data) into an EDE Model. It
 * then walks the model's device records and creates one GeneratedDevice for each record that has a
 * key name and an object instance. Each device's variable records are spread over groups of at
 * most MaxGroupSize data points. Each data point gets BACnet parameters and default value types
 * chosen from its object type. The finished set of devices is handed to
 * ChannelHelpers.GenerateChannel in a single call.
 */
using RALROVO.Bacnet.Ede;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using RALROVO.SharkPLC.ExecutableImage;
using BacnetProperty = RALROVO.SharkPLC.IDE.Definitions.Hw.BacnetProperty;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class BacnetImport
    {
        /// <summary>
        /// Suffixes appended to the selected file's base name to find the companion files;
        /// ReadContent builds the paths.
        /// </summary>
        const string FILE_TYPE_ObjTypes = "_ObjTypes";
        const string FILE_TYPE_StateTexts = "_StateTexts";
        const string FILE_TYPE_Units = "_Units";
        const string FILE_TYPE_EDE = "_EDE";

        internal static async Task ImportCsvEdeFile(BacnetEdeImportInfo bacnetEdeImportInfo, RALROVO.ApplicationModel.Infrastructure.Document.Item channel)
        {
            try
            {
                // Each of the four files is optional here: when ReadContent finds no file, that
                // import step is simply skipped.
                var bacnetEdeModel = new Model(string.Empty);

                string bacnetObjectTypesFileContent;

                if (ReadContent(bacnetEdeImportInfo.FileName, FILE_TYPE_ObjTypes, bacnetEdeImportInfo.FileEncoding, out bacnetObjectTypesFileContent))
                {
                    bacnetEdeModel.CsvImportObjectTypes(bacnetObjectTypesFileContent);
                }

                string bacnetStateTextsFileContent;

                if (ReadContent(bacnetEdeImportInfo.FileName, FILE_TYPE_StateTexts, bacnetEdeImportInfo.FileEncoding, out bacnetStateTextsFileContent))
                {
                    bacnetEdeModel.CsvImportStateTexts(bacnetStateTextsFileContent);
                }

                string bacnetUnitsFileContent;

                if (ReadContent(bacnetEdeImportInfo.FileName, FILE_TYPE_Units, bacnetEdeImportInfo.FileEncoding, out bacnetUnitsFileContent))
                {
                    bacnetEdeModel.CsvImportUnits(bacnetUnitsFileContent);
                }

                string bacnetEdeFileContent;

                if (ReadContent(bacnetEdeImportInfo.FileName, FILE_TYPE_EDE, bacnetEdeImportInfo.FileEncoding, out bacnetEdeFileContent))
                {
                    bacnetEdeModel.CsvImportEde(bacnetEdeFileContent);
                }

                // All devices are collected into this one object, and the channel is generated
                // only after every device record has been processed.
                var generateChannelDevices = new GenerateChannelDevices();
                generateChannelDevices.Channel = channel;

                foreach (var bacnetEdeDiviceRecord in bacnetEdeModel.GetDeviceRecords())
                {
                    string bacnetEdeDiviceRecordKeyName;
                    uint bacnetEdeDiviceRecordObjectInstance;

                    // Device records that lack a keyname or an object-instance produce no device.
                    if (bacnetEdeDiviceRecord.TryGetValue("keyname", out bacnetEdeDiviceRecordKeyName) && bacnetEdeDiviceRecord.TryGetValue("object-instance", out bacnetEdeDiviceRecordObjectInstance))
                    {
                        var generatedDevice = new GeneratedDevice(bacnetEdeDiviceRecordKeyName);

                        var bacnetIpDeviceParameters = new BacnetDeviceParameters();
                        // The EDE object instance becomes the device object instance in the device
                        // parameters.
                        BacnetDeviceParameters.DeviceObjectInstanceProperty.Set(bacnetIpDeviceParameters, bacnetEdeDiviceRecordObjectInstance);

                        string bacnetEdeDiviceRecordDescription;

                        if (bacnetEdeDiviceRecord.TryGetValue("description", out bacnetEdeDiviceRecordDescription))
                        {
                            ItemProperties.NoteProperty.Set(bacnetIpDeviceParameters, bacnetEdeDiviceRecordDescription);
                        }

                        // Groups are numbered from 0, and a new group starts once the current one
                        // holds MaxGroupSize points. For example, with MaxGroupSize 10 and 25
                        // valid variables, groups 0 and 1 get 10 points each and group 2 gets 5. A
                        // MaxGroupSize of 0 or less starts a new group for every record.
                        var generatedGroupIndex = 0;
                        GeneratedGroup generatedGroup = null;

                        foreach (var bacnetEdeVariableRecord in bacnetEdeModel.GetVariableRecords(bacnetEdeDiviceRecordObjectInstance))
                        {
                            if (generatedGroup == null || generatedGroup.DataPoints.Count() >= bacnetEdeImportInfo.MaxGroupSize)
                            {
                                generatedGroup = AddGeneratedGroup(generatedDevice, generatedGroupIndex++);
                            }

                            AddGeneratedDataPoint(generatedGroup, bacnetEdeVariableRecord);
                        }

                        // Properties is a flat list of key/value pairs: the DeviceParameters key
                        // followed by its value object.
                        generatedDevice.Properties.AddRange(new object[] { DeviceProperties.DeviceParameters, bacnetIpDeviceParameters });

                        generateChannelDevices.Devices.Add(generatedDevice);
                    }
                }

                // Runs only after every device and its groups are complete.
                await ChannelHelpers.GenerateChannel(generateChannelDevices);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Creates a group named "Group n" that uses ReadProperty and starts in SingleQuery mode.
        /// AddGeneratedDataPoint switches it to MultipleQuery once the group holds a second point.
        /// </summary>
        static GeneratedGroup AddGeneratedGroup(GeneratedDevice generatedDevice, int index)
        {
            var generatedGroup = new GeneratedGroup(SH.Format("Group {0}", index));
            var bacnetGroupParameters = new BacnetGroupParameters();
            BacnetGroupParameters.GroupActionProperty.Set(bacnetGroupParameters, GroupAction.ReadProperty);
            BacnetGroupParameters.GroupQueryModeProperty.Set(bacnetGroupParameters, BacnetGroupQueryMode.SingleQuery);

            generatedGroup.Properties.AddRange(new object[] { DataPointProperties.GroupParameters, bacnetGroupParameters });
            generatedDevice.Groups.Add(generatedGroup);

            return generatedGroup;
        }

        /// <summary>
        /// Only records with an object-name, an object-instance and an object-type that parses as
        /// an int become data points; any other record is dropped without notice. The record may
        /// still have caused a new group to be opened.
        /// </summary>
        static void AddGeneratedDataPoint(GeneratedGroup generatedGroup, Record variableRecord)
        {
            string objectName;
            uint objectInstance;
            string objectType;
            int nBacnetObjectType;

            if (variableRecord.TryGetValue("object-name", out objectName) &&
                variableRecord.TryGetValue("object-instance", out objectInstance) &&
                variableRecord.TryGetValue("object-type", out objectType) &&
                int.TryParse(objectType, out nBacnetObjectType))
            {
                var generatedDataPoint = new GeneratedDatapoint(objectName);

                var bacnetDataPointParameters = new BacnetDataPointParameters();
                BacnetDataPointParameters.ObjectInstanceProperty.Set(bacnetDataPointParameters, objectInstance);
                // A numeric type with no matching BacnetObject member becomes Custom through
                // GetBacnetObject.
                BacnetDataPointParameters.ObjectTypeProperty.Set(bacnetDataPointParameters, GetBacnetObject(nBacnetObjectType));

                string variableRecordDescription;

                if (variableRecord.TryGetValue("description", out variableRecordDescription))
                {
                    ItemProperties.NoteProperty.Set(bacnetDataPointParameters, variableRecordDescription);
                }

                generatedDataPoint.Properties.AddRange(new object[] { DataPointProperties.DataPointParameters, bacnetDataPointParameters });
                // Must run after ObjectTypeProperty has been set, because it reads the type back
                // from bacnetDataPointParameters to choose the defaults.
                SetDefaultPropertyValuesByBacnetObjectTypes(generatedDataPoint, bacnetDataPointParameters);

                generatedGroup.DataPoints.Add(generatedDataPoint);

                // From the second point onward, the group's flat property list is searched for the
                // GroupParameters key, and the value that follows it is switched to MultipleQuery.
                if (generatedGroup.DataPoints.Count() > 1)
                {
                    for (var i = 0; i < generatedGroup.Properties.Count(); i++)
                    {
                        if (generatedGroup.Properties.Count() > i && generatedGroup.Properties[i] == DataPointProperties.GroupParameters)
                        {
                            var bacnetGroupParameters = generatedGroup.Properties[i + 1] as GroupParameters;

                            if (bacnetGroupParameters != null)
                            {
                                BacnetGroupParameters.GroupQueryModeProperty.Set(bacnetGroupParameters, BacnetGroupQueryMode.MultipleQuery);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Built once from every BacnetObject member and keyed by its integer value, so
        /// GetBacnetObject is a single dictionary lookup.
        /// </summary>
        static Dictionary<int, BacnetObject> m_BacnetObjectValuesDictionary = Enum.GetValues(typeof(BacnetObject)).OfType<BacnetObject>().ToDictionary(bo => (int)bo);

        /// <summary>
        /// Unknown numeric types map to BacnetObject.Custom instead of failing.
        /// </summary>
        static BacnetObject GetBacnetObject(int bacnetObjectType)
        {
            if(!m_BacnetObjectValuesDictionary.ContainsKey(bacnetObjectType))
            {
                return BacnetObject.Custom;
            }

            return m_BacnetObjectValuesDictionary[bacnetObjectType];
        }

        /// <summary>
        /// Derives a companion path from the directory, the base name with any trailing "_ede"
        /// removed (matched case-insensitively), fileType and the original extension. For example,
        /// plant_EDE.csv with "_Units" gives plant_Units.csv in the same directory, and with "_EDE"
        /// gives plant_EDE.csv again.
        /// </summary>
        static bool ReadContent(string fileName, string fileType, Encoding fileEncoding, out string content)
        {
            var fileInfo = new FileInfo(fileName);
            var fileDirectoryPath = fileInfo.Directory.FullName;
            var fileExtension = fileInfo.Extension;
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);

            if (fileNameWithoutExtension.ToLowerInvariant().EndsWith("_ede"))
            {
                fileNameWithoutExtension = fileNameWithoutExtension.Substring(0, fileNameWithoutExtension.Length - 4);
            }

            var actualFileName = Path.Combine(fileDirectoryPath, fileNameWithoutExtension + fileType + fileExtension);

            if (File.Exists(actualFileName))
            {
                content = File.ReadAllText(actualFileName, fileEncoding);

                return true;
            }

            // For the EDE data only, when no suffixed file exists, the chosen file itself is read.
            // This lets a file named without the _EDE suffix still import.
            if (fileType == FILE_TYPE_EDE && File.Exists(fileName))
            {
                content = File.ReadAllText(fileName, fileEncoding);

                return true;
            }

            // The out value is null whenever false is returned.
            content = null;

            return false;
        }

        /// <summary>
        /// Only analog, binary and multistate input, output and value objects get defaults. Every
        /// other type keeps its value type and property id unset and gets no PLC type or comm value
        /// type.
        /// </summary>
        static void SetDefaultPropertyValuesByBacnetObjectTypes(GeneratedDatapoint generatedDataPoint, BacnetDataPointParameters generatedDataPointParameters)
        {
            var bacnetObject = BacnetDataPointParameters.ObjectTypeProperty.Get(generatedDataPointParameters);

            if (bacnetObject == BacnetObject.AnalogInput || bacnetObject == BacnetObject.AnalogOutput || bacnetObject == BacnetObject.AnalogValue)
            {
                // Analog objects read PresentValue as a Real tag and map to the PLC type Real.
                BacnetDataPointParameters.ValueTypeProperty.Set(generatedDataPointParameters, BacnetTag.Real);
                BacnetDataPointParameters.PropertyIdProperty.Set(generatedDataPointParameters, BacnetProperty.PresentValue);

                generatedDataPoint.Properties.AddRange(new object[] { DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn, DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Real) });
            }
            else if (bacnetObject == BacnetObject.BinaryInput || bacnetObject == BacnetObject.BinaryOutput || bacnetObject == BacnetObject.BinaryValue)
            {
                // Binary objects read PresentValue as Enumerated but map to the PLC type Bool.
                BacnetDataPointParameters.ValueTypeProperty.Set(generatedDataPointParameters, BacnetTag.Enumerated);
                BacnetDataPointParameters.PropertyIdProperty.Set(generatedDataPointParameters, BacnetProperty.PresentValue);

                generatedDataPoint.Properties.AddRange(new object[] { DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn, DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool) });
            }
            else if (bacnetObject == BacnetObject.MultistateInput || bacnetObject == BacnetObject.MultistateOutput || bacnetObject == BacnetObject.MultistateValue)
            {
                // Multistate objects read PresentValue as Enumerated and map to the PLC type
                // Udint, which holds the state number.
                BacnetDataPointParameters.ValueTypeProperty.Set(generatedDataPointParameters, BacnetTag.Enumerated);
                BacnetDataPointParameters.PropertyIdProperty.Set(generatedDataPointParameters, BacnetProperty.PresentValue);

                generatedDataPoint.Properties.AddRange(new object[] { DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn, DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Udint) });
            }
        }
    }
}
