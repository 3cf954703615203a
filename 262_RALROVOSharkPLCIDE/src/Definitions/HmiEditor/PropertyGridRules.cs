/*
 * Declares attribute-driven HMI rules for the property grid. The static fields marked with
 * VariablePropertyMetadata attach text-gadget and template properties to variables under named
 * predicate keys. An exported predicate checks whether a target can take the HMI template gadget.
 * The ItemDefinition/Definition fields bind grid parts to code units, variable models and FBD
 * nodes. HmiRulesGenerator works out which HMI text templates apply to an object from its item
 * kind or ST type. PropertyGridRulesHelpers builds subscriptions that refresh one property
 * whenever another property changes on the same object.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public static class PropertyGridRulesVariableBrowserHmiEditor
    {
        #region Default text gadgets
        /// <summary>
        /// Pairs the AddToPropertyGrid handler with predicate keys for DefaultTextGadget. TrueText
        /// and FalseText below use the same keys plus the BoolTpgType key.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid",
            "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport")]
        private static readonly PropertyDefinitionBase m_DefaultTextGadget = HmiTextTemporaryProperties.DefaultTextGadget;
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid",
            "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesTpg.BoolTpgType", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport")]
        private static readonly PropertyDefinitionBase m_TrueText = Hmi.Base.HmiTemporaryProperties.TrueText;
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid",
            "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesTpg.BoolTpgType", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport")]
        private static readonly PropertyDefinitionBase m_FalseText = Hmi.Base.HmiTemporaryProperties.FalseText;
        #endregion
        #region Default hmi text templates
        /// <summary>
        /// Uses the ValidForHmiTemplateGadgetKey constant instead of a literal, so this entry is
        /// tied to the predicate exported below under that same key.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid",
            "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", ValidForHmiTemplateGadgetKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport")]
        private static readonly PropertyDefinitionBase m_DefaultHmiTextTemplate = HmiTextTemporaryProperties.DefaultHmiTextTemplate;

        #endregion
        #region Predicates
        /// <summary>
        /// Public so other rule sets can reference the same predicate key. Changing the string
        /// changes which predicate the attribute above resolves to.
        /// </summary>
        public const string ValidForHmiTemplateGadgetKey = "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.ValidForHmiTemplateGadget";
        /// <summary>
        /// Exported through MEF as a VariablePredicate under its key. The _vm lambda and the _libEl
        /// lambda both hand their argument to the gadget manager's check against HmiTemplateGadget.
        /// The two trailing constructor arguments are left null.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_ValidForHmiTemplateGadgetPredicate = new VariableGenericPredicate(ValidForHmiTemplateGadgetKey,
            _vm =>
            {
                return HmiTextGadgetManager.Current.IsTargetValidForTextGadgetDefition(_vm, HmiTextGadgetDefinitions.HmiTemplateGadget);
            },
            _libEl =>
            {
                return HmiTextGadgetManager.Current.IsTargetValidForTextGadgetDefition(_libEl, HmiTextGadgetDefinitions.HmiTemplateGadget);
            }, null, null);
        #endregion
        /// <summary>
        /// A single-entry array that the code-unit part returns, so each evaluation hands out the
        /// same array instance.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_DefaultHmiTextTemplateProperty = new[]
        {
            HmiTextTemporaryProperties.DefaultHmiTextTemplate,
        };

        /// <summary>
        /// Runs each default-group validator for DefaultTextGadget against target, with
        /// HmiTemplateGadget as the candidate value. Any result at Warning level or above rejects
        /// at once. Otherwise the result is true only if some validator returned something other
        /// than Ignored. Example: results Ignored and Ignored give false, no validators give false,
        /// and Ignored plus a below-Warning result gives true.
        /// </summary>
        private static bool IsValidForTemplateGadget(object target)
        {
            var validator = ValidationManager.Current.GetPropertyValidatorsForTarget(HmiTextTemporaryProperties.DefaultTextGadget, target, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }).ToArray();
            var retVal = false;
            foreach (var v in validator)
            {
                var res = v.Validate(target, HmiTextGadgetDefinitions.HmiTemplateGadget);
                // Returns early, so validators after a warning or error are never run.
                if (res.Level >= ValidationResult.Levels.Warning)
                    return false;
                if (res != ValidationResult.Ignored)
                    retVal = true;
            }

            return retVal;
        }


        /// <summary>
        /// Applies to items of type id codeunit. Because target is a collection, one failing code
        /// unit in a mixed selection leaves nothing to show. All over an empty selection is true,
        /// so an empty target still gets the template property.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        private static SimplePropertyGridPart m_CodeUnitHmiProperties = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            if (target.All(t => HmiTextGadgetManager.Current.IsTargetValidForTextGadgetDefition(t, HmiTextGadgetDefinitions.HmiTemplateGadget)))
                return m_DefaultHmiTextTemplateProperty;
            else
                return VariablePropertyManager.EmptyProperties;

        });

        /// <summary>
        /// One rules generator instance is registered for variables, FBD nodes and code units
        /// alike.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        [Definition(typeof(FbdNode))]
        [Definition("codeunit")]
        private static SimplePropertyGridPart m_ValueEditorRules = new HmiRulesGenerator();


        private class HmiRulesGenerator : SimplePropertyGridRulesGenerator
        {


            #region Default hmi text templates
            /// <summary>
            /// Wraps each applicable template item in a TemplateLinkView built from a link to the
            /// item's reference. The projection is lazy and runs again on each enumeration.
            /// </summary>
            public System.Collections.Generic.IEnumerable<TemplateLinkView> GetTemplateViewsForObject(object obj)
            {
                var tpls = GetTemplatesForObject(obj).Select(t => TemplateLinkView.Create(TemplateLink.Create(t.GetRef())));
                return tpls;
            }
            /// <summary>
            /// Document items are considered only when their TypeId is codeunit, and then through
            /// the declared library element. FBD nodes and variable models go through their ST
            /// type. Any other object gets every template the manager holds.
            /// </summary>
            public System.Collections.Generic.IEnumerable<ApplicationModel.Infrastructure.Document.Item> GetTemplatesForObject(object obj)
            {
                ApplicationModel.Infrastructure.Document.Item itm;
                if ((itm = obj as ApplicationModel.Infrastructure.Document.Item) != null)
                {
                    if (itm.TypeId == "codeunit")
                    {
                        var codeUnit = CodeUnitProperties.DeclarationReference.Get(itm);
                        var libEl = codeUnit.Element;
                        // A function block code unit gets its block-specific templates followed by
                        // the generic FunctionBlock-type templates. A program gets the equivalent
                        // pair for Program. Other elements fall through to the empty array.
                        if(libEl is Compiler.STLib.FunctionBlockType fb)
                        {
                            return HmiTextTemplateManager.Current.GetTemplatesForFunctionBlock(fb as Compiler.STLib.FunctionBlockType).Concat(HmiTextTemplateManager.Current.GetTemplates(HmiTemplateType.FunctionBlock));
                        }else if(libEl is Compiler.STLib.Program program)
                        {
                            return  HmiTextTemplateManager.Current.GetTemplatesForProgram(program as Compiler.STLib.Program).Concat(HmiTextTemplateManager.Current.GetTemplates(HmiTemplateType.Program));
                        }
                    }

                    return System.Array.Empty<ApplicationModel.Infrastructure.Document.Item>();
                } else
                {
                    Compiler.STLib.Type type = null;
                    if (obj is FbdNode fbdNode)
                    {
                        // Falls back to the type of the referenced variable when the node itself
                        // reports none. A type that is still null yields an empty result in
                        // GetTemplatesForType.
                        type = fbdNode.GetVariableType();
                        if (type == null && fbdNode.VariableRef != null)
                        {
                            if (fbdNode.VariableRef.Element is Compiler.STLib.Variable variable)
                            {
                                type = variable.Type;
                            }
                        }
                        return GetTemplatesForType(type);
                    }
                    else if (obj is VariableModel varModel)
                    {
                        return GetTemplatesForType(varModel.Type as Compiler.STLib.Type);
                    }
                    else
                    {
                        return HmiTextTemplateManager.Current.GetTemplates().ToArray();
                    }
                }
                
            }

            /// <summary>
            /// Only function block types produce templates here. Elementary, other or null types
            /// return an empty array, and the result concatenates block-specific templates before
            /// the generic FunctionBlock list.
            /// </summary>
            public System.Collections.Generic.IEnumerable<ApplicationModel.Infrastructure.Document.Item> GetTemplatesForType(Compiler.STLib.Type type)
            {
                if (type is Compiler.STLib.FunctionBlockType fb)
                {
                    return HmiTextTemplateManager.Current.GetTemplatesForFunctionBlock(fb as Compiler.STLib.FunctionBlockType).Concat(HmiTextTemplateManager.Current.GetTemplates(HmiTemplateType.FunctionBlock));
                } else
                {
                    return System.Array.Empty<ApplicationModel.Infrastructure.Document.Item>();
                }
            }
            #endregion
            #region Common methods
            /// <summary>
            /// Builds a reset action that writes UnsetValue for prop through the undo/redo helper,
            /// so a reset made from the grid can be undone like any other edit.
            /// </summary>
            private System.Action<object> CreateResetPropertyDelegate<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop)
            {
                return (obj) =>
                {
                    VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, obj, PropertyDefinitionBase.UnsetValue, true, true);
                };
            }

            /// <summary>
            /// Reports every object as writable, whatever it is.
            /// </summary>
            private static bool CommonWritabilityPredicate(object obj)
            {
                return true;
            }


            #endregion
        }
    }
    public static class PropertyGridRulesHelpers
    {
        /// <summary>
        /// Captures both properties and returns a factory of the shape Func&lt;object, Action,
        /// IDisposable&gt;. The caller supplies a wrapped item and a callback and gets back a
        /// subscription to dispose.
        /// </summary>
        public static Func<object, Action, IDisposable> CreateSensitivityDelegate(PropertyDefinitionBase targetProperty, PropertyDefinitionBase watchedProperty)
        {
            return (wrappedItem, action) =>
            {
                return SensitivityDelegate(wrappedItem, action, targetProperty, watchedProperty);
            };
        }
        /// <summary>
        /// Listens only for changes of watchedProperty.Name. Objects that do not implement
        /// INotifyPropertyChanged get null instead of a subscription, so callers must accept a null
        /// disposable.
        /// </summary>
        public static IDisposable SensitivityDelegate(object obj, System.Action action, PropertyDefinitionBase targetProperty, PropertyDefinitionBase watchedProperty)
        {
            // Create weak reference
            var dc = obj as System.ComponentModel.INotifyPropertyChanged;
            if (dc == null)
                return null;
            return dc.AddPropertyChangedHandler(_tar =>
            {
                // The target property is refreshed before the callback runs, so the action already
                // sees the recomputed value.
                targetProperty.Refresh(_tar);
                action.Invoke();
            }, watchedProperty.Name);
        }

    }
}
