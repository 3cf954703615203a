/*
 * Supplies property-grid visibility rules for ZalratorDbNet group and data point properties. A
 * single RulesGenerator instance is registered through composition attributes under both the
 * "group" and "datapoint" definitions, and GenerateRulesFor decides rules per property by
 * comparing it with known property definitions. The four matrix properties of a group are shown
 * only while the group's variable type is a matrix type, and they are re-evaluated when that
 * variable type changes. Data point function, WID and variable type are shown only when the parent
 * group's fake-group flag is set. Every other property gets default rules.
 */
using System;
using System.Timers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions;
using System.IO;
using RALROVO.Core.Collections;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet;



namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    static class PropertyGridRulesProfibus
    {
        /// <summary>
        /// The same generator instance is registered for both the group and the datapoint
        /// definition, so one object serves both kinds of item.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition()]
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition("group")]
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition("datapoint")]
        private static SimplePropertyGridPart propgen3 = new RulesGenerator();

        public class RulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Tests prop against known definitions with Equals and returns a rules object for the
            /// first matching branch, falling through to defaults otherwise.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                // Matrix Column
                if (prop.Equals(ZalratorDbNetGroupParameters.MatrixColumnProperty) ||
                    prop.Equals(ZalratorDbNetGroupParameters.MatrixRowProperty) ||
                    prop.Equals(ZalratorDbNetGroupParameters.MatrixColumnCountProperty) ||
                    prop.Equals(ZalratorDbNetGroupParameters.MatrixRowCountProperty))
                {
                    return new SimplePropertyGridRules<int>()
                    {
                        VisibilityPredicate = (x =>
                        {
                            // x is the item being shown, and its variable type decides visibility.
                            // For example, MatrixFloat shows all four matrix fields, while Integer
                            // or any other non-matrix type hides them.
                            ZalratorDbnetVariableType vt = ZalratorDbNetGroupParameters.VariableTypeProperty.Get(x);
                            return ((vt == ZalratorDbnetVariableType.MatrixInteger) || (vt == ZalratorDbnetVariableType.MatrixLong) || (vt == ZalratorDbnetVariableType.MatrixFloat));
                        }),
                        Sensitivity = ((WrappedItem, action) =>
                        {
                            // The wrapped item must implement INotifyPropertyChanged, or this cast
                            // throws InvalidCastException. The returned binding calls action and
                            // is given the VariableTypeProperty name, tying the re-evaluation to
                            // that property.
                            return RALROVO.Core.Utility.EventWeakBinding.Create(
                                (System.ComponentModel.INotifyPropertyChanged)WrappedItem,
                                x =>
                                {
                                    action();
                                }, ZalratorDbNetGroupParameters.VariableTypeProperty.Name);
                        })
                    };
                }

                if (prop.Equals(ZalratorDbNetDataPointParameters.FunctionProperty) ||
                    prop.Equals(ZalratorDbNetDataPointParameters.WIDProperty) ||
                    prop.Equals(ZalratorDbNetDataPointParameters.VariableTypeProperty))
                {
                    return new SimplePropertyGridRules<int>()
                    {
                        VisibilityPredicate = (x =>
                        {
                            // x ia a datapoint; get the parent group
                            WeakReferenceKey<object> g = DataPointProperties.GroupReferenceProperty.Get(targetSource);
                            // A group reference with a null target hides the three fields.
                            if (g.Target != null)
                            {
                                // The direct cast throws if the group holds parameters of another
                                // type. A null result falls through to false.
                                ZalratorDbNetGroupParameters v = (ZalratorDbNetGroupParameters)DataPointProperties.GroupParameters.Get(g.Target);
                                if (v != null)
                                {
                                    // Visibility equals the parent group's FakeGroup flag, so
                                    // function, WID and variable type are editable at data point
                                    // level only under a fake group.
                                    return (ZalratorDbNetGroupParameters.FakeGroupProperty.Get(v));
                                }
                            }
                            return (false);
                        })
                    };
                }

                // Any other property gets a default rules object of its own type T.
                return (new SimplePropertyGridRules<T>());
            }
        }
    }
}
