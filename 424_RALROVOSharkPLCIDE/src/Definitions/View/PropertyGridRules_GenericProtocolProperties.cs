/*
 * Exports three validators on protocol objects for time-span settings. They cover the Modbus
 * maximum telegram duration, the generic maximum telegram duration used during commissioning, and
 * the Modbus pause between telegrams. Each validator rejects a value with negative ticks and
 * accepts every other value, so a zero duration passes.
 */
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Resources;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRules_GenericProtocolProperties
    {
        #region Validation

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Protocol), null, ValidatorGroups.DefaultValidatorGroup)]
        static readonly PropertyValueValidatorBase<TimeSpan> m_MaxTelegramDurationValidation = new ValidatorImplementation<TimeSpan>(
        ModbusProtocol.MaxTelegramDurationProperty, ((target, value) =>
            {
                // The check looks at the tick count. TimeSpan.Zero has zero ticks and passes,
                // while any negative span, such as minus one millisecond, fails.
                if (value.Ticks < 0)
                {
                    return ValidationResult.CreateError("Value must be greater than zero.");
                }
                return ValidationResult.OK;

            }));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Protocol), null, ValidatorGroups.DefaultValidatorGroup)]
        static readonly PropertyValueValidatorBase<TimeSpan> m_MaxTelegramDurationCommissioningValidation = new ValidatorImplementation<TimeSpan>(
        GenericProtocolProperties.MaxTelegramDurationCommissioningProperty, ((target, value) =>
        {
            // Same sign rule, applied to the commissioning variant of the telegram duration.
            if (value.Ticks < 0)
            {
                return ValidationResult.CreateError("Value must be greater than zero.");
            }
            return ValidationResult.OK;

        }));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Protocol), null, ValidatorGroups.DefaultValidatorGroup)]
        static readonly PropertyValueValidatorBase<TimeSpan> m_PauseBetweenTelegramsPropertyValidation = new ValidatorImplementation<TimeSpan>(
        ModbusProtocol.PauseBetweenTelegramsProperty, ((target, value) =>
        {
            // Same sign rule for the pause between telegrams: a zero pause is accepted.
            if (value.Ticks < 0)
            {
                return ValidationResult.CreateError("Value must be greater than zero.");
            }
            return ValidationResult.OK;

        }));
        #endregion
    }
}
