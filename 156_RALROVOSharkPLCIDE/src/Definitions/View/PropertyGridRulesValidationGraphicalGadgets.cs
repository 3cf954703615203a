/*
 * Registers, through MEF exports, property validators for the state-mapping properties of HMI
 * graphic gadgets, each tagged with the gadget type names it covers and a deploy-platform
 * category. Validators in the ScadaSpecific category pass the mapping collection to the shared
 * state check in the DP-table gadget rules. Those in the ScadaExcluded category call
 * ValidateAlarmState_NonScada to warn about alarm-state entries. The same four mapping properties
 * appear in both groups, so a gadget such as a digital setter gets one validator from each
 * category for the same property.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.View;

internal static class PropertyGridRulesValidationGraphicalGadgets
{
    #region DigitalSetter State Mappings

    /// <summary>
    /// Every gadget name listed in the metadata attributes shares this one validator; the lambda
    /// never reads its platform argument, so the result depends only on the mapping value.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaSpecific")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_StateMappings_StateNamesValidator =
            new(GadgetProperties.StatesMappingProperty,
                (_, value, platform, _) =>
                    PropertyGridRulesValidationDpTableGadget.ValidateStates(value));

    #endregion

    #region TpgInt State Mappings

    /// <summary>
    /// Same state check as the digital setter validator, applied here to the integer TPG mapping
    /// property of tpgint gadgets.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaSpecific")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_IntTpgStateMappings_StateNamesValidator =
            new(GadgetProperties.IntTpgStatesMappingProperty,
                (_, value, platform, _) =>
                    PropertyGridRulesValidationDpTableGadget.ValidateStates(value));

    #endregion

    #region TpgBool State Mappings

    /// <summary>
    /// Same state check, applied to the boolean TPG mapping property of tpgbool gadgets.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaSpecific")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_TpgStateMappings_StateNamesValidator =
            new(GadgetProperties.BoolTpgStatesMappingProperty,
                (_, value, platform, _) =>
                    PropertyGridRulesValidationDpTableGadget.ValidateStates(value));

    #endregion

    #region Alarme Mappings

    /// <summary>
    /// Alarm and alarmpoint gadgets both map their states through the alarm mapping property and
    /// share this check.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaSpecific")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_AlarmMappingsValidator =
            new(GadgetProperties.AlarmStatesMappingProperty,
                (_, value, platform, _) =>
                    PropertyGridRulesValidationDpTableGadget.ValidateStates(value));

    #endregion


    #region DigitalSetter - Validation of Alarm State Not Supported in Non-Scada

    /// <summary>
    /// Counterpart of the ScadaSpecific state-names validator for the same property and gadget
    /// names; this category attribute also passes FilteringModes.Exclusive.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaExcluded", FilteringModes.Exclusive)]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_StateMappingsValidator_AlarmState =
            new(GadgetProperties.StatesMappingProperty, (_, value, _, _) => ValidateAlarmState_NonScada(value));

    #endregion

    #region TpgInt - Validation of Alarm State Not Supported in Non-Scada

    /// <summary>
    /// Non-SCADA alarm-state warning for the integer TPG mappings of tpgint gadgets.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaExcluded")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_IntTpgStateMappingsValidators_AlarmState =
            new(GadgetProperties.IntTpgStatesMappingProperty, (_, value, _, _) => ValidateAlarmState_NonScada(value));

    #endregion

    #region TpgBool - Validation of Alarm State Not Supported in Non-Scada

    /// <summary>
    /// Non-SCADA alarm-state warning for the boolean TPG mappings of tpgbool gadgets.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaExcluded")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_TpgStateMappingsValidator_AlarmState =
            new(GadgetProperties.BoolTpgStatesMappingProperty, (_, value, _, _) => ValidateAlarmState_NonScada(value));

    #endregion

    #region Alarm - Validation of Alarm State Not Supported in Non-Scada

    /// <summary>
    /// Non-SCADA alarm-state warning for the alarm mapping property of alarm and alarmpoint
    /// gadgets.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint")]
    [DeployPlatformValidatorCategory("RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaExcluded")]
    static readonly DeployPlatformSensitivePropertyValueValidator<HmiGraphicStateMappings>
        m_AlarmMappingsValidator_AlarmState =
            new(GadgetProperties.AlarmStatesMappingProperty, (_, value, _, _) => ValidateAlarmState_NonScada(value));

    #endregion

    #region ValidationHelpers

    /// <summary>
    /// Scans the mappings in enumeration order and returns a warning for the first entry whose
    /// IsAlarmState is set, so any later alarm entries go unreported. For example, mappings normal,
    /// alarm A, alarm B produce one warning that names alarm A. A null collection, or one with no
    /// alarm entry, returns Ignored rather than OK.
    /// </summary>
    private static ValidationResult ValidateAlarmState_NonScada(StateMappings<HmiGraphicStateMapping>? stateMappings)
    {
        // Null is treated as nothing to check, not as an error.
        if (stateMappings is not null)
        {
            foreach (var e in stateMappings)
            {
                if (e.IsAlarmState)
                {
                    // The offending entry is formatted into the translated message through its {0}
                    // placeholder.
                    return ValidationResult.CreateWarning(
                        SH.Format(GT._("'Alarm State' mapping is only supported in SCADA ({0})"), e));
                }
            }
        }

        return ValidationResult.Ignored;
    }

    #endregion
}
