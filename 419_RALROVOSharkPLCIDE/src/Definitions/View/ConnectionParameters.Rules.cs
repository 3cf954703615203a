/*
 * Supplies property-grid rules for connection type, proxy id, variable-backup variables, terminal
 * display languages and retain-limit settings. GenerateRulesFor compares the incoming property
 * definition with each known definition in turn and builds a typed rules object for the first
 * match, falling back to EmptyRules. The language rules read option lists and visibility from the
 * target's hardware capabilities, and they refresh through BuildCapabilitiesChangedSubscription
 * when those capabilities change. The retain rules pass visibility and validation to the
 * RetainConfigurationParameters instance, with targetSource cast to Item.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static partial class PropertyGridRulesController
    {
        #region Property Rules

        /// <summary>
        /// The single generator instance lives in this static field, which is marked with
        /// ItemDefinition and a Definition carrying "controller".
        /// </summary>
        [ItemDefinition()]
        [Definition(new string[] { "controller" })]
        static SimplePropertyGridPart m_ConnectionTypeRules = new ConnectionTypePropertyGenerator();

        /// <summary>
        /// A shared empty fallback that the three language option generators return when
        /// capabilities or their language list are absent, so no new array is built per call.
        /// </summary>
        private static readonly string[] m_EmptyLanguages = new string[0];
	
        /// <summary>
        /// Handles each property by returning rules with some mix of setter, getter, option
        /// generator, validation, visibility and view.
        /// </summary>
        public class ConnectionTypePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// The if/else chain uses Equals on the property definition, so only one branch
            /// produces rules for a given property.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Connection type options come from MetadataProperties.AvailableTypeIds for
                // ConnectionParameters. The generator ignores its argument, so every item gets the
                // same list.
                if (prop.Equals(ConnectionParametersGroup.ConnectionTypeProperty))
                {
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        OptionGenerator = wi => MetadataProperties.AvailableTypeIds.Get(typeof(ConnectionParameters))
                    };
                    // The view is set after the initializer and shows the value as a choice from
                    // that option list.
                    res.View = new EnumeratedPropertyView<string>(target, prop);
                    return res;
                }
                else if (prop.Equals(ConnectionProperties.ProxyId))
                {
                    // Proxy id rules set only a validation delegate, which returns null when the
                    // value is accepted and a ValidationException otherwise.
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        Validation = (obj, val) =>
                        {
                            // All returns true on an empty string, so "" passes this check.
                            // char.IsLetterOrDigit also accepts non-ASCII letters and digits. For
                            // example, "AB12-" fails here because of the '-'.
                            if (!val.All(c => char.IsLetterOrDigit(c)))
                                return new ValidationException(GT._("Invalid characters, only letters and digits are allowed"));

                            // Only lengths 0, 10 and 16 pass. "ABC123" has length 6 and is
                            // rejected, while a 10-character value such as "A1B2C3D4E5" is
                            // accepted.
                            if (val.Length != 0 && val.Length != 10 && val.Length != 16)
                                return new ValidationException(GT._("Invalid length"));

                            return null;
                        }
                    };
                    return res;
                }
                else if(prop.Equals(VariablesBackupParameters.TriggerVariableProperty))
                {
                    // The trigger variable is stored as a LibraryElementReference but edited as a
                    // name string. The setter wraps the string with
                    // LibraryElementReference.Create, and the view nests enumerated, editable and
                    // reset wrappers around a simple view, so the user can pick from the options
                    // or type a name.
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => tt.Set(VariablesBackupParameters.TriggerVariableProperty, LibraryElementReference.Create(value)),
                        Getter = tt =>
                        {
                            // A missing reference is shown as null, which also keeps
                            // GetNameIdentifier from being called on null.
                            if(tt.Get(VariablesBackupParameters.TriggerVariableProperty) == null)
                            {
                                return null;
                            }
                            return tt.Get(VariablesBackupParameters.TriggerVariableProperty).GetNameIdentifier().OptEscapedValue;
                        },
                        OptionGenerator = WrappedItem =>
                        {
                            // The options are every variable known to TypeManager.Current whose
                            // type's full identifier equals canonical "bool", listed by escaped
                            // full name.
                            return
                                TypeManager.Current.Variables.Where(
                                    t =>
                                        {
                                            return (t as Compiler.STLib.Variable).Type.FullNameIdentifier.Equals(Compiler.Utilities.CanonicalIdentifier.Create("bool"));
                                        }).Select(t => t.FullNameIdentifier.OptEscapedValue);
                        },
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new EditablePropertyViewWrapper<string>(
                                    new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)))),
                    };
                    return res;
                }
                else if (prop.Equals(VariablesBackupParameters.LastSaveTimeVariableProperty))
                {
                    // Mirrors the trigger-variable rules for the last-save-time property.
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => tt.Set(VariablesBackupParameters.LastSaveTimeVariableProperty, LibraryElementReference.Create(value)),
                        Getter = tt =>
                        {
                            if(tt.Get(VariablesBackupParameters.LastSaveTimeVariableProperty) == null)
                            {
                                return null;
                            }
                            return tt.Get(VariablesBackupParameters.LastSaveTimeVariableProperty).GetNameIdentifier().OptEscapedValue;
                        },
                        OptionGenerator = WrappedItem =>
                        {
                            return
                                TypeManager.Current.Variables.Where(
                                    t =>
                                        {
                                            // Here the candidates are only variables whose type
                                            // identifier equals canonical "dt".
                                            return (t as Compiler.STLib.Variable).Type.FullNameIdentifier.Equals(Compiler.Utilities.CanonicalIdentifier.Create("dt"));
                                        }).Select(t => t.FullNameIdentifier.OptEscapedValue);
                        },
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new EditablePropertyViewWrapper<string>(
                                    new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)))),
                    };
                    return res;
                } 
                else if (prop.Equals(TerminalProperties.SelectedLanguageWeb))
                {
                    // Web language rules read and write through the property definition itself.
                    // They request the Intersect operation for option results, and the Sensitivity
                    // subscription re-evaluates the rules when the target's HwCapabilities change.
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => TerminalProperties.SelectedLanguageWeb.Set(tt, value),
                        Getter = (tt) => TerminalProperties.SelectedLanguageWeb.Get(tt),
                        OptionGenerator = WrappedItem => {
                            IEnumerable<string> languages = null;
                            // Capabilities can be null, in which case the option list falls back
                            // to the empty array.
                            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get( WrappedItem );
                            if( caps != null )
                            {
                                languages = caps.TryGetValue<IEnumerable<string>>( "capabilities.hmi.web.languages.l", null );
                            }
                            return languages ?? m_EmptyLanguages;
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Intersect,
                        Sensitivity = ( x, sensitivityAction ) => BuildCapabilitiesChangedSubscription( x, sensitivityAction, TerminalProperties.HwCapabilities ),
                        View = new ResetPropertyViewWrapper<string>(
                            new EditablePropertyViewWrapper<string>(
                                new EnumeratedPropertyViewWrapper<string>( new SimplePropertyView<string>( target, prop ) ) ) ),
                        VisibilityPredicate = (tt) => {
                            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get( tt );
                            bool visible = false;
                            if( caps != null )
                            {
                                // The property shows only when the languagesupport entry is
                                // non-zero. A missing entry defaults to 0 and hides it.
                                visible = caps.TryGetValue<int>( "capabilities.hmi.web.languagesupport", 0 ) != 0;
                            }
                            return visible;
                        }
                    };
                    return res;
                }
                else if (prop.Equals(TerminalProperties.SelectedLanguageCharDisplay))
                {
                    // Same pattern as the web language, with the chardisplay capability keys.
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => TerminalProperties.SelectedLanguageCharDisplay.Set(tt, value),
                        Getter = (tt) => TerminalProperties.SelectedLanguageCharDisplay.Get(tt),
                        OptionGenerator = WrappedItem => {
                            IEnumerable<string> languages = null;
                            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get( WrappedItem );
                            if( caps != null )
                            {
                                languages = caps.TryGetValue<IEnumerable<string>>( "capabilities.hmi.chardisplay.languages.l", null );
                            }
                            return languages ?? m_EmptyLanguages;
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Intersect,
                        Sensitivity = ( x, sensitivityAction ) => BuildCapabilitiesChangedSubscription( x, sensitivityAction, TerminalProperties.HwCapabilities ),
                        View = new ResetPropertyViewWrapper<string>(
                            new EditablePropertyViewWrapper<string>(
                                new EnumeratedPropertyViewWrapper<string>( new SimplePropertyView<string>( target, prop ) ) ) ),
                        VisibilityPredicate = (tt) => {
                            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get( tt );
                            // The && short-circuits, so null capabilities hide the property
                            // without a lookup.
                            return caps != null && caps.TryGetValue<int>( "capabilities.hmi.chardisplay.languagesupport", 0 ) != 0;
                        }
                    };
                    return res;
                }
                else if (prop.Equals(TerminalProperties.SelectedLanguageGraphicalDisplay))
                {
                    // Same pattern again, with the graphicaldisplay capability keys.
                    SimplePropertyGridRules<string> res = new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => TerminalProperties.SelectedLanguageGraphicalDisplay.Set(tt, value),
                        Getter = (tt) => TerminalProperties.SelectedLanguageGraphicalDisplay.Get(tt),
                        OptionGenerator = WrappedItem => {
                            IEnumerable<string> languages = null;
                            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get( WrappedItem );
                            if( caps != null )
                            {
                                languages = caps.TryGetValue<IEnumerable<string>>( "capabilities.hmi.graphicaldisplay.languages.l", null );
                            }
                            return languages ?? m_EmptyLanguages;
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Intersect,
                        Sensitivity = ( x, sensitivityAction ) => BuildCapabilitiesChangedSubscription( x, sensitivityAction, TerminalProperties.HwCapabilities ),
                        View = new ResetPropertyViewWrapper<string>(
                            new EditablePropertyViewWrapper<string>(
                                new EnumeratedPropertyViewWrapper<string>( new SimplePropertyView<string>( target, prop ) ) ) ),
                        VisibilityPredicate = (tt) => {
                            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get( tt );
                            return caps != null && caps.TryGetValue<int>( "capabilities.hmi.graphicaldisplay.languagesupport", 0 ) != 0;
                        }
                    };
                    return res;
                } else if( prop.Equals( RetainConfigurationParameters.UseCycleLimitProperty ) )
            	{
            		// The cycle-limit toggle gets only a visibility rule, decided by the retain
            		// parameters for the Item in targetSource.
            		SimplePropertyGridRules<bool> res = new SimplePropertyGridRules<bool>();
            		// targetSource is captured by the lambda. If it is not an Item, the as-cast
            		// passes null to IsCycleLimitUserConfigurable.
            		res.VisibilityPredicate = retainConfig => (retainConfig as RetainConfigurationParameters).IsCycleLimitUserConfigurable(targetSource as Item);
            		return res;
            	}
                else if( prop.Equals( RetainConfigurationParameters.CycleLimitForSaveProperty ) )
                {
                	// The cycle limit value shares the toggle's visibility and adds validation of
                	// the entered uint.
                	SimplePropertyGridRules<uint> res = new SimplePropertyGridRules<uint>();
                	res.VisibilityPredicate = retainConfig => (retainConfig as RetainConfigurationParameters).IsCycleLimitUserConfigurable(targetSource as Item);
                	
                	res.Validation = ( retainConfig, val ) => {
                	    
                        string helpTxt = "";
                        // Validate receives the cycle value with a null time limit. On false, its
                        // help text becomes the error message.
                        if(!(retainConfig as RetainConfigurationParameters).Validate(targetSource as Item, val, null, true, out helpTxt)){
                            return new ValidationException(helpTxt);
                        }
                        return null;
                    };
                	return res;
                }
            	else if( prop.Equals( RetainConfigurationParameters.UseTimeLimitProperty ) )
            	{
            		// The time-limit toggle mirrors the cycle-limit toggle, using
            		// IsTimeLimitUserConfigurable.
            		SimplePropertyGridRules<bool> res = new SimplePropertyGridRules<bool>();
            		res.VisibilityPredicate = retainConfig => (retainConfig as RetainConfigurationParameters).IsTimeLimitUserConfigurable(targetSource as Item);
            		return res;
            	}
                else if( prop.Equals( RetainConfigurationParameters.TimeLimitForSaveProperty ) )
                {
                	// The time limit value uses the same visibility as its toggle and validates
                	// the entered TimeSpanValue.
                	SimplePropertyGridRules<TimeSpanValue> res = new SimplePropertyGridRules<TimeSpanValue>();
                	res.VisibilityPredicate = retainConfig => (retainConfig as RetainConfigurationParameters).IsTimeLimitUserConfigurable(targetSource as Item);
                 
                 	res.Validation = ( retainConfig, val ) => {
                        
                        string helpTxt = "";
                        // This time the cycle argument is null and the TimeSpan extracted from the
                        // value is checked.
                        if( ! (retainConfig as RetainConfigurationParameters).Validate(targetSource as Item, null, val.TimeSpan, true, out helpTxt)){
                            return new ValidationException(helpTxt);
                        }
                        return null;
                    };
                 	return res;
                }
                // Any property not matched above gets empty rules for its own type T.
                return EmptyRules<T>();
            }
        }
        
        #endregion Property Rules
    }
}
