/*
 * Builds the runtime image sections for channels that use the Hauser protocol over a serial line.
 * The two-argument Deploy walks each channel and gives it one HauserSection. For each of the
 * channel's devices it creates an integration device that carries the channel's error and
 * priority-refresh attribute names, and adds that device's variable groups. The group and variable
 * address overrides check the Hauser parameters and turn them into Hauser addresses. Every error
 * goes through EmitError, which also flags the whole deploy as failed in the shared deploy
 * parameters.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.Hauser.Communications.Drivers.Client.Hauser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;


namespace RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.Hauser.Definitions.Tasks
{
  class HauserDeploy : RealTimeChannelDeployHelper
  {
    public HauserDeploy(DeployTaskParameters deployParams)
      : base(SerialLineLinkProtocol.Key, HauserProtocol.Key, deployParams)
    {
    }

    protected override DriverSection DriverFactory(
      SharkExecutableImage image,
      FqNameAndOffset fqChannelErrorName,
      FqNameAndOffset fqChannelPrioRefreshName,
      bool integrationMode)
    {
      // Always hands back a fresh section for the image with the constant 1. The channel name and
      // integration-mode arguments are not used.
      return new HauserSection(image, 1);
    }

    /// <summary>
    /// The entry point for this deployer, in place of the parameterless Deploy. Both lists are
    /// created here, and realTimeChannels starts empty before it is passed to SetupImageNetHelpers
    /// along with the integration channels.
    /// </summary>
    public void Deploy(
      out List<TcpChannelSection> realTimeChannels,
      out List<ChannelSection> integrationChannels)
    {
      realTimeChannels = new List<TcpChannelSection>();
      integrationChannels = new List<ChannelSection>();

      foreach (var channel in m_StructuresContainer.Channels)
      {
        var icChannel = DeploySerialPortChannel(channel);

        // Skips a channel when DeploySerialPortChannel returned null or when the container lists
        // no devices for it. Such channels never reach integrationChannels.
        if ((icChannel != null) && m_StructuresContainer.Devices.ContainsKey(channel))
        {
          var integrationChannelAttributeFqName =
            GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel],
              DataPointAttributeRole.Error);
          var realTimeChannelAttributes = m_StructuresContainer.ChannelAttributes[channel];
          var realTimeChannelAttributeFqName = GetAttributeFqName(realTimeChannelAttributes,
            DataPointAttributeRole.PriorityRefresh);

          var selectedDeviceProtocol = ChannelProperties.CommunicationProtocol.Get(channel);

          // One section per channel, shared by every device on it. Each device address below is
          // built against this same section.
          var driverSectionChannel = new HauserSection(m_DeployParams.Image, 1);

          icChannel.DriverSection = driverSectionChannel;

          // deploy devices and variables
          foreach (var device in m_StructuresContainer.Devices[channel])
          {
            if (driverSectionChannel != null)
            {
              var deviceParameters = DeviceProperties.DeviceParameters.Get(device);

              // The device parameters read above do not feed the address. It is built from the
              // channel section alone, and the unit address and sensor number are applied per
              // variable instead.
              var deviceAddress = new HauserDeviceAddress(driverSectionChannel);

              var integrationDevice = new IntegrationDevice(icChannel, integrationChannelAttributeFqName,
                realTimeChannelAttributeFqName, deviceAddress);

              var variableGroups = GetDeviceVariableGroups(device, driverSectionChannel);
              integrationDevice.AddVariableGroups(variableGroups);

              driverSectionChannel.AddDevice(integrationDevice);
            }
          }

          // Added only after all its devices are attached, so the helper below sees complete
          // channels.
          integrationChannels.Add(icChannel);
        }
      }

      SetupImageNetHelpers.CreateRtNetChannelsFromIntegrationChannels(m_DeployParams, realTimeChannels,
        integrationChannels);
    }

    /// <summary>
    /// Throws so that callers must use the overload with out lists, which produces both the
    /// real-time and the integration channels.
    /// </summary>
    public override ChannelSection[] Deploy()
    {
      throw new InvalidOperationException("Use Deploy(out List<ChannelSection>, out List<ChannelSection>)");
    }

    protected override GroupAddress CreateGroupAddress(
      Item group,
      Item device,
      Item channel,
      VariableGroup variableGroup,
      Item[] mappedDatapoints)
    {
      // Checks the group item's own properties first, then its Hauser parameters. Missing or
      // foreign parameters are reported as an error, but a group address is still returned; the
      // deploy is marked failed through ContainsError.
      ValidateProperties(group, group, device, channel);
      HauserGroupParameters hauserGroupParameters = DataPointProperties.GroupParameters.Get(group) as HauserGroupParameters;
      if (hauserGroupParameters != null)
      {
        ValidateProperties(hauserGroupParameters, group, device, channel);
      }
      else
      {
        EmitError(RALROVO.Core.Gettext.GT._("Invalid group parameters"), group, device, channel);
      }

      return new HauserGroupAddress(variableGroup, 0);
    }

    /// <summary>
    /// Returns null after emitting an error in three cases, checked in this order: the data point
    /// lacks Hauser parameters, its group lacks them, or its ST type is missing or unresolved.
    /// Property validation runs only once both parameter objects are present.
    /// </summary>
    protected override VariableAddress CreateVariableAddress(
      Item dataPoint,
      Item group,
      Item device,
      Item channel,
      VariableGroup variableGroup)
    {
      FqNameAndOffset variableFqNameAndOffset = CreateVariableFqNameAndOffset(dataPoint);

      HauserDataPointParameters hauserDataPointParameters =
        DataPointProperties.DataPointParameters.Get(dataPoint) as HauserDataPointParameters;
      if (hauserDataPointParameters == null)
      {
        EmitError(RALROVO.Core.Gettext.GT._("Invalid datapoint parameters"), dataPoint, device, channel);
        return null;
      }

      var groupParameters = DataPointProperties.GroupParameters.Get(group) as HauserGroupParameters;
      if (groupParameters == null)
      {
        EmitError(RALROVO.Core.Gettext.GT._("Invalid group parameters"), group, device, channel);
        return null;
      }

      ValidateProperties(dataPoint, dataPoint, device, channel);
      ValidateProperties(hauserDataPointParameters, dataPoint, device, channel);

      string[] aliases;
      // Read-only points (written into the program's variables) take forward-mapped aliases and
      // write-only points (read from them) reverse-mapped ones; any other type gets none.
      switch (DataPointProperties.GroupTypeProperty.Get(dataPoint))
      {
        case GroupTypeEnum.ReadOnly:
          aliases = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
          break;
        case GroupTypeEnum.WriteOnly:
          aliases = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
          break;
        default:
          aliases = null;
          break;
      }

      DataPointProperties.CommValueTypeProperty.Get(dataPoint);

      var stealsttype = DataPointProperties.TypeProperty.Get(dataPoint);
      if ((stealsttype == null) || (!stealsttype.IsResolved))
      {
        EmitError(RALROVO.Core.Gettext.GT._("Unknown or invalid assigned ST type"), dataPoint, device, channel);
        return null;
      }
      // The resolved element's ST target type becomes the variable's value type in the address.
      var targetType = stealsttype.Element.GetStTargetType(true);
      
      // Both values come from the data point's parameter object, so every point can address its
      // own device and sensor even within one group.
      ushort deviceAddress = HauserDataPointParameters.DeviceAddress.Get(hauserDataPointParameters);
      byte sensorNumber = HauserDataPointParameters.SensorNumber.Get(hauserDataPointParameters);

      VariableAddress address = new HauserVariableAddress(variableGroup, variableFqNameAndOffset, aliases,
        targetType, deviceAddress,sensorNumber);

      return address;
    }

    /// <summary>
    /// Runs the default validator group at Warning level against target. Each finding at Error
    /// level or above becomes a deploy error, and anything lower becomes a warning, prefixed with
    /// the property's display name, for example "Unit Address: &lt;message&gt;". The items are
    /// attached so the message points at the offending data point, group, device and channel.
    /// </summary>
    private void ValidateProperties(object target, params Item[] items)
    {
      foreach (var propertyValidation in target.CommonPropertyValidation(null, m_DeployParams.Controller,
        ValidationResult.Levels.Warning, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
      {
        var property = propertyValidation.Item1;
        var validationResult = propertyValidation.Item2;

        if (validationResult.Level >= ValidationResult.Levels.Error)
        {
          EmitError(property.GetMetadataDisplayName() + ": " + validationResult.Message, items);
        }
        else
        {
          EmitWarning(property.GetMetadataDisplayName() + ": " + validationResult.Message, items);
        }
      }
    }

    private void EmitError(string message, params Item[] items)
    {
      DeployTask.EmitError(m_DeployParams.Controller, items, message);
      // Any single error marks the whole deploy as failed. Warnings leave this flag untouched.
      m_DeployParams.ContainsError = true;
    }

    private void EmitWarning(string message, params Item[] items)
    {
      DeployTask.EmitWarning(m_DeployParams.Controller, items, message);
    }
  }
}
