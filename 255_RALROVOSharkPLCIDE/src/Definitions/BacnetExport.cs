/*
 * Builds a BACnet EDE export as four CSV files (object types, state texts, units and EDE records)
 * from the PLC variables that are mapped to BACnet devices. ExportCsvEdeFile gathers metadata from
 * every code project and keeps the entries that have a BACnet instance for the channel's parent
 * PLC. For each variable with a resolved assigned device, it adds an object type, a unit text, a
 * device record (once per device instance) and a variable record with state texts and limits to
 * one shared Model. The files are written only after every variable has been processed, and any
 * exception is shown in a message box instead of propagating.
 */
using Bindable.Linq.Combinators;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Undo;
using RALROVO.ApplicationModel.ManagingTypes;
using RALROVO.AppCore.Actions;
using RALROVO.AppCore.Parameters;
using RALROVO.AppCore.ShellObjects;
using RALROVO.AppCore.ValueEditors;
using RALROVO.AppCore.ValueEditors.ItemReferenceEditor;
using RALROVO.Bacnet.Ede;
using RALROVO.Core.Collections;
using RALROVO.Core.Diagnostics;
using RALROVO.Core.Exceptions;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.ObjectModel.Design;
using RALROVO.Core.Persistence;
using RALROVO.Core.Reflection;
using RALROVO.Core.Text;
using RALROVO.Core.Text.Dependencies;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.ST.Definitions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.BuildEngine.Tasks;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Common;
using RALROVO.SharkPLC.IDE.Definitions.Diagnostics;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.PortableExpressions;
using RALROVO.SharkPLC.IDE.Definitions.Refactor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using static RALROVO.SharkPLC.IDE.Definitions.Tasks.SetupImage;
using RALROVO.SharkPLC.IDE.Definitions.Undo;
using RALROVO.SharkPLC.IDE.Definitions.View.DataPoints;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.ImageParser;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RALROVO.AppCore.ObjectModel;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Stateless helper; all members are static and share data only through the Model passed
    /// between them.
    /// </summary>
    public class BacnetExport
    {
        /// <summary>
        /// Exports the BACnet project, creating EDE CSV files
        /// </summary>
        internal static async Task ExportCsvEdeFile(BacnetEdeExportInfo bacnetEdeExportInfo, Item channel)
        {
            // Both the deliberate exceptions below (missing persistent map, uncompiled project)
            // and unexpected ones end the whole export here, before any file is written if they
            // occur inside the loop.
            try
            {
                var model = InitializeModel(channel);
                // The PLC is the channel's parent; its reference is what BACnet instances are
                // matched against.
                var plcItem = channel.Parent as Item;
                var plcItemReference = plcItem.GetRef();

                // Called before the variables are read; its return value is not used here.
                BacnetServerDeploy.GetMappedVariables(plcItem);

                // Flattens the metadata of every "project" item in the global "codeproj" lookup
                // into one sequence of reference/metadata pairs.
                var metaProjects =
                    ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"])
                        .WhereIsItem("project")
                        .OfType<Item>()
                        .Select(project => project.Get(LibraryModel.MetadataProperties.Metadata))
                        .SelectMany(m => m);

                // Device object instances whose device record was already added, so a device
                // shared by many variables gets only one record.
                var handledDevices = new HashSet<uint>();

                // This pre-filter already checks TryGetInstance; the loop checks again because it
                // needs the instance and channel index it returns.
                var variables = GetVariablesToExport(plcItemReference, metaProjects);

                // Reassigned for each variable by TryGetExistingRef and then used as the key into
                // the device's persistent id map.
                VariableModelReference optvar = null;

                // One generator serves every variable; it is disposed once the loop ends.
                using (var referenceGenerator = StateTextsReferenceNumberGenerator.GetGenerator())
                {
                    foreach (var variableModel in variables)
                    {
                        if (variableModel == null) // doing this per variableModel to see if any are null
                            continue;

                        // Variables without an existing reference cannot be looked up in the
                        // persistent map, so they are skipped.
                        if (!variableModel.TryGetExistingRef(out optvar))
                            continue;
                        
                        var metadata = optvar.GetMetadata();
                        if (metadata == null)
                            continue;

                        if (!PropertyGridRulesBacnetProperties.TryGetInstance(
                            metadata,
                            plcItemReference,
                            out var bacnetVariableInstance,
                            out var channelIndex
                        ))
                            continue;
                        // A variable with no device, or with a device reference that does not
                        // resolve, is silently left out of the export.
                        if (bacnetVariableInstance.AssignedDevice == null || !bacnetVariableInstance.AssignedDevice.IsResolved)
                            continue;

                        /* Device Data */
                        var device = bacnetVariableInstance.AssignedDevice.Element;
                        // The persistent map links each variable reference to its packed BACnet
                        // object identifier.
                        var persistentMap = BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(device);
                        if (persistentMap == null)
                            throw new ArgumentException(SH.Format(GT._("{0} has not a persistent map."), device.GetName()));
                        var varModelRefIdMap = persistentMap as Dictionary<VariableModelReference, uint>;

                        /* Data Point Base Properties */
                        var dataPointType = variableModel.Get(PropertyGridRulesBacnetProperties.DataPointTypeTemp);
                        // The normalized type drives both the object-type record and whether
                        // hi/low limits are written.
                        dataPointType = BacnetServerDeploy.NormalizeDataPointType(dataPointType);
                        var networkAddress = BacnetDeviceParameters.NetworkAddressProperty.Get(DeviceProperties.DeviceParameters.Get(device));

                        /* Create object type record */
                        var objectTypeTxt = dataPointType.ToString();
                        // Registers the type's numeric id with its text name for the object-types
                        // file.
                        var objectTypeId = BacnetHelpers.GetObjectTypeID(objectTypeTxt);
                        model.AddObjectType(objectTypeId, objectTypeTxt);

                        /* Create a EDE record */
                        if (!varModelRefIdMap.TryGetValue(optvar, out var objectInstance))
                        {
                            throw new System.InvalidOperationException(GT._("Project must be compiled. Please compile the project and export the EDE file again."));
                        }

                        // Maps the unit metadata to a BACnet unit code, then to its name; the unit
                        // node returned by the model supplies the code written to the record.
                        BacnetDataPointDummyProperties.TryGetBacnetUnit(metadata.GetSafe(BaseProperties.UnitProperty), out uint unitCode);
                        BacnetDataPointDummyProperties.TryGetBacnetUnitName(unitCode, out var unitName);
                        var unitNode = model.AddUnitText(unitCode, unitName);

                        // When the device has no parameters, no device record is added and
                        // deviceObjectInstance stays uint.MaxValue, which is then written as
                        // 4294967295 in the variable record.
                        if (GetDeviceObjectInstance(device, out uint deviceObjectInstance)
                            && !handledDevices.Contains(deviceObjectInstance))
                        {
                            var deviceRecord = GetDeviceRecord(device, deviceObjectInstance);
                            handledDevices.Add(deviceObjectInstance);
                            model.AddRecord(deviceRecord);
                        }

                        // The identifier packs the BACnet object type above bit 22 and the
                        // instance number in the low 22 bits; e.g. (2 << 22) | 5 = 8388613 gives
                        // type 2 and instance 5.
                        var dataPointTypeLowByte = (BacnetDataPointType)(objectInstance >> 22);

                        // Prefers the full path identifier and falls back to the name of the
                        // parent-or-self variable.
                        var variableName = variableModel.GetFullPathIdent() == null
                            ? variableModel.VariableModelParentOrSelf.Variable.FullNameIdentifier.OptEscapedValue
                            : variableModel.GetFullPathIdent().OptEscapedValue;

                        // Keys are the EDE column names; object-name falls back to the variable
                        // name when no data point name is set.
                        var variableRecord = new Record(new Dictionary<string, string>
                        {
                            { "keyname", variableName },
                            { "device obj.-instance", deviceObjectInstance.ToString(CultureInfo.InvariantCulture) },
                            { "object-name", variableModel.Get(PropertyGridRulesBacnetProperties.DataPointNameTemp) ?? variableName },
                            { "object-type", ((uint)dataPointTypeLowByte).ToString(CultureInfo.InvariantCulture) },
                            { "object-instance", (objectInstance & 0x3FFFFF).ToString(CultureInfo.InvariantCulture) },
                            { "unit-code", unitNode.Code.ToString(CultureInfo.InvariantCulture) },
                        });
                        // State texts are added only for enumerated types and limits only for
                        // analog types, so other records lack those columns.
                        AddStates(variableRecord, model, variableModel, referenceGenerator);
                        AddHiLowLimits(variableRecord, dataPointType, metadata);

                        model.AddRecord(variableRecord);
                    } // foreach
                }

                // The four files share the export name and differ by suffix.
                WriteContent(GetCsvFileName(bacnetEdeExportInfo, "_ObjTypes"), model.CsvExportObjectTypes());
                WriteContent(GetCsvFileName(bacnetEdeExportInfo, "_StateTexts"), model.CsvExportStateTexts());
                WriteContent(GetCsvFileName(bacnetEdeExportInfo, "_Units"), model.CsvExportUnits());
                WriteContent(GetCsvFileName(bacnetEdeExportInfo, "_EDE"), model.CsvExportEde());
            }
            catch (Exception e)
            {
                // The message is shown to the user; the returned task completes without a fault.
                RALROVO.SharkPLC.IDE.Controls.MessageBox.Show(e.Message, GT._("Bacnet EDE Export"));
            }
        }

        private static Model InitializeModel(Item channel)
        {
            string author;
            // Takes the first configuration item flagged as the active root, or null when none is
            // flagged.
            var activeCfg = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["configuration"]).OfType<Item>().Where(x => ItemProperties.IsActiveConfigurationRootProperty.Get(x)).FirstOrDefault();
            author = activeCfg != null ? ItemProperties.Author.Get(activeCfg) : "<unknown>";
            var projectName = ControllerProperties.MetaProjectName.Get(channel.Parent) ?? "<undefined>";
            // A null or empty author becomes string.Empty in the header.
            var fileHeader = new Model(string.IsNullOrEmpty(author) ? string.Empty : author)
            {
                ProjectName = projectName,
                TimeStampOfLastChange = DateTime.Now.ToString("s")
            };
            return fileHeader;
        }

        /// <summary>
        /// Only targets that are VariableModelReference survive OfType; their Element values are
        /// returned and may be null, hence the null check in the loop.
        /// </summary>
        private static VariableModel[] GetVariablesToExport(ItemReference plcItemReference, IEnumerable<KeyValuePair<IModuleScopedReference, Metadata>> documentsMetadata) =>
            documentsMetadata.Where(kvp =>
                PropertyGridRulesBacnetProperties.TryGetInstance(kvp.Value, plcItemReference, out var _, out var __)
            ).Select(t => t.Value.Target).OfType<VariableModelReference>().Select(r => r.Element).ToArray();


        private static bool GetDeviceObjectInstance(Item device, out uint deviceObjectInstance)
        {
            // uint.MaxValue is the value left behind when the method returns false.
            deviceObjectInstance = uint.MaxValue;
            var deviceParameters = DeviceProperties.DeviceParameters.Get(device);
            if (deviceParameters == null)
                return false;
            deviceObjectInstance = BacnetDeviceParameters.DeviceInstanceProperty.Get(deviceParameters);
            return true;
        }

        private static Record GetDeviceRecord(Item device, uint deviceObjectInstance)
        {
            // Keyname and object-name are both the device name, and object-instance equals the
            // device instance; no unit code is set.
            return new Record(new Dictionary<string, string>
            {
                { "keyname", device.GetName() },
                { "device obj.-instance", deviceObjectInstance.ToString(CultureInfo.InvariantCulture) },
                { "object-name", device.GetName() },
                { "object-type", ((uint)Hw.BacnetObject.Device).ToString(CultureInfo.InvariantCulture) },
                { "object-instance", deviceObjectInstance.ToString(CultureInfo.InvariantCulture) },
            });
        }

        private static void AddStates(Record variableRecord, Model model, VariableModel variableModel, StateTextsReferenceNumberGenerator referenceNumberGenerator)
        {
            // Non-enumerated types leave the record without a state-text reference.
            if (variableModel.Type is EnumeratedType enumeratedType)
            {
                var stateValues = new List<string>();
                // Values are collected in declaration order, which fixes the order of the state
                // texts.
                for (int i = 0; i < enumeratedType.Values.Count(); i++)
                    stateValues.Add(enumeratedType.Values[i].Value);
                // The reference number is requested by the enumerated type's full name.
                var referenceNumber = referenceNumberGenerator.GetReferenceNumber(enumeratedType.FullNameIdentifier.OptEscapedValue);
                model.AddStateTexts(referenceNumber, stateValues);
                variableRecord.SetValue("state-text-reference", referenceNumber.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static void AddHiLowLimits(Record variableRecord, BacnetDataPointType dataPointType, Metadata variableMetadata)
        {
            // Only the three analog types get limits; any other type leaves the record unchanged.
            switch (dataPointType)
            {
                case BacnetDataPointType.AnalogInput:
                case BacnetDataPointType.AnalogOutput:
                case BacnetDataPointType.AnalogValue:
                    // A limit is written only if the metadata defines it; otherwise the column is
                    // set to null.
                    var hi = CommonMetadataProperties.MaxProperty.IsDefinedFor(variableMetadata)
                        ? (double?)variableMetadata.GetSafe(CommonMetadataProperties.MaxProperty)
                        : null;
                    var low = CommonMetadataProperties.MinProperty.IsDefinedFor(variableMetadata)
                        ? (double?)variableMetadata.GetSafe(CommonMetadataProperties.MinProperty)
                        : null;
                    // Invariant culture keeps a dot as decimal separator, e.g. 12.5 is written
                    // "12.5", never "12,5".
                    variableRecord.SetValue("hi-limit", hi.HasValue ? hi.Value.ToString(CultureInfo.InvariantCulture) : null);
                    variableRecord.SetValue("low-limit", low.HasValue ? low.Value.ToString(CultureInfo.InvariantCulture) : null);
                    break;
            }
        }

        /// <summary>
        /// E.g. folder "exports", name "Plant" and suffix "_EDE" give exports\Plant_EDE.csv on
        /// Windows.
        /// </summary>
        private static string GetCsvFileName(BacnetEdeExportInfo bacnetEdeExportInfo, string fileType) => Path.Combine(bacnetEdeExportInfo.FolderPath, bacnetEdeExportInfo.Name + fileType + ".csv");

        private static void WriteContent(string fileName, string content)
        {
            // File.Create overwrites an existing file, and disposing the writer also closes the
            // underlying stream.
            using (StreamWriter writer = new StreamWriter(File.Create(fileName)))
            {
                writer.Write(content);
            }
        }
    }
}
