/*
 * Exports one validator for the SSCP read-group update period of SCADA terminal-assigned device
 * parameters, and reports an error when that period is zero.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

// ReSharper disable once CheckNamespace
namespace RALROVO.SharkPLC.IDE.Definitions.View;

internal static class PropertyGridRulesValidationTerminalAssignedDevice
{
    #region SscpReadGroupUpdatePeriod Default Throw Profile

    /// <summary>
    /// The lambda compares the tick count with zero, so only TimeSpan.Zero fails: a value of
    /// 00:00:00 yields the error text with that value inserted, while 500 ms returns OK.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(SCADATerminalAssignedDeviceParameters), null)]
    static readonly ValidatorImplementation<TimeSpan>
        m_SscpReadGroupUpdatePeriodValidator
            = new(SCADATerminalAssignedDeviceParameters.SscpReadGroupUpdatePeriod,
                  static (_, value) => value.Ticks == 0
                      ? ValidationResult.CreateError(
                          string.Format(GT._("Value '{0}' is out of range.\n" +
                                             "Update Period value must be greater than 0s."), value))
                      : ValidationResult.OK,
                  true);

    #endregion
}
