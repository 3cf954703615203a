/*
 * Builds the real-time communication channels for the Arion protocol over a serial link and
 * appends them to the executable image during the SetupImage deploy step. The task method creates
 * a ZalratorArionDeploy for the serial link protocol and calls its Deploy. A
 * RealTimeChannelSetupImageException thrown during that call is reported against the controller
 * and sets ContainsError, and the exception does not propagate. Deploy walks the channels
 * collected by the base helper and gives each one a driver section holding its variable groups.
 * The overrides CreateGroupAddress and CreateVariableAddress build the address objects for each
 * group and data point. Problems found for a single channel or data point are emitted as errors
 * and set ContainsError, and deployment carries on.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel.Composition;

	using RALROVO.Core;
	using RALROVO.Core.Gettext;
	using RALROVO.Core.Extensions;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using Document = RALROVO.ApplicationModel.Infrastructure.Document;

	using RALROVO.SharkPLC.Compiler.STLib;
	using RALROVO.SharkPLC.Compiler.Backend;
	using RALROVO.SharkPLC.ExecutableImage;
	using RALROVO.SharkPLC.ExecutableImage.Zalrator.Communications.Drivers.Client.Arion;
	using RALROVO.SharkPLC.IDE.Definitions.Hw;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
	using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;

	internal static partial class SetupImage
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        private static void SetupZalratorArion(DeployTaskParameters deployParams)
        {
            try
            {
                // The helper is built for the serial link protocol, and its base constructor also
                // receives the Arion protocol key.
                ZalratorArionDeploy zalratorDeploy1 = new ZalratorArionDeploy(SerialLineLinkProtocol.Key, deployParams);
                // The channel sections returned by Deploy are appended to the channel list of the
                // image's real-time partition.
                deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(zalratorDeploy1.Deploy());
            }
            catch (RealTimeChannelSetupImageException exc)
            {
                // Only this exception type is caught here; any other exception passes to the
                // caller. The error is attached to the controller item because no single channel
                // is known at this point.
                DeployTask.EmitError(deployParams.Controller, new Document.Item[] { deployParams.Controller }, SH.Format("ZalraTor Arion(serial) deploy error: {0}", exc.Message));
                deployParams.ContainsError = true;
            }
        }

        internal class ZalratorArionDeploy : RealTimeChannelDeployHelper
        {
            private Protocol m_LinkProtocol;

            public ZalratorArionDeploy(Protocol linkProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, ZalratorArionProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Builds the address of one data point from four parts: its fully qualified name at
            /// offset 0, the user variable names bound to it, and binary parsing parameters made
            /// from its data offset, its bit offset, the byte size of its ST type and its array
            /// length.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Document.Item dataPoint, Document.Item group, Document.Item device, Document.Item channel, VariableGroup variableGroup)
            {
                FqNameAndOffset fqNameAndOffset = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);

                ZalratorArionDataPointParameters dpp = (ZalratorArionDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                ZalratorArionGroupParameters gp = (ZalratorArionGroupParameters)DataPointProperties.GroupParameters.Get(group);

                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                // Stays null for group types other than ReadOnly and WriteOnly. ReadOnly points
                // take the reverse-mapped names and WriteOnly points the forward-mapped ones.
                // First() throws if the point has no binding entry.
                string[] mappedVariableNames = null;
                if (groupType == GroupTypeEnum.ReadOnly)
                    mappedVariableNames = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.RevUserMappedVariableFqNames).First();

                if (groupType == GroupTypeEnum.WriteOnly)
                    mappedVariableNames = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.FwdUserMappedVariableFqNames).First();

                // Resolve address
                ushort dataOffset = ZalratorArionDataPointParameters.DataOffsetProperty.Get(dpp);
                byte bitOffset = ZalratorArionDataPointParameters.BitOffsetProperty.Get(dpp);

                uint numOfElems = DataPointProperties.ArrayTypeLength.Get(dataPoint);

                Document.Item[] errItems = new Document.Item[] { channel, device, dataPoint };
                DeferredReference<LibraryElement> deref = DataPointProperties.TypeProperty.Get(dataPoint);
                // Reports the error and returns without building an address for this point.
                if (deref == null || !(deref.Element is ElementaryType))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, errItems, GT._("Unknown or invalid assigned ST type"));
                    return null;
                }
                LibraryElement lE = deref.Element;
                bool isSigned = BackendHelpers.IsTypeSigned(lE as ElementaryType);
                // Converts the type size in bits to bytes by integer division: 32 bits gives 4 and
                // 16 bits gives 2. A 1-bit type gives 0, which the next line raises to 1.
                int multiByteLen = BackendHelpers.GetTypeSize(lE as ElementaryType) / 8;
                if (multiByteLen < 1) multiByteLen = 1;

                ushort writeOffsetGap = ZalratorDbNetDataPointParameters.WriteOffsetGapProperty.Get(dpp);
                var i4 = RealTimeChannelDeployHelper.TransformByteOrder(12345678, 8);

                var variableType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                var readParams = new IOBinaryParsingBaseParameters(
                    variableType, dataOffset, bitOffset, (ushort)multiByteLen, numOfElems, isSigned);

                int smallest = 100;

                // Reports the problem but does not stop; the address is still built and returned.
                if (readParams.MultiByteLen <= 0)
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, errItems,
                        SH.Format("MultiByteLength have to be greater than zero"));
                }

                // The end of the point, which is the offset plus the element size, must not exceed
                // 100. For example, offset 98 with a 4-byte type gives 102 and is reported. The
                // wording of the message depends on the group's fake-group flag.
                if (readParams.DataOffset + readParams.MultiByteLen > smallest)
                {
                    m_DeployParams.ContainsError = true;
                    if (ZalratorDbNetGroupParameters.FakeGroupProperty.Get(gp))
                        DeployTask.EmitError(m_DeployParams.Controller, errItems,
                            SH.Format("DataOffset + MultiByteLength exceeds data area size"));
                    else
                        DeployTask.EmitError(m_DeployParams.Controller, errItems,
                            SH.Format("DataOffset + MultiByteLength exceeds group data area size"));
                }

                // Returned even when the checks above reported errors; only the invalid-type case
                // returns null.
                return new ZalratorArionVariableAddress(
                    variableGroup, fqNameAndOffset, mappedVariableNames, readParams);
            }

            /// <summary>
            /// Combines the group's data start offset, data length and function code with the
            /// device address into a group address. No range checks are made here.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Document.Item group, Document.Item device, Document.Item channel, VariableGroup variableGroup, Document.Item[] mappedDatapoints)
            {
                ZalratorArionGroupParameters gp = (ZalratorArionGroupParameters)DataPointProperties.GroupParameters.Get(group);

                ushort dataStartOffset = ZalratorArionGroupParameters.DataStartOffsetProperty.Get(gp);
                byte dataLen = ZalratorArionGroupParameters.DataLenProperty.Get(gp);
                byte functionCode = ZalratorArionGroupParameters.FunctionCodeProperty.Get(gp);

                ZalratorArionDeviceParameters deviceParam = (ZalratorArionDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                byte controllerAddress = ZalratorArionDeviceParameters.DeviceAddressProperty.Get(deviceParam);

                return new ZalratorArionGroupAddress(variableGroup, controllerAddress, functionCode, dataStartOffset, dataLen);
            }

            /// <summary>
            /// Returns one serial channel section for each channel whose port setup succeeds. A
            /// channel for which DeploySerialPortChannel returns null is absent from the result.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                List<ChannelSection> ret = new List<ChannelSection>();

                foreach (Document.Item item in m_StructuresContainer.Channels)
                {
                    // Claims the port on the controller's resources under the key "serial:" plus
                    // the port number. A second channel on the same port fails this claim (reported,
                    // the channel skipped). The channel id is the FNV-1 32-bit hash of the channel
                    // name, so renaming a channel changes its id.
                    SerialChannelSection sc = DeploySerialPortChannel(item);
                    if (sc != null)
                    {

                        // The names of the channel's Error and PriorityRefresh attributes are
                        // handed to the driver section built below.
                        string attributeFullName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[item], DataPointAttributeRole.Error);
                        string attributeCommStatusFullName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[item], DataPointAttributeRole.PriorityRefresh);

                        ZalratorArionProtocol serialProtocol = (ZalratorArionProtocol)ChannelProperties.CommunicationProtocol.Get(item);
                        // A channel with both modes enabled is reported, but its section is still
                        // built and added.
                        if (Protocol.SyncModeProperty.Get(serialProtocol) && Protocol.IntegrationDriverModeProperty.Get(serialProtocol))
                        {
                            DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { item }, GT._("Synchronous mode with integration mode is not supported"));
                            m_DeployParams.ContainsError = true;
                        }

                        // The pause between telegrams is read from the channel's protocol
                        // settings.
                        sc.ClientDriverSection = new ZalratorArionSection(m_DeployParams.Image, attributeFullName, attributeCommStatusFullName, 1, ZalratorArionProtocol.PauseBetweenTelegramsProperty.Get(serialProtocol));

                        // A channel with no groups gets an empty driver section.
                        sc.ClientDriverSection.AddVariableGroups(GetChannelVariableGroups(item, sc.ClientDriverSection));

                        ret.Add(sc);
                    }
                }

                return ret.ToArray();
            }
        }
    }
}
