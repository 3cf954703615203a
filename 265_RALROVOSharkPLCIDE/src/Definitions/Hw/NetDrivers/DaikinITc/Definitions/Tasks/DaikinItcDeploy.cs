/*
 * Turns the solution's Daikin iTC channels, devices, groups and data points into executable-image
 * sections. Deploy(out, out) walks each channel, builds a TCP channel section, and obtains an
 * ItcSection driver per device through the base helper's DeployCallbackDevice. It then attaches an
 * IntegrationDevice carrying the device's endpoint, timeout and variable groups. The overrides
 * supply the base helper with the driver section and the group and variable addresses, validating
 * item properties along the way. Problems go through EmitError, which marks the whole deploy as
 * failed. Only the out overload of Deploy is usable.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.DaikinITc.Definitions.Tasks
{
    /// <summary>
    /// Custom deploy helper for Daikin iTC specific logic.
    /// </summary>
    internal class DaikinItcDeploy : RealTimeChannelDeployHelper
    {
        public DaikinItcDeploy(DeployTaskParameters deployParams)
            : base(TcpLinkProtocol.Key, DaikinItcProtocol.Key, deployParams)
        {
        }

        /// <summary>
        /// Builds the driver section for a channel and binds it to the channel's error and
        /// priority-refresh variables.
        /// </summary>
        protected override DriverSection DriverFactory(
            SharkExecutableImage image,
            FqNameAndOffset fqChannelErrorName,
            FqNameAndOffset fqChannelPrioRefreshName,
            bool integrationMode)
        {
            var section = new ItcSection(image, 1);
            section.CommErrorVariable = fqChannelErrorName;
            section.PrioRefreshVariable = fqChannelPrioRefreshName;
            return section;
        }

        public void Deploy(
            out List<TcpChannelSection> realTimeChannels,
            out List<ChannelSection> integrationChannels)
        {
            realTimeChannels = new List<TcpChannelSection>();
            integrationChannels = new List<ChannelSection>();

            // A single map is shared by every channel and device in this run and handed to each
            // DeployCallbackDevice call, so each call sees the drivers recorded by earlier ones.
            var drivers = new Dictionary<EndPoint, DriverSection>();

            foreach (var channel in m_StructuresContainer.Channels)
            {
                var channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);
                var channelSection = new TcpChannelSection(m_DeployParams.Image, 7, channelId);

                // A channel with no devices still has its empty section added to
                // integrationChannels below.
                if (m_StructuresContainer.Devices.ContainsKey(channel))
                {
                    var fqChannelErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                    var fqChannelPrioRefreshName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                    // This is null when the channel's protocol is not a DaikinItcProtocol; it is
                    // passed on unchanged.
                    var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as DaikinItcProtocol;

                    foreach (var device in m_StructuresContainer.Devices[channel])
                    {
                        // A device for which no ItcSection comes back is skipped and adds nothing
                        // to any driver.
                        var driver = DeployCallbackDevice(protocol, null, null, channelSection, drivers, device) as ItcSection;
                        if (driver == null)
                        {
                            continue;
                        }

                        var parameters = DeviceProperties.DeviceParameters.Get(device);
                        var deviceAddress = new ItcDeviceAddress(driver);
                        deviceAddress.Endpoint = DaikinItcDeviceParameters.EndpointProperty.Get(parameters);
                        // The TimeSpan is converted to whole milliseconds with the fraction
                        // dropped; for example, 2.5 s becomes 2500 and 1500.7 ms becomes 1500.
                        deviceAddress.CommunicationTimeout = (uint)DaikinItcDeviceParameters.CommunicationTimeoutProperty.Get(parameters).TotalMilliseconds;

                        var deviceSection = new IntegrationDevice(channelSection, fqChannelErrorName, fqChannelPrioRefreshName, deviceAddress);
                        // Variable groups are built for this device against its own driver before
                        // the device is registered with that driver.
                        var variableGroups = GetDeviceVariableGroups(device, driver);
                        deviceSection.AddVariableGroups(variableGroups);

                        driver.AddDevice(deviceSection);
                    }
                }

                integrationChannels.Add(channelSection);
            }

            // Both lists go to CreateRtNetChannelsFromIntegrationChannels. realTimeChannels is
            // empty when handed over, so any entries it holds afterwards come from that call.
            SetupImageNetHelpers.CreateRtNetChannelsFromIntegrationChannels(m_DeployParams, realTimeChannels, integrationChannels);
        }

        public override ChannelSection[] Deploy()
        {
            // Callers must use the out overload, since channels are split into real-time and
            // integration lists there.
            throw new InvalidOperationException("Use Deploy(out List<ChannelSection>, out List<ChannelSection>)");
        }

        /// <summary>
        /// Always returns an address, even for invalid group parameters. In that case the error is
        /// emitted, which fails the deploy, and the group falls back to the Property type.
        /// </summary>
        protected override GroupAddress CreateGroupAddress(
            Item group,
            Item device,
            Item channel,
            VariableGroup variableGroup,
            Item[] mappedDatapoints)
        {
            var groupType = ItcGroupType.Property;

            // validate group properties
            ValidateProperties(group, group, device, channel);

            var groupParametersObj = DataPointProperties.GroupParameters.Get(group);
            var groupParameters = groupParametersObj as DaikinItcGroupParameters;
            if (groupParameters == null)
            {
                EmitError(GT._("Invalid group parameters"), group, device, channel);
            }
            else
            {
                groupType = DaikinItcGroupParameters.GroupType.Get(groupParameters);
                ValidateProperties(groupParameters, group, device, channel);
            }

            return new ItcGroupAddress(variableGroup, groupType, 0);
        }

        /// <summary>
        /// Every failure below emits an error tied to the relevant items and returns null. Messages
        /// from ValidateProperties only add errors or warnings; they never stop the address from
        /// being built.
        /// </summary>
        protected override VariableAddress CreateVariableAddress(
            Item dataPoint,
            Item group,
            Item device,
            Item channel,
            VariableGroup variableGroup)
        {
            var fqName = CreateVariableFqNameAndOffset(dataPoint);

            var groupParametersObj = DataPointProperties.GroupParameters.Get(group);
            var groupParameters = groupParametersObj as DaikinItcGroupParameters;
            if (groupParameters == null)
            {
                EmitError(GT._("Invalid group parameters"), group, device, channel);
                return null;
            }

            var dataPointParametersObj = DataPointProperties.DataPointParameters.Get(dataPoint);
            var dataPointParameters = dataPointParametersObj as DaikinItcDataPointParameters;
            if (dataPointParameters == null)
            {
                EmitError(GT._("Invalid datapoint parameters"), dataPoint, device, channel);
                return null;
            }

            // validate datapoint properties
            ValidateProperties(dataPoint, dataPoint, device, channel);
            ValidateProperties(dataPointParameters, dataPoint, device, channel);

            var groupTypeEnum = DataPointProperties.GroupTypeProperty.Get(dataPoint);

            var groupType = DaikinItcGroupParameters.GroupType.Get(groupParameters);

            // find mapped variable FQ names (user mapped)
            string[] fqnames;
            // ReadOnly data points take the forward user-mapped names and WriteOnly ones take the
            // reverse names; any other direction gets no names.
            switch (groupTypeEnum)
            {
                case SolutionModel.GroupTypeEnum.ReadOnly:
                    fqnames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                    break;
                case SolutionModel.GroupTypeEnum.WriteOnly:
                    fqnames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                    break;
                default:
                    fqnames = null;
                    break;
            }

            var valueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

            // determine ST type compatibility
            var type = DataPointProperties.TypeProperty.Get(dataPoint);
            // An unset or unresolved type fails the variable before any kind checks run.
            if (type == null || !type.IsResolved)
            {
                EmitError(GT._("Unknown or invalid assigned ST type"), channel, device, dataPoint);
                return null;
            }

            var stType = type.Element.GetStTargetType(true);

            byte address;
            byte variableKind;
            // The group parameters decide between Property and Status handling, while the data
            // point's GroupTypeEnum decides read or write. For example, a WriteOnly data point
            // passes in a Status group only if IsWriteable(statusKind) is true, and in a Property
            // group it is always rejected.
            switch (groupType)
            {
                case ItcGroupType.Property:
                    {
                        var propertyKind = DaikinItcDataPointParameters.PropertyKind.Get(dataPointParameters);
                        var compatibleTypes = ItcHelpers.GetCompatibleTypes(propertyKind);
                        // Compatibility is checked before writability, so a data point failing
                        // both reports only the compatibility error.
                        if (!compatibleTypes.Contains(stType))
                        {
                            EmitError(SH.Format(GT._("Value type {0} is not compatible with selected ST type {1}"), propertyKind.GetLocalized(), type.FullNameIdentifier.Value), channel, device, dataPoint);
                            return null;
                        }

                        if (groupTypeEnum != SolutionModel.GroupTypeEnum.ReadOnly)
                        {
                            EmitError(SH.Format(GT._("Value type {0} is not writeable"), propertyKind.GetLocalized()), channel, device, dataPoint);
                            return null;
                        }

                        // The numeric value of the kind enum is narrowed to a byte for the
                        // variable address.
                        variableKind = (byte)propertyKind;
                        break;
                    }
                case ItcGroupType.Status:
                    {
                        var statusKind = DaikinItcDataPointParameters.StatusKind.Get(dataPointParameters);
                        var compatibleTypes = ItcHelpers.GetCompatibleTypes(statusKind);
                        if (!compatibleTypes.Contains(stType))
                        {
                            EmitError(SH.Format(GT._("Value type {0} is not compatible with selected ST type {1}"), statusKind.GetLocalized(), type.FullNameIdentifier.Value), channel, device, dataPoint);
                            return null;
                        }

                        if (groupTypeEnum != SolutionModel.GroupTypeEnum.ReadOnly && !ItcHelpers.IsWriteable(statusKind))
                        {
                            EmitError(SH.Format(GT._("Value type {0} is not writeable"), statusKind.GetLocalized()), channel, device, dataPoint);
                            return null;
                        }

                        variableKind = (byte)statusKind;
                        break;
                    }
                // Any other group type fails the variable.
                default:
                    EmitError(SH.Format(GT._("Group type {0} is not supported"), groupTypeEnum.GetLocalized()), channel, device, dataPoint);
                    return null;
            }

            address = DaikinItcDataPointParameters.Address.Get(dataPointParameters);

            return new ItcVariableAddress(variableGroup, fqName, fqnames, address, variableKind, stType);
        }

        /// <summary>
        /// Runs the common property validation on target. Results at Error level or above become
        /// deploy errors, and lower levels become warnings, all attached to the given items.
        /// </summary>
        private void ValidateProperties(object target, params Item[] items)
        {
            foreach (var result in target.CommonPropertyValidation(null, m_DeployParams.Controller, Validation.ValidationResult.Levels.Warning, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
            {
                var prop = result.Item1;
                var validation = result.Item2;
                if (validation.Level >= Validation.ValidationResult.Levels.Error)
                {
                    EmitError($"{prop.GetMetadataDisplayName()}: {validation.Message}", items);
                }
                else
                {
                    EmitWarning($"{prop.GetMetadataDisplayName()}: {validation.Message}", items);
                }
            }
        }

        /// <summary>
        /// Setting ContainsError is what marks the deploy as failed; SetupImage sets the same flag
        /// for exceptions.
        /// </summary>
        private void EmitError(string message, params Item[] items)
        {
            DeployTask.EmitError(m_DeployParams.Controller, items, message);
            m_DeployParams.ContainsError = true;
        }

        private void EmitWarning(string message, params Item[] items)
        {
            // Warnings are reported without marking the deploy as failed.
            DeployTask.EmitWarning(m_DeployParams.Controller, items, message);
        }
    }
}
