/*
 * Builds property-grid definitions: it attaches the protocol rule generator to "hw.server.channel"
 * items and adds a "Unit" temporary property to variables, shown under a "Variable Metadata"
 * group. The unit's default comes from GetDefaultValue. That method follows the
 * "LibraryElementSource" handler to a source object and reads the unit stored there. When the
 * source holds a non-default unit, the method also writes it onto the original item.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Defines some properties to be shown as simple properties in the property grid for a given item: hw.server.channel
    /// </summary>
    internal static class PropertyGridRulesChannelHwServerModel
    {
        /// <summary>
        /// Reuses the solution's protocol rule generator, so channel items show protocol properties
        /// the same way as in the solution rules.
        /// </summary>
        [ItemDefinition]
        [Definition("hw.server.channel")]
        private static SimplePropertyGridPart m_ProtocolPropertyRules =
            new PropertyGridRulesSolution.ProtocolPropertyGenerator();
    }

    public static class PropertyGridRulesTemporaryProperties
    {
        private static string GetDefaultValue(object originalTarget)
        {
            // The handler decides which object the unit should be read from; the property name
            // selects the source-redirecting behaviour.
            IPropertyTargetHandler handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(originalTarget, "LibraryElementSource");
            // With the default handler there is no separate source, so the plain unit default is
            // returned.
            if (handler == AdvancedTemporaryPropertyManager.Current.DefaultHandler)
            {
                return BaseProperties.UnitProperty.DefaultValue;
            }
            string resultValue = null;
            object target = handler.GetGetTarget(originalTarget);
            // A missing source, or one that resolves back to the item itself, gives no inherited
            // value; reading it would only recurse into this default generator.
            if (!ReferenceEquals(target, originalTarget) && target != null)
            {
                // Reading without the default generator avoids calling GetDefaultValue again on
                // the source.
                resultValue = Unit.GetWithoutDefaultValueGenerator(target);
                // Only a real, non-default unit from the source is written onto the item; a
                // default value is returned but not stored.
                if (BaseProperties.UnitProperty.DefaultValue != resultValue)
                {
                    Unit.Set(originalTarget, resultValue);
                }
                return resultValue;
            }
            return BaseProperties.UnitProperty.DefaultValue;
        }

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable" })]
        public static readonly AdvancedTemporaryProperty<string> Unit = AdvancedTemporaryProperty<string>.Create
        (
            "Metadata",
            BaseProperties.UnitProperty,
            GetDefaultValue,
            delegatePropertyChanges: true,
            nullAsTakeSourcePropertyDefault: false
        );
    }

    public static class PropertyGridRulesTemporaryPropertiesMetadata
    {
        /// <summary>
        /// The shared group path under which variable metadata entries appear in the grid.
        /// </summary>
        public static readonly PropertyPath VariableMetadataPath = new PropertyPath { GT._("Variable Metadata") };

        /// <summary>
        /// Gives the Unit property its display name and puts it in the Variable Metadata group.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UnitMetadata = MetadataDefinition.Create(PropertyGridRulesTemporaryProperties.Unit,
            MetadataProperties.DisplayName, GT._("Unit"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridRulesTemporaryPropertiesMetadata.VariableMetadataPath);
    }
}
