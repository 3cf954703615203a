/*
 * Turns each AlvoTix Link channel of a controller into a TCP channel section of the executable
 * image during deployment. SetupAlvoTixLink builds an AlvoTixLinkDeploy, whose Deploy walks each
 * channel's data devices and passes them to DeployCallbackDevice. DriverFactory,
 * CreateGroupAddress and CreateVariableAddress override hooks of RealTimeChannelDeployHelper to
 * supply the client section, group addresses and variable addresses. The field m_Device carries
 * the current device from Deploy into DriverFactory, so it is set before each DeployCallbackDevice
 * call. Failures are recorded in deployParams.ContainsError and not rethrown, and this task
 * returns at once when that flag is already set.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.AlvoTix1;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  static class SetupImage
  {
    [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
    static void SetupAlvoTixLink(DeployTaskParameters deployParams)
    {
      // An earlier deploy task has already failed, so no channels are added and the flag stays
      // set.
      if (deployParams.ContainsError)
        return;

      try
      {
        // TcpLinkProtocol.Key goes in as the link protocol and AlvoTixLinkProtocol.Key as the
        // communication protocol; the constructor keeps the first in m_LinkProtocol as well as
        // passing both to the base.
        var alvoTixLinkDeploy = new AlvoTixLinkDeploy(TcpLinkProtocol.Key, AlvoTixLinkProtocol.Key, deployParams);

        // AddRange runs only after Deploy returns, so if Deploy throws, none of this run's
        // channels reach the image.
        deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(alvoTixLinkDeploy.Deploy());
      }
      catch (RealTimeChannelSetupImageException ex)
      {
        // This exception type carries the document items at fault, so it becomes an error attached
        // to those items.
        DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
        deployParams.ContainsError = true;
      }
      catch (Exception ex)
      {
        // Any other exception is reported only as a trace with its message, but ContainsError is
        // still set as in the catch above.
        DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("AlvoTix Link deploy error: {0}"), ex.Message));
        deployParams.ContainsError = true;
      }
    }

    /// <summary>
    /// Deploys one controller's AlvoTix Link channels on top of RealTimeChannelDeployHelper,
    /// supplying the client driver section and the AlvoTix group and variable addresses.
    /// </summary>
    internal class AlvoTixLinkDeploy : RealTimeChannelDeployHelper
    {
      private Protocol m_LinkProtocol;

      public AlvoTixLinkDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams)
        :base(linkProtocol, communicationProtocol, deployParams)
      {
        m_LinkProtocol = linkProtocol;
      }

      /// <summary>
      /// Builds one TCP channel section per channel in m_StructuresContainer whether or not it has
      /// devices, so a channel with no data devices still yields an empty section in the returned
      /// array.
      /// </summary>
      public override ChannelSection[] Deploy()
      {
        var newChannels = new List<ChannelSection>();
        // Maps each endpoint to its client section so devices on one endpoint can share it; it is
        // passed to DeployCallbackDevice and emptied after each channel.
        var newDevices = new Dictionary<EndPoint, DriverSection>();

        foreach (var channel in m_StructuresContainer.Channels)
        {
          // The channel id comes from the current hardware channel id generator for this channel.
          var newChannel = new RALROVO.SharkPLC.ExecutableImage.TcpChannelSection(m_DeployParams.Image, 3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

          // A channel with no entry in Devices skips the device loop, which avoids a
          // KeyNotFoundException from the indexer below.
          if (m_StructuresContainer.Devices.ContainsKey(channel))
          {
            foreach (var device in m_StructuresContainer.Devices[channel])
            {
              var deviceRole = DeviceProperties.DeviceRoleProperty.Get(device);

              // Only data devices (the servers) become client connections, and all other roles
              // are skipped.
              if (deviceRole == RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceRole.Data)
              {
                // Servers sharing an endpoint in the same channel are merged, so their groups go
                // to one client section with the first device's credentials (DriverFactory);
                // the endpoint has a 4 second timeout and the device's channel id.
                m_Device = device;
                // The protocol is read from the channel itself on each call, so every channel is
                // deployed with the protocol object it holds.
                DeployCallbackDevice(ChannelProperties.CommunicationProtocol.Get(channel), null, null, newChannel, newDevices, device);
              }
            }
          }

          newChannels.Add(newChannel);

          // Clearing here limits endpoint merging to one channel: the same endpoint used in two
          // channels yields two client sections.
          newDevices.Clear();
        }

		return newChannels.ToArray();
      }

      /// <summary>
      /// The device whose endpoint Deploy is deploying.
      /// </summary>
      RALROVO.ApplicationModel.Infrastructure.Document.Item m_Device;

      /// <summary>
      /// The client section of a new endpoint, with the credentials of its first device.
      /// </summary>
      protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
      {
        // The cast throws InvalidCastException if the device holds parameters of another protocol
        // type.
        var creds = (AlvoTixLinkDeviceParameters)DeviceProperties.DeviceParameters.Get(m_Device);
        return new AlvoTixLinkSection(image, fqChannelErrorName, fqChannelPrioRefreshName, 1)
        {
          Username = AlvoTixLinkDeviceParameters.UsernameProperty.Get(creds),
          Password = AlvoTixLinkDeviceParameters.PasswordProperty.Get(creds),
        };
      }

      /// <summary>
      /// Returns an AlvoTix group address over variableGroup after checking the 50-variable limit
      /// per group.
      /// </summary>
      protected override GroupAddress CreateGroupAddress(RALROVO.ApplicationModel.Infrastructure.Document.Item group, RALROVO.ApplicationModel.Infrastructure.Document.Item device, RALROVO.ApplicationModel.Infrastructure.Document.Item channel, VariableGroup variableGroup, RALROVO.ApplicationModel.Infrastructure.Document.Item[] mappedDatapoints)
      {
        var groupParameters = (AlvoTixLinkGroupParameters)DataPointProperties.GroupParameters.Get(group);

        // Exceeding the limit emits an error on the channel, device and group and sets
        // ContainsError, but the address is still returned and deployment goes on. Example: 51
        // mapped data points give the message with 51; exactly 50 pass.
        if (mappedDatapoints.Length > 50)
        {
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, SH.Format(GT._("Variable limit exceeded. Group contains {0} variables. Allowed maximum is 50 variables, split the channel into more groups."), mappedDatapoints.Length));
          m_DeployParams.ContainsError = true;
        }



        var linkProtocol = (AlvoTixLinkProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

        return new AlvoTixLinkGroupAddress(variableGroup);
      }

      /// <summary>
      /// Builds one data point's address from its fully qualified name at offset 0, the linked
      /// variable GUID, the user-mapped names for its direction, and the AlvoTix value type, length
      /// and sign derived from its ST type.
      /// </summary>
      protected override VariableAddress CreateVariableAddress(RALROVO.ApplicationModel.Infrastructure.Document.Item dataPoint, RALROVO.ApplicationModel.Infrastructure.Document.Item group, RALROVO.ApplicationModel.Infrastructure.Document.Item device, RALROVO.ApplicationModel.Infrastructure.Document.Item channel, VariableGroup variableGroup)
      {
        var fqNameAndOffset = CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);

        var alvoTixLinkDataPointParameters = ((AlvoTixLinkDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint));

        var guidOfSplcVariable = AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty.Get(alvoTixLinkDataPointParameters);

        var alvoTixLinkDeviceParameters = ((AlvoTixLinkDeviceParameters)DeviceProperties.DeviceParameters.Get(device));

        var dataPointGroupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

        string[] userMappedVariableFqName = null;

        // Read-only points take the reverse mapped names and write-only points the forward ones;
        // any other group type leaves the names null. First throws InvalidOperationException if
        // Bindings has no entry for this data point.
        if (dataPointGroupType == GroupTypeEnum.ReadOnly)
        {
          userMappedVariableFqName = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.RevUserMappedVariableFqNames).First();
        }

        if (dataPointGroupType == GroupTypeEnum.WriteOnly)
        {
          userMappedVariableFqName = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.FwdUserMappedVariableFqNames).First();
        }

        var typeLibraryRef = DataPointProperties.TypeProperty.Get(dataPoint);
        // This default is overwritten by the out parameter of the call below.
        var splcValueType = AlvoTixValueType.STRING; // default: string

        ushort splcValueLen = 0;
        bool splcValueSigned = false;
        // An elementary kind the helper's switch does not list makes it return false, and this
        // throws with the data point's display name.
        if (!GetAlvoTixValueTypeAndSTLength(typeLibraryRef.Element as ElementaryType, out splcValueType, out splcValueLen, out splcValueSigned))
          throw new RealTimeChannelSetupImageException(SH.Format(GT._("{0} - Unsupported ST type"), dataPoint.GetDisplayName()));

        return new AlvoTixLinkVariableAddress(variableGroup, fqNameAndOffset, userMappedVariableFqName, guidOfSplcVariable, splcValueType, splcValueLen, splcValueSigned);
      }

      /// <summary>
      /// Maps an ST elementary type to its AlvoTix value type, byte length and sign; it returns
      /// false for kinds it cannot carry, after length and sign have already been set.
      /// </summary>
      bool GetAlvoTixValueTypeAndSTLength(ElementaryType elementaryType, out AlvoTixValueType splcValueType, out ushort length, out bool signed)
      {
        splcValueType = AlvoTixValueType.STRING; // default: string

        // The size is divided by 8 and rounded down, and a result of 0 is raised to 1. Example: a
        // size of 1 gives 0 and then 1, a size of 32 gives 4.
        length = (ushort)(BackendHelpers.GetTypeSize(elementaryType) / 8);

        if (length == 0)
          length = 1;

        // Only the four signed integer kinds set signed; unsigned, bit-string, real, string and
        // time kinds leave it false.
        switch (elementaryType.Type)
        {
          case ElementaryType.Kind.Sint:
          case ElementaryType.Kind.Int:
          case ElementaryType.Kind.Dint:
          case ElementaryType.Kind.Lint:
            signed = true;
            break;
          default:
            signed = false;
            break;
        }

        switch (elementaryType.Type)
        {
          // Every integer and bit-string kind, Bool included, is carried as INT64 whatever its own
          // length.
          case ElementaryType.Kind.Bool:
          case ElementaryType.Kind.Sint:
          case ElementaryType.Kind.Usint:
          case ElementaryType.Kind.Int:
          case ElementaryType.Kind.Uint:
          case ElementaryType.Kind.Dint:
          case ElementaryType.Kind.Udint:
          case ElementaryType.Kind.Lint:
          case ElementaryType.Kind.Ulint:
          case ElementaryType.Kind.Byte:
          case ElementaryType.Kind.Word:
          case ElementaryType.Kind.Dword:
          case ElementaryType.Kind.Lword:
            splcValueType = AlvoTixValueType.INT64;
            break;

          case ElementaryType.Kind.String:
            splcValueType = AlvoTixValueType.STRING;
            break;

          case ElementaryType.Kind.Real:
          case ElementaryType.Kind.Lreal:
            splcValueType = AlvoTixValueType.DOUBLE;
            break;

          // Only Time maps to DATETIME; any other kind reaches default and is rejected.
          case ElementaryType.Kind.Time:
            splcValueType = AlvoTixValueType.DATETIME;
            break;

          default:
              return false;
        }

        return true;
      }
    }

  }
}
