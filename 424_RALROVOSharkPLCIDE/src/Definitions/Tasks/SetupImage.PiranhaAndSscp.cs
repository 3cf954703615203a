/*
 * Builds the real-time communication part of a deploy image for Piranha bus channels and SSCP
 * links, and fills SSCP data points with the communication UID, byte offset and length of the
 * variables they refer to. The Piranha task walks each enabled channel of the controller, rejects
 * device trees where siblings share a bus position, then builds a channel section with its driver
 * section and hands both to the bus setup before adding the channel to the image. The SSCP task
 * runs a serial and a TCP deploy in turn. Two helpers resolve data-point addresses, one from the
 * controller's compiled image and persistent ID map, one from an executable image file on disk.
 * All of these report problems through DeployTask and by setting ContainsError on the parameters
 * they receive.
 */
#region

using System;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communication;
using RALROVO.SharkPLC.ExecutableImage.Communication.Drivers.Client.Sscp;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;
using RALROVO.Core;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static partial class SetupImage
    {
        /// <summary>
        /// Recursively checks that no two children of the same parent have equal PositionOnBus
        /// values; positions are compared only between siblings, not across tree levels. On the
        /// first duplicate it returns false and reports the pair through the out parameters,
        /// otherwise both stay null. Example: children A at position 1, B at 2 and C at 1 give i=0,
        /// j=2 as the match, so device1=A, device2=C and both loops stop.
        /// </summary>
        private static bool CheckDuplicitPositionsOnBus(DeviceTreeItem root, out Item device1, out Item device2)
        {
            bool ok = true;
            device1 = null;
            device2 = null;

            // The "&& ok" conditions end both loops as soon as any duplicate is found, whether at
            // this level or in a subtree.
            for (int i = 0; i < root.Children.Count && ok; i++)
            {
                for (int j = i + 1; j < root.Children.Count && ok; j++)
                {
                    // Every child is expected to be a DeviceTreeItem whose device carries
                    // PiranhaDeviceParameters; any other type makes the cast throw.
                    PiranhaDeviceParameters deviceParameters1 = (PiranhaDeviceParameters) DeviceProperties.DeviceParameters.Get(((DeviceTreeItem)root.Children[i]).Device);
                    PiranhaDeviceParameters deviceParameters2 = (PiranhaDeviceParameters) DeviceProperties.DeviceParameters.Get(((DeviceTreeItem)root.Children[j]).Device);
                    if (PiranhaDeviceParameters.PositionOnBusProperty.Get(deviceParameters1) == PiranhaDeviceParameters.PositionOnBusProperty.Get(deviceParameters2))
                    {
                        device1 = ((DeviceTreeItem)root.Children[i]).Device;
                        device2 = ((DeviceTreeItem)root.Children[j]).Device;
                        ok = false;
                    }
                }
                if (root.Children.Count > 0 && ok)
                {
                    // The subtree under child i is checked only while no duplicate is known, so
                    // the out values set by the recursive call are the pair that gets reported.
                    ok = ok && CheckDuplicitPositionsOnBus((DeviceTreeItem)root.Children[i], out device1, out device2);
                }
            }

            return ok;
        }


        /// <summary>
        /// Registered as a deploy task with the same name as SetupSscp and with the RecompileCode
        /// task as its dependency.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage",
            true,
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        public static void SetupImagePiranha(DeployTaskParameters deployParams)
        {
            // Errors from earlier tasks make this task skip all of its work.
            if (deployParams.ContainsError)
                return;

            // ToArray takes a snapshot of the enabled channel items before any of them is
            // processed.
            foreach (Item channelItem in deployParams.Controller.Children.WhereIsItem("channel").OfType<Item>().Where(e => EnabledProperty.Get(e)).ToArray())
            {
                // pro channel najde vsechna zarizeni pripojena na primo k masteru. Jsou kladeny do dictionary na vetve se stejnou rolou. Porty mimo piranhu nebudou prvkem dictionary
                Dictionary<DeviceRole, Item[]> devicesDictionary = channelItem.Children.WhereIsItem("device").OfType<Item>().Where(e => EnabledProperty.Get(e)).GroupBy(DeviceProperties.DeviceRoleProperty.Get).ToDictionary(e => e.Key, e => e.ToArray());
                DeviceTreeItem channelDeviceTree = GetChannelDeviceTree(channelItem, PiranhaDeviceParameters.ConnectedToDeviceProperty,
                    PiranhaDeviceParameters.ConnectedToDevicePortProperty, PiranhaDeviceParameters.PositionOnBusProperty);
                // Root devices are the children of the first master-role device; when the channel
                // has no master this is null and is passed on as-is.
                Item[] rootDevices = devicesDictionary.ContainsKey(DeviceRoleHelper.AsDeviceRoleEnum(DeviceRoleHelper.MasterRole)) ? devicesDictionary[DeviceRoleHelper.AsDeviceRoleEnum(DeviceRoleHelper.MasterRole)].First().Children.Cast<Item>().ToArray() : null;
                // Port-role devices directly under the channel, or null when there are none.
                Item[] rootPortDevices = devicesDictionary.ContainsKey(DeviceRoleHelper.AsDeviceRoleEnum(DeviceRoleHelper.PortRole)) ? devicesDictionary[DeviceRoleHelper.AsDeviceRoleEnum(DeviceRoleHelper.PortRole)] : null;
                // The tree built for the channel is checked for duplicate bus positions before any
                // section is created for it.
                if (!CheckDuplicitPositionsOnBus(channelDeviceTree, out Item duplicitDevice1, out Item duplicitDevice2))
                {
                    DeployTask.EmitError(deployParams.Controller, new[] {duplicitDevice1, duplicitDevice2}, GT._("Duplicite device positions on bus found"));
                    deployParams.ContainsError = true;
                    // Returning here leaves any remaining channels unprocessed and adds no further
                    // channel to the image.
                    return;
                }

                // The driver section is named after the output attribute found for the root
                // devices.
                string uniqueFqName = RealTimeChannelDeployHelper.GetChannelAttributeFullName(rootDevices, DataPointAttributeRole.OutputAttribute);
                // The same service-memory instance goes both to the channel section and to
                // SetupPiranhaBus, so what the bus setup puts in it is visible through the channel
                // section.
                PiranhaServiceMem slaveMemServices = new PiranhaServiceMem();
                // The channel and its driver section are written in the Piranha section versions.
                PiranhaChannelSection piranhaChannelSection = new PiranhaChannelSection(deployParams.Image,
                    Hw.Base.DeployDefinitions.ExecutableImageRealTimePiranhaChannelSectionVersion, slaveMemServices, RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelItem.GetName()))
                {
                    ClientDriverSection = new PiranhaSection(deployParams.Image, uniqueFqName, Hw.Base.DeployDefinitions.ExecutableImagePiranhaSectionVersion)
                };
                // A false result stops the whole task: this channel is not added and later
                // channels are not processed.
                if (!SetupPiranhaBus(deployParams.Controller, channelItem, piranhaChannelSection, rootPortDevices, channelDeviceTree, slaveMemServices, deployParams))
                    return;
                // The channel is added only after the bus setup succeeded, so a half-built section
                // never reaches the image.
                deployParams.Image.RealTimePartitionCommunications.AddChannels(new ChannelSection[] { piranhaChannelSection });
            }
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage",
            true,
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        private static void SetupSscp(DeployTaskParameters deployParams)
        {
            if (deployParams.ContainsError)
                return;

            try
            {
                // Each link type has its own catch, so a channel setup failure on serial is traced
                // and flagged but the TCP deploy is still attempted.
                try
                {
                    SscpDeploy sscpDeploySerial = new SscpDeploy(SerialLineLinkProtocol.Key, SscpProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(sscpDeploySerial.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("SSCP Serial deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }

                // The TCP deploy runs even when ContainsError was set by the serial attempt just
                // above.
                try
                {
                    SscpDeploy sscpDeployTcp = new SscpDeploy(TcpLinkProtocol.Key, SscpProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(sscpDeployTcp.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("SSCP TCP deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                // Any other exception type from either deploy lands here; if it comes from the
                // serial deploy, the TCP deploy is skipped.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("SSCP TCP deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Resolves the address of each SSCP data point in the device's groups against the compiled
        /// image and persistent variable ID map stored on srcDevice, and writes the results back
        /// into the data-point parameters.
        /// </summary>
        private static void ProcessGroupsForController(Item controller, Item srcDevice, RealTimeChannelDeployStructuresContainer container, Item device)
        {
            RALROVO.SharkPLC.ImageParser.Image image = CompilationProperties.ParsedVmImageProperty.Get(srcDevice);
            // The ID map supplies the communication UID, keyed by the variable's parent or the
            // variable itself.
            IdMap persistentVariableIdMap = CompilationProperties.PersistentVariableIdMapProperty.Get(srcDevice);

            foreach (Item group in container.Groups[device])
            {
                // Groups with no entry in the data-point map are skipped.
                if (!container.DataPoints.ContainsKey(group))
                    continue;
                foreach (Item dataPointItem in container.DataPoints[group])
                {
                    try
                    {
                        SscpDataPointParameters dataPointParameters = (SscpDataPointParameters) DataPointProperties.DataPointParameters.Get(dataPointItem);
                        // si zapamatuju to co jsem si vytahnul do kustomiz. Je to identifikace {variableReference,DataPointSSCP}
                        Tuple<Item, VariableAddress> dataPointForDeploy = SscpDataPointParameters.DataPointForDeployProperty.Get(dataPointParameters);
                        // Only data points that have a pending deploy tuple are resolved; the
                        // tuple is cleared afterwards in every case that throws no exception.
                        if (dataPointForDeploy != null)
                        {
                            SscpVariableAddress va = (SscpVariableAddress) dataPointForDeploy.Item2;
                            VariableModelReference var = SscpDataPointParameters.VariableProperty.Get(dataPointParameters);
                            // References without an enclosing identifier are not resolved, and
                            // their parameters keep their previous values.
                            if (var != null && var.EnclosingGlobalOrSelfIdentifier.EscapedValue != "")
                            {
                                // tady se vyda pokus najit cestu k promenne podle >>aliasu<<					
                                VariableModel variableModel = var.IsResolved ? var.Element : VariableManager.Current.Get(var);
                                // A variable model that cannot be found falls through to the else
                                // branch, which writes back whatever the address object already
                                // holds.
                                if (variableModel != null)
                                {
                                    // tady se pokousim vytahout UID parentModelu pres idMap vcetne informace jestli je to global ci static
                                    IdMapKey key = variableModel.VariableParentOrSelf.GetIdKey();
                                    // When the map has no UID for the key, nothing is written to
                                    // the parameters and no trace is emitted.
                                    if (persistentVariableIdMap.TryGetValue(key, out uint commUid))
                                    {
                                        // The UID is set before the image lookup, but it is
                                        // cleared again below if the variable's section is
                                        // missing.
                                        va.CommUid = commUid;
                                        IIdentifier path = variableModel.VariableParentOrSelf.FullNameIdentifier;
                                        IIdentifier var2Find = CasePreservingCompoundIdentifier.Create(new[]
                                        {
                                            CasePreservingIdentifier.Create(var.ModuleName),
                                            path
                                        });
                                        // ke jmene modulu pripojuju jmeno promenne {modul,model}
                                        // Jeste by se daly ziskat pres ParentModel enclosuju GVL, ale v tuhle chvili, mela by to vyhlazovaci prvid enclosunovane promenne
                                        // a tudiz nemuzu v Aliasech odchytit, ze nektera globalni prommena je stara (prejmenovana nebo uplne odstranena) a nedostane se mi image section,
                                        // tudiz si to emitnu warningem a evidentne se stejne nikdy nevezme offset ;)
                                        VariableSection variableSection = image.GetSectionByPath((Section) null, var2Find) as VariableSection;
                                        // The section is found by the module name followed by the
                                        // full name of the variable's parent or the variable
                                        // itself.
                                        if (variableSection != null)
                                        {
                                            // With a field path, the offset is computed from the
                                            // start of the variable's type and the length is that
                                            // of the addressed field.
                                            if (var.FieldPath != null)
                                            {
                                                uint length = 0u;
                                                va.Offset = RALROVO.SharkPLC.ImageParser.Image.CalculateOffsetByPath(var.FieldPath.AsSpan(), variableSection.Type, 0u, out length);
                                                va.Length = length;
                                            }
                                            else
                                            {
                                                // Without a field path the whole variable is
                                                // addressed; for example, a type of size 8 gives
                                                // offset 0 and length 8.
                                                va.Offset = 0u;
                                                va.Length = (uint) variableSection.Type.Size;
                                            }
                                        }
                                        else
                                        {
                                            // A missing section zeroes UID, offset and length
                                            // together, so no data point keeps a partly valid
                                            // address.
                                            va.CommUid = va.Length = va.Offset = 0u;
                                            DeployTask.EmitWarning(controller, (Item[]) null, SH.Format(
                                                GT._("Variable {0} does not exist on {1}. It affects the SSCP communication. It is necessary to fix the problem, otherwise there will be problems with SSCP communication."),
                                                (object) var.EnclosingGlobalOrSelfIdentifier.EscapedValue, (object) srcDevice.GetName()));
                                        }

                                        // All three values are stored on the parameters so later
                                        // deploy steps read the resolved address from them.
                                        SscpDataPointParameters.CommUidProperty.Set(dataPointParameters, va.CommUid);
                                        SscpDataPointParameters.OffsetProperty.Set(dataPointParameters, va.Offset);
                                        SscpDataPointParameters.LengthProperty.Set(dataPointParameters, va.Length);
                                        DeployTask.EmitTrace(controller, "{0} = {1}/{2}/{3}", (object) var.EnclosingGlobalOrSelfIdentifier.EscapedValue, (object) va.CommUid,
                                            (object) va.Offset, (object) va.Length);
                                    }
                                }
                                else
                                {
                                    // The unresolved case keeps the address object's current
                                    // values and marks its trace line with a leading "!".
                                    SscpDataPointParameters.CommUidProperty.Set(dataPointParameters, va.CommUid);
                                    SscpDataPointParameters.OffsetProperty.Set(dataPointParameters, va.Offset);
                                    SscpDataPointParameters.LengthProperty.Set(dataPointParameters, va.Length);
                                    DeployTask.EmitTrace(controller, "!{0} = {1}/{2}/{3}", (object) var.EnclosingGlobalOrSelfIdentifier.EscapedValue,
                                        (object) SscpDataPointParameters.CommUidProperty.Get(dataPointParameters),
                                        (object) SscpDataPointParameters.OffsetProperty.Get(dataPointParameters),
                                        (object) SscpDataPointParameters.LengthProperty.Get(dataPointParameters));
                                }
                            }
                        }

                        // Clearing the tuple means a later pass does not resolve this data point
                        // again.
                        SscpDataPointParameters.DataPointForDeployProperty.Set(dataPointParameters, null);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one data point is reported as a warning and processing
                        // moves on to the next one; the tuple of that data point is not cleared.
                        DeployTask.EmitWarning(controller, (Item[]) null, "SSCP image setup problem #1: {0}", (object) ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Resolves SSCP data-point addresses against an executable image file that belongs to a
        /// data-source device, rather than against a compiled image. Path, existence and load
        /// failures emit an error, set ContainsError and return before any data point is touched.
        /// </summary>
        private static void ProcessGroupsForDataSource(
            DeployControllersParameters param,
            Item controller,
            Item srcDevice,
            RealTimeChannelDeployStructuresContainer container,
            Item device)
        {
            string definitionDirectory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(srcDevice);
            string imagePath = DataSourceProperties.ExecutableImagePath.Get(srcDevice);
            // Assume a nonsense construct:
            // ExecutableImagePath is:  "/MyPath/a.b/index.html"
            // ExecutableImageName is:  "Application1.xml"
            // Nearest definition stream directory: "/Workspace/Project1/prj.erb"
            // Result would be, because the ExecutableImageName is ignored: 
            // "/Workspace/Project1/prj.erb/MyPath/a.b/index.html"
            string absolutePath = FilePathHelpers.GetAbsolutePath(definitionDirectory, imagePath);
            // An empty resolved path stops here, before FileInfo is created.
            if (String.IsNullOrEmpty(absolutePath))
            {
                DeployTask.EmitError(srcDevice, (Item[])null, GT._("Executable Image Path is empty."));
                param.ContainsError = true;
                return;
            }

            FileInfo ei = new FileInfo(absolutePath);
            // A path that resolves but points to no file gets its own error, which includes the
            // absolute path.
            if (!ei.Exists)
            {
                DeployTask.EmitError(srcDevice, (Item[])null, SH.Format(GT._("Executable Image file does not exist: {0}"), (object)absolutePath));
                param.ContainsError = true;
                return;
            }
            SharkExecutableImage exsImg = null;
            try
            {
                // The image is read inside the file action; any exception from opening or parsing
                // is caught below and reported as a load failure.
                ei.PerformActionSafe(fs =>
                {
                    exsImg = SharkExecutableImage.ReadFromStream(fs, true);
                });
            }
            catch
            {
                DeployTask.EmitError(srcDevice, (Item[])null, SH.Format(GT._("Load of Executable Image file failed: {0}"), (object)absolutePath));
                param.ContainsError = true;
                return;
            }

            // Variable sections are looked up in the VM image section of the loaded file.
            RALROVO.SharkPLC.ImageParser.Image image = exsImg.VmImageSection.ParsedImage;

            foreach (Item group in container.Groups[device])
            {
                if (!container.DataPoints.ContainsKey(group))
                    continue;
                foreach (Item dataPointItem in container.DataPoints[group])
                {
                    try
                    {
                        SscpDataPointParameters dataPointParameters = (SscpDataPointParameters) DataPointProperties.DataPointParameters.Get(dataPointItem);
                        Tuple<Item, VariableAddress> dataPointForDeploy = SscpDataPointParameters.DataPointForDeployProperty.Get(dataPointParameters);
                        if (dataPointForDeploy != null)
                        {
                            SscpVariableAddress va = (SscpVariableAddress) dataPointForDeploy.Item2;
                            VariableModelReference var = SscpDataPointParameters.VariableProperty.Get(dataPointParameters);
                            if (var != null && var.EnclosingGlobalOrSelfIdentifier.EscapedValue != "")
                            {
                                // Unlike the controller variant, the path is parsed from the
                                // escaped identifier text, not taken from a variable model.
                                IIdentifier path = IdentifierHelpers.Parse(var.EnclosingGlobalOrSelfIdentifier.EscapedValue);
                                IIdentifier var2Find = CasePreservingCompoundIdentifier.Create(new[]
                                {
                                    CasePreservingIdentifier.Create(var.ModuleName),
                                    path
                                });
                                VariableSection variableSection = image.GetSectionByPath((Section) null, var2Find) as VariableSection;
                                if (variableSection != null)
                                {
                                    // The UID comes from the image's communication UID section by
                                    // fully qualified name, not from an ID map.
                                    uint commUid = exsImg.CommunicationUidSection.GetCommunicationUidByFqName(var.EnclosingGlobalOrSelfIdentifier.EscapedValue, true);
                                    va.CommUid = commUid;
                                    if (var.FieldPath != null)
                                    {
                                        uint length = 0u;
                                        // Here the field offset is added to the offset the address
                                        // already holds; for example, an existing offset of 4 and
                                        // a computed field offset of 12 give 16.
                                        va.Offset = va.Offset + RALROVO.SharkPLC.ImageParser.Image.CalculateOffsetByPath(var.FieldPath.AsSpan(), variableSection.Type, 0u, out length);
                                        va.Length = length;
                                    }
                                    else
                                    {
                                        // Without a field path the offset is reset to 0 and the
                                        // length is the full size of the variable's type.
                                        va.Offset = 0u;
                                        va.Length = (uint) variableSection.Type.Size;
                                    }
                                }
                                else
                                {
                                    // A missing section zeroes all three values and emits the same
                                    // warning as the controller variant.
                                    va.CommUid = va.Length = va.Offset = 0u;
                                    DeployTask.EmitWarning(controller, (Item[]) null, SH.Format(GT._("Variable {0} does not exist on {1}. It affects the SSCP communication. It is necessary to fix the problem, otherwise there will be problems with SSCP communication."), (object) var.EnclosingGlobalOrSelfIdentifier.EscapedValue, (object) srcDevice.GetName()));
                                }

                                // Only the address object from the tuple is updated; unlike the
                                // controller variant, no CommUid, Offset or Length property is set
                                // on the parameters.
                                DeployTask.EmitTrace(controller, "{0} = {1}/{2}/{3}", (object) var.EnclosingGlobalOrSelfIdentifier.EscapedValue, (object) va.CommUid, (object) va.Offset, (object) va.Length);
                            }
                        }

                        // The pending deploy tuple is cleared here as well, once the data point
                        // has been handled without an exception.
                        SscpDataPointParameters.DataPointForDeployProperty.Set(dataPointParameters, null);
                    }
                    catch (Exception ex)
                    {
                        // The warning here is built with SH.Format, while the controller variant
                        // passes the format and argument straight to EmitWarning.
                        DeployTask.EmitWarning(controller, (Item[]) null, SH.Format(GT._("SSCP image setup problem #1: {0}"), (object) ex.ToString()));
                    }
                }
            }
        }
    }
}
