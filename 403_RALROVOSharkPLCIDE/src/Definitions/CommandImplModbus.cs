/*
 * Implements two commands for UniPi modules on a Modbus channel or device, and both run through
 * CommandImplCommon.ExecuteCommissioningCommandAsync with a shared result object. Module detection
 * walks the user through a range dialog, a progress dialog and a found-modules dialog, all reading
 * and writing the same DetectUniPiModulesResult. It then adds each module marked for import to the
 * channel as a device copied from a matching prototype. Module configuration attaches two raw
 * driver-command callbacks to a ConfigureModbusModuleResult, runs the configure task bundle, and
 * records any failure on that result.
 */
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Messaging;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Defintions.Tasks.UniPi;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.UniPi;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  static class CommandImplModbus
  {
    #region Detect Modules

    /// <summary>
    /// Detect command for channel items. Like the configure command below, it can run only when no
    /// RoutedCommand keyed activity is pending, or an internal activity is active, and only while
    /// the editor is in the default editing mode.
    /// </summary>
    [ItemDefinitionAttribute]
    [DefinitionAttribute( "channel" )]
    private static IDefinitionChunk m_DetectUniPiModulesCommandImplementation =
      ItemCommandDefinition.Create<Item, object>(
        UniPiModbusCommands.UniPiDetectModules,
        ( x, par ) =>
        {
          // The same resultVar instance is handed to every dialog stage and to the completion
          // callback, so ranges chosen and modules found in the dialogs are visible at import
          // time.
          var resultVar = new DetectUniPiModulesResult
                          {
                            Endpoint = x
                          };

          // The stage selector chains the dialogs. With no previous stage it shows the range
          // dialog, and after the range dialog it shows the progress dialog. After the progress
          // dialog it shows the found dialog only if DetectionTaskResult is NoError. Any other
          // case returns null and ends the sequence.
          RALROVO.SharkPLC.IDE.Definitions.CommandImplCommon.ExecuteCommissioningCommandAsync(
            "Detect UniPi Modules".GT(),
            resultVar,
            ( prev, result ) => prev == null
                     ? PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>( new DetectModbusModulesRangeDialog( resultVar ) )
                     : prev is DetectModbusModulesRangeDialog
                       ? PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>( new DetectModbusModulesProgressDialog( resultVar ), true )
                       : prev is DetectModbusModulesProgressDialog && resultVar.DetectionTaskResult == ErrorCodes.NoError
                         ? PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>( new DetectUniPiFoundDialog( resultVar ) )
                         : null,
            null,
            async res =>
            {
              // Nothing is imported when detection produced no module list, and all device
              // additions share one lookup transaction.
              if(res is DetectUniPiModulesResult result && result.DetectedModules != null)
              {
                using(var tx = new LookupTransactionContext( GlobalContext.LookupManager.GlobalLookup ))
                {
                  foreach(var module in result.DetectedModules)
                  {
                    if(module.Import)
                    {
                      bool found = false;
                      var upmodule = module as UniPiModule;
                      // The prototype must belong to the UniPi manufacturer and have a model ID
                      // that, upper-cased, ends in "_" plus the module type as four uppercase hex
                      // digits, with the firmware version passed as well. For example, type 0x1A2
                      // matches a model ID ending in "_01A2".
                      var prototype = DevicePrototypeFactory.Current.GetDeviceWithVersion( ModbusProtocol.Key,
                        protoItem => DevicePrototypeProperties.ManufacturerIdProperty.Get( protoItem ) == DetectUniPiModulesResult.UniPiTechnologyManufacturer
                                     && DevicePrototypeProperties.ModelIdProperty.Get( protoItem ).ToUpperInvariant()
                                       .EndsWith( "_" + upmodule.Type.ToString( "X4" ) ),
                        upmodule.FwVersion );

                      if(prototype != null)
                      {
                        var linkProto = ConfigurationHelpers.SetConfigurationForProperty( ChannelProperties.LinkProtocol, x ); // Workaround for device paste on unsaved solution (prototypes field incomplete)
                        // The prototype itself is never modified; a deep copy becomes the new
                        // device node, and only its Modbus address and prototype reference are
                        // changed.
                        var node = Factory.Current.DeepCopyItem( prototype );
                        var config = ( ModbusDeviceParameters ) DeviceProperties.DeviceParameters.Get( node );
                        ModbusDeviceParameters.DeviceAddressProperty.Set(
                          config,
                          module.Address );
                        DeviceProperties.PrototypeRef.Set( node, DevicePrototypeProperties.PrototypeIdProperty.Get( prototype ) );
                        // The command context is re-attached after the await so that the AddDevice
                        // invocation runs in the current command context.
                        await RALROVO.ApplicationModel.Infrastructure.CommandContext.Current.AttachConfigureAwait();
                        await result.ItemChannel.Invoke( SolutionItemCommands.AddDevice, node );
                        ConfigurationHelpers.RestoreBackedUpConfiguration( linkProto );
                        found = true;
                      }

                      // Modules without a matching prototype are reported one by one, with their
                      // address, hex type and hex firmware version, and the loop goes on with the
                      // remaining modules.
                      if(!found)
                        Definitions.Tasks.CommonTaskHelpers.EmitError( "UniPi detect".GT(), SH.Format( "Device prototype for module {0}, type 0x{1:X4}, version 0x{2:X4} not found".GT(), module.Address, upmodule.Type, upmodule.FwVersion ) );
                    }
                  }
                }
              }
            } );
        },
        ( x, par ) => ( !ApplicationModel.KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive )
                      && ModeManagerExtensions.IsCurrent( EditingModes.Default ) );

    #endregion // Detect Modules

    #region Configure Module

    /// <summary>
    /// Configure command for device items, using the same enablement rule as the detect command.
    /// </summary>
    [ItemDefinitionAttribute]
    [DefinitionAttribute( "device" )]
    private static IDefinitionChunk m_UniPiConfigureModuleCommandImplementation =
      ItemCommandDefinition.Create<Item, object>(
        UniPiModbusCommands.UniPiConfigureModule,
        async ( x, par ) =>
        {
          var resultVar = new ConfigureModbusModuleResult
                          {
                            Endpoint = x
                          };

          // The callbacks must be assigned before the task bundle is invoked, since the task
          // receives the result object that carries them.
          CommandImplCommon.ExecuteCommissioningCommandAsync(
            "Configure module".GT(),
            resultVar,
            null,
            async res =>
            {
              var result = res as ConfigureModbusModuleResult;

              // prepare test action callback
              result.OnBeforeAction = param =>
              {
                // Power watchdog settings
                var errorPower = ErrorCodes.NoError;
                // Runs for registers 102, 202 and 302. The returned code comes from the last
                // attempt that either succeeded (NoError) or threw an SSCP error; a call that
                // returns false leaves the previous value unchanged.
                for(int dstreg = 102; dstreg <= 302; dstreg += 100)
                {
                  // Frame layout is a leading command byte, the device address, the register split
                  // high byte first (302 gives 0x01, 0x2E), and then fixed trailing bytes.
                  var message = new byte[] {0x03, param.DeviceAddress, ( byte ) ( dstreg >> 8 ), ( byte ) ( dstreg & 0xff ), 0x00, 0x01, 0x00, 0x00};
                  byte[] answer;
                  try
                  {
                    bool success = param.Client.DriverCommand( param.SscpAddress, param.ChannelId, message, out answer, param.CancellationToken );
                    if(success)
                      errorPower = ErrorCodes.NoError;
                  }
                  catch(SscpErrorException sscp)
                  {
                    errorPower = sscp.ErrorCode;
                  }
                }

                return errorPower;
              };
              // Runs after the action for registers 1003, 1103 and 1203 (1003 gives 0x03, 0xEB).
              // SSCP errors are swallowed, so a failing register does not stop the remaining ones.
              result.OnActionComplete = param =>
              {
                // Reset
                for(int dstreg = 1003; dstreg <= 1203; dstreg += 100)
                {
                  var message = new byte[] {0x0C, param.DeviceAddress, ( byte ) ( dstreg >> 8 ), ( byte ) ( dstreg & 0xff ), 0x00, 0x01, 0xFF, 0xFF};
                  byte[] answer;
                  try
                  {
                    param.Client.DriverCommand( param.SscpAddress, param.ChannelId, message, out answer, param.CancellationToken );
                  }
                  catch(SscpErrorException)
                  {
                  }
                }
              };

              // execute test action
              var tbc = await ConfigureModbusModuleTask.Bundle.InvokeAsync( CommandContext.CurrentToken, result );
              // A failed bundle is not thrown; it is turned into a message, and CommandFailed and
              // ErrorStatusText are set on the shared result for the caller to show.
              if(tbc.TaskBundle.OperationResult == TaskOperationResult.Failed)
              {
                var message = CommandImplCommon.GetErrorMessageDriverCommand( tbc.TaskBundle.Result );
                result.CommandFailed = true;
                result.ErrorStatusText = message;
              }
            },
            null );
        },
        ( x, par ) => ( !ApplicationModel.KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive )
                      && ModeManagerExtensions.IsCurrent( EditingModes.Default ) );

    #endregion // Configure Module
  }
}
