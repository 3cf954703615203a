/*
 * Supplies property-grid behaviour for history-log items and variable probes. The two static
 * fields hold rule generators and are tagged with definition attributes that name the item kinds
 * they serve. For each property the grid asks about, GenerateRulesFor compares it with known
 * property definitions and returns a typed rules object. That object holds the getter, setter,
 * visibility, validation, option list and view chain. Most rules carry a Sensitivity hook so
 * visibility is re-checked when the PLC-history flag or the history type changes. Variable-name
 * fields are stored as LibraryElementReference values but edited as plain strings picked from
 * TypeManager.Current.Variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.History;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Views;
using static RALROVO.Core.Utility.EventWeakBinding;
using static RALROVO.Core.Gettext.GT;
using RALROVO.Core.Utility;
namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    internal static class HistoryLogPropertyGrid
    {
        /// <summary>
        /// Rules generator for variable probes, registered under the VariableProbe type and the
        /// "historyvariableprobe" key; only the metadata and state-map properties get custom
        /// editors.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (VariableProbe))]
        [Definition("historyvariableprobe")]
        static SimplePropertyGridPart m_HistoryLogVariableRules = new HistoryLogVariablePropertyGenerator();

        /// <summary>
        /// Rules generator registered under the "historylog" key; it controls which history-log
        /// settings appear depending on the PLC-history flag and history type.
        /// </summary>
        [ItemDefinition]
        [Definition("historylog")]
        static SimplePropertyGridPart m_HistoryLogRules = new HistoryLogPropertyGenerator();

        public class HistoryLogVariablePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Returns custom rules only for MetadataProperty and StateMapProperty; every other
            /// property falls through to EmptyRules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                if (prop.Equals(VariableProbeProperties.MetadataProperty))
                {
                    // Metadata is an array edited as a whole: the property view is wrapped in an
                    // open-dialog wrapper whose dialog logic hosts MetadataEditor.BuildEditor for
                    // the clicked object.
                    var retval = new SimplePropertyGridRules<VariableProbeMetadata[]>();
                    retval.Getter = (x) => VariableProbeProperties.MetadataProperty.Get(x);
                    retval.Setter = (x, value) => VariableProbeProperties.MetadataProperty.Set(x, value);
                    retval.View = new OpenDialogPropertyViewWrapper<VariableProbeMetadata[]>(
                        new SimplePropertyView<VariableProbeMetadata[]>(target, prop),
                        (o, rules) => new ViewWrapperDialogLogic<VariableProbeMetadata[]>(
                            MetadataEditor.BuildEditor(o)));
                    // Always writable; the Sensitivity hook below still re-runs the grid callback
                    // when the item raises a change for the PlcHistory property name.
                    retval.WriteabilityPredicate = x => true;
                    // WrappedItem is cast to INotifyPropertyChanged, so the grid item must
                    // implement that interface or the cast throws.
                    retval.Sensitivity = (WrappedItem, action) => Create(
                        (INotifyPropertyChanged)WrappedItem,
                        x => action(),
                        HistoryLogProperties.PlcHistoryProperty.Name);
                    return retval;
                }
                else if (prop.Equals(VariableProbeProperties.StateMapProperty))
                {
                    // Same dialog-based pattern as the metadata branch, but for the state-map
                    // array and its StateMapEditor.
                    var retval = new SimplePropertyGridRules<VariableProbeStateMap[]>();
                    retval.Getter = (x) => VariableProbeProperties.StateMapProperty.Get(x);
                    retval.Setter = (x, value) => VariableProbeProperties.StateMapProperty.Set(x, value);
                    retval.View = new OpenDialogPropertyViewWrapper<VariableProbeStateMap[]>(
                        new SimplePropertyView<VariableProbeStateMap[]>(target, prop),
                        (o, rules) => new ViewWrapperDialogLogic<VariableProbeStateMap[]>(
                            StateMapEditor.BuildEditor(o)));
                    retval.WriteabilityPredicate = x => true;
                    retval.Sensitivity = (WrappedItem, action) => Create(
                        (INotifyPropertyChanged)WrappedItem,
                        x => action(),
                        HistoryLogProperties.PlcHistoryProperty.Name);
                    return retval;
                }
                // Properties without a matching branch get default rules from the base class.
                return EmptyRules<T>();
            }
        }

        public class HistoryLogPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Each branch handles one history-log property; matching uses Equals on the property
            /// definition, so the order of the if blocks does not matter.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                if (prop.Equals(HistoryLogProperties.MemoryBufferSizeProperty))
                {
                    // Buffer size is shown only when PLC history is enabled, and it must pass the
                    // range check below.
                    var retval = new SimplePropertyGridRules<uint>();
                    retval.VisibilityPredicate = (x) => HistoryLogProperties.PlcHistoryProperty.Get(x);
                    retval.Validation = (x, bufferSize) =>
                    {
                        // Accepts 1024 through 131072 inclusive (1 kB to 128 kB); for example, 512
                        // returns the error and 4096 returns null, meaning valid.
                        if (bufferSize < 1024 || bufferSize > 131072)
                        {
                            return new ValidationException(_("Valid range is 1k to 128 kB"));
                        }
                        return null;
                    };
                    retval.Sensitivity =
                        (WrappedItem, action) =>
                            Create((INotifyPropertyChanged)WrappedItem,
                                x => action(),
                                HistoryLogProperties.PlcHistoryProperty.Name);
                    return retval;
                }
                if (prop.Equals(HistoryLogProperties.SavePeriodProperty))
                {
                    var retval = new SimplePropertyGridRules<TimeSpan>();
                    // Visible when PLC history is off, or when it is on with StreamToFile. With
                    // PLC history on and any other history type, the save period is hidden.
                    retval.VisibilityPredicate = (x) => HistoryLogProperties.PlcHistoryProperty.Get(x) == false ||
                                                 (HistoryLogProperties.PlcHistoryProperty.Get(x) &&
                                                  HistoryLogProperties.HistoryTypeProperty.Get(x) == HistoryType.StreamToFile);
                    // Listens to both PlcHistory and HistoryType because the visibility predicate
                    // above reads both.
                    retval.Sensitivity =
                        (WrappedItem, action) =>
                            Create((INotifyPropertyChanged)WrappedItem,
                                x => action(),
                                HistoryLogProperties.PlcHistoryProperty.Name,
                                HistoryLogProperties.HistoryTypeProperty.Name);
                    return retval;
                }
                if (prop.Equals(HistoryLogProperties.EnableVariableFqNameProperty))
                {
                    // The enable variable is stored as a LibraryElementReference but edited as a
                    // string; the setter wraps the typed text with LibraryElementReference.Create.
                    var retval = new SimplePropertyGridRules<string>();
                    retval.VisibilityPredicate = (x) => HistoryLogProperties.PlcHistoryProperty.Get(x);
                    retval.Setter = (tt, value) =>
                        tt.Set(HistoryLogProperties.EnableVariableFqNameProperty,
                            LibraryElementReference.Create(value));
                    // Reads back the display name. A null reference shows as null. A resolved
                    // reference uses its Element's escaped full name; an unresolved one uses the
                    // name stored in the reference itself.
                    retval.Getter = (tt) => tt.Get(HistoryLogProperties.EnableVariableFqNameProperty) == null
                        ? null
                        : (tt.Get(HistoryLogProperties.EnableVariableFqNameProperty).Element != null
                            ? (tt.Get(HistoryLogProperties.EnableVariableFqNameProperty)
                                .Element.FullNameIdentifier.OptEscapedValue)
                            : (tt.Get(HistoryLogProperties.EnableVariableFqNameProperty).FullNameIdentifier.OptEscapedValue));
                    // Offers external Bool or AnyBit variables as choices for the enable flag.
                    retval.OptionGenerator = (WrappedItem) => this.GetVariablesForOptionGenerator();
                    // View chain from the inside out: a plain view, then a drop-down of options,
                    // then a wrapper that allows free text, and outermost a reset wrapper.
                    retval.View =
                        new ResetPropertyViewWrapper<string>(
                            new EditablePropertyViewWrapper<string>(
                                new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target,
                                    prop))));
                    retval.Sensitivity =
                        (WrappedItem, action) =>
                            Create((INotifyPropertyChanged)WrappedItem,
                                x => action(),
                                HistoryLogProperties.PlcHistoryProperty.Name);
                    return retval;
                }
                // The trigger variable uses the same string-to-reference mapping, option list and
                // view chain as the enable variable.
                if (prop.Equals(HistoryLogProperties.TriggerVariableFqNameProperty))
                {
                    var retval = new SimplePropertyGridRules<string>();
                    retval.VisibilityPredicate = (x) => HistoryLogProperties.PlcHistoryProperty.Get(x);
                    retval.Setter = (tt, value) =>
                        tt.Set(HistoryLogProperties.TriggerVariableFqNameProperty,
                            LibraryElementReference.Create(value));
                    retval.Getter = (tt) => tt.Get(HistoryLogProperties.TriggerVariableFqNameProperty) == null
                        ? null
                        : (tt.Get(HistoryLogProperties.TriggerVariableFqNameProperty).Element != null
                            ? (tt.Get(HistoryLogProperties.TriggerVariableFqNameProperty).Element
                                .FullNameIdentifier.OptEscapedValue)
                            : (tt.Get(HistoryLogProperties.TriggerVariableFqNameProperty).FullNameIdentifier.OptEscapedValue));
                    retval.OptionGenerator = (WrappedItem) => this.GetVariablesForOptionGenerator();
                    retval.View =
                        new ResetPropertyViewWrapper<string>(
                            new EditablePropertyViewWrapper<string>(
                                new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target,
                                    prop))));
                    retval.Sensitivity =
                        (WrappedItem, action) =>
                            Create((INotifyPropertyChanged)WrappedItem,
                                x => action(),
                                HistoryLogProperties.PlcHistoryProperty.Name);
                    return retval;
                }
                if (prop.Equals(HistoryLogProperties.TimestampVariableFqNameProperty))
                {
                    var retval = new SimplePropertyGridRules<string>();
                    // Visible only with PLC history on. For StreamToFile it shows only when a
                    // timestamp variable is already set; for other types it is always shown.
                    retval.VisibilityPredicate = (x) =>
                        HistoryLogProperties.PlcHistoryProperty.Get(x) &&
                        (HistoryLogProperties.HistoryTypeProperty.Get(x) == HistoryType.StreamToFile
                            ? HistoryLogProperties.TimestampVariableFqNameProperty.Get(x) != null
                            : true);
                    retval.Setter = (tt, value) =>
                        tt.Set(HistoryLogProperties.TimestampVariableFqNameProperty,
                            LibraryElementReference.Create(value));
                    retval.Getter = (tt) => tt.Get(HistoryLogProperties.TimestampVariableFqNameProperty) == null
                        ? null
                        : (tt.Get(HistoryLogProperties.TimestampVariableFqNameProperty).Element != null
                            ? (tt.Get(HistoryLogProperties.TimestampVariableFqNameProperty).Element
                                .FullNameIdentifier.OptEscapedValue)
                            : (tt.Get(HistoryLogProperties.TimestampVariableFqNameProperty).FullNameIdentifier.OptEscapedValue));
                    // Timestamp candidates come from a separate filter that allows only DT-typed
                    // external variables.
                    retval.OptionGenerator = (WrappedItem) => this.GetTimestampVariablesForOptionGenerator();
                    retval.View =
                        new ResetPropertyViewWrapper<string>(
                            new EditablePropertyViewWrapper<string>(
                                new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target,
                                    prop))));
                    // Also listens to its own property name, because clearing the timestamp
                    // variable can hide the field when the type is StreamToFile.
                    retval.Sensitivity =
                        (WrappedItem, action) =>
                            Create((INotifyPropertyChanged)WrappedItem,
                                x => action(),
                                HistoryLogProperties.PlcHistoryProperty.Name,
                                HistoryLogProperties.HistoryTypeProperty.Name,
                                HistoryLogProperties.TimestampVariableFqNameProperty.Name);
                    return retval;
                }
                if (prop.Equals(HistoryLogProperties.HistoryTypeProperty))
                {
                    // The history-type selector is shown only while PLC history is enabled; the
                    // grid's default view is used for the enum.
                    var retval = new SimplePropertyGridRules<HistoryType>();
                    retval.VisibilityPredicate = (x) => HistoryLogProperties.PlcHistoryProperty.Get(x);
                    retval.Sensitivity =
                        (WrappedItem, action) =>
                            Create((INotifyPropertyChanged)WrappedItem,
                                x => action(),
                                HistoryLogProperties.PlcHistoryProperty.Name);
                    return retval;
                }
                return EmptyRules<T>();
            }

            /// <summary>
            /// Builds the options for the enable and trigger fields from all variables known to the
            /// current TypeManager.
            /// </summary>
            IEnumerable<string> GetVariablesForOptionGenerator()
            {
                return TypeManager.Current.Variables.Where((v) =>
                    {
                        if (v is Variable)
                        {
                            // Keeps a variable only if it is a Variable whose type equals Bool or
                            // AnyBit and whose kind is External; internal or other-kind variables
                            // of those types are rejected.
                            if (((Variable)v).Type.Equals(ElementaryType.Bool) || ((Variable)v).Type.Equals(GenericType.AnyBit))
                            {
                                if(((Variable)v).VarKind == Variable.Kind.External)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                ).Select((t) => t.FullNameIdentifier.OptEscapedValue);
            }

            IEnumerable<string> GetTimestampVariablesForOptionGenerator()
            {
                // Same selection idea for timestamps: a Variable with type DT and kind External,
                // projected to its escaped full name. The query runs lazily each time the options
                // are enumerated.
                return TypeManager.Current.Variables.Where((v) => (v is Variable) && ((Variable)v).Type.Equals(ElementaryType.Dt) && ((Variable)v).VarKind == Variable.Kind.External).Select((t) => t.FullNameIdentifier.OptEscapedValue);
            }
        }
    }
}
