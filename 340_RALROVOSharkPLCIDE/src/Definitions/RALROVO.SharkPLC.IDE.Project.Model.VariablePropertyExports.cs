/*
 * Exports six common metadata property definitions for variables, each tagged with two attributes.
 * VariablePropertyMetadata names the same ExportToMetadataSection handler and the predicate keys
 * that decide which variable types take the property. VariableMetadataSectionProperty places the
 * value on code page CommonMetadataCodePage under a SectionContent id and a name, followed by a
 * trailing number.
 */
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class DeployTaskProjectMetadataCommonMetadataPropertiesExports
	{
		/// <summary>
		/// Code page shared by every section entry in this class.
		/// </summary>
		public const int CommonMetadataCodePage = 2;

	    /// <summary>
	    /// Min, max and step apply to integer and real variables; PredicateMode.OR means either
	    /// type set qualifies.
	    /// </summary>
	    [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", null, PredicateMode.OR,
            VariablePredicates.IntegerTypesKey, VariablePredicates.RealTypesKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableMinValue, "minValue", 15)]
		private static readonly PropertyDefinitionBase<double> m_MinProperty = CommonMetadataProperties.MinProperty;

        /// <summary>
        /// Max follows the same integer-or-real rule as min.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", null, PredicateMode.OR,
            VariablePredicates.IntegerTypesKey, VariablePredicates.RealTypesKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableMaxValue, "maxValue", 20)]
		private static readonly PropertyDefinitionBase<double> m_MaxProperty = CommonMetadataProperties.MaxProperty;

        /// <summary>
        /// Step also applies to integer and real variables.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", null, PredicateMode.OR,
            VariablePredicates.IntegerTypesKey, VariablePredicates.RealTypesKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableStep, "step", 25)]
		private static readonly PropertyDefinitionBase<double> m_StepProperty = CommonMetadataProperties.StepProperty;

        /// <summary>
        /// Only one predicate key is given here and no PredicateMode, so decimal places apply to
        /// real types only.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", VariablePredicates.RealTypesKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableDecimalPlaces, "decimalPlaces", 10)]
		private static readonly PropertyDefinitionBase<ushort> m_DecimalPlacesProperty = CommonMetadataProperties.DecimalPlaces;

        /// <summary>
        /// Boolean variables get the text shown for true; the false text below follows the same
        /// rule.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", VariablePredicates.BoolTypesKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableTrueText, "trueText", 30)]
		private static readonly PropertyDefinitionBase<string> m_TrueTextProperty = CommonMetadataProperties.TrueTextProperty;

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", VariablePredicates.BoolTypesKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableFalseText, "falseText", 35)]
		private static readonly PropertyDefinitionBase<string> m_FalseTextProperty = CommonMetadataProperties.FalseTextProperty;

        /// <summary>
        /// Unit applies to any variable and comes from the property grid's temporary properties
        /// rather than from CommonMetadataProperties.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", VariablePredicates.AnyVariableKey)]
        [VariableMetadataSectionProperty(CommonMetadataCodePage, (byte)SectionContent.VariableUnit, "unit", 5)]
		private static readonly PropertyDefinitionBase<string> m_UnitProperty = View.PropertyGridRulesTemporaryProperties.Unit;
	}
}
