/*
 * Lets the property grid show and change the target PLC of a variable probe. A computed property
 * maps directly to the probe's TargetPlcRef and gets a translated display name through metadata.
 * An entry generator adds this property only when every selected object is a probe. A rules
 * generator then edits it as a choice among controllers, wrapping item references in ItemView
 * objects for display.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Linq;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.HistoryEngine.Definitions.View
{
    public class PropertyGridRules
    {
        #region Properties

        /// <summary>
        /// Get and set read and write the probe's TargetPlcRef directly, without a stored copy.
        /// </summary>
        internal static TemporaryPropertyDefinition<ItemReference, VariableProbe>
            TargetPlcTemporaryProperty = new TemporaryPropertyDefinition<ItemReference, VariableProbe>(
                "VariableProbe.TargetPlc.Temporary",
                vp => vp.TargetPlcRef,
                (vp, plc) => vp.TargetPlcRef = plc);

        #endregion Properties

        #region MetaProperties

        /// <summary>
        /// Gives the property the translated display name "Target PLC" in the grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_TargetPlcTemporaryPropertyMetadata =
            MetadataDefinition.Create(TargetPlcTemporaryProperty,
                RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.DisplayName, _("Target PLC"));

        #endregion MetaProperties

        #region VariableProbePropertyGridRulesGenerator

        public class VariableProbePropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(
                PropertyDefinitionBase<T> propertyDefinition, object targetSource, object target)
            {
                // The match is by property name, not by instance.
                if (propertyDefinition.Name == TargetPlcTemporaryProperty.Name)
                {
                    // The setter stores the wrapped item reference. The getter returns null when
                    // no reference is set and otherwise wraps the current one in a new ItemView.
                    // The options are the controller selector's filtered items, shown through an
                    // enumerated view.
                    return new SimplePropertyGridRules<SharkPLC.IDE.Views.SolutionModel.ItemView>()
                    {
                        Setter = (x, value) => TargetPlcTemporaryProperty.Set(x, value.WrappedItem),
                        Getter = x => TargetPlcTemporaryProperty.Get(x) is null ?
                            null :
                            new SharkPLC.IDE.Views.SolutionModel.ItemView(TargetPlcTemporaryProperty.Get(x)),
                        OptionGenerator = x => Views.SelectorViewFactory.ControllerViewSelector.FilteredItems,
                        View = new EnumeratedPropertyViewWrapper<SharkPLC.IDE.Views.SolutionModel.ItemView>(new SimplePropertyView<SharkPLC.IDE.Views.SolutionModel.ItemView>())
                    };
                }
                return EmptyRules<T>();
            }
        }

        [ItemDefinition]
        [Definition(typeof(VariableProbe))]
        static SimplePropertyGridPart m_TargetPlcGenerator =
            SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
            {
                // A mixed selection gets no entries, while an empty selection passes All and still
                // gets the Target PLC entry.
                if (!target.All(i => i is VariableProbe))
                {
                    return new PropertyDefinitionBase[] { };
                }

                return new PropertyDefinitionBase[] { TargetPlcTemporaryProperty };
            });

        /// <summary>
        /// Supplies the editing rules for the entry produced by the generator above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableProbe))]
        static SimplePropertyGridPart m_VariableProbePropertyGridRules =
            new VariableProbePropertyGridRulesGenerator();

        #endregion VariableProbePropertyGridRulesGenerator
    }
}
