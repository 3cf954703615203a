/*
 * Builds the value editor for an enum member. The member's value is stored as a decimal, and the
 * editor is typed to match the enum's underlying numeric type. The constructor finds the enclosing
 * TypeNodeView and, when its TypeContext is an EnumContext, registers RefreshEditor for
 * UnderlyingType changes, so the editor is rebuilt whenever that type changes. RefreshEditor
 * resolves the numeric type, falling back to UInt16, and wraps the editor construction in a Lazy.
 * On first access, the Lazy dispatches that type through PropertyRulesDispatcher to pick typed
 * grid rules. Dispose detaches any editor that was built and drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    /// <summary>Provides the <see cref="MemberView"/>'s value editor.</summary>
    internal sealed class MemberValueCellView : CellEditorBase<MemberView>
    {
        /// <summary>Value editor for this value cell.</summary>
        private Lazy<IViewModel> m_ValueEditor;

        /// <summary>Helps to dispatch most appropriate <see cref="SimplePropertyGridRules{TValue}"/>
        /// depending on the enum context underlying type.</summary>
        private PropertyRulesDispatcher m_PropertyRulesDispatcher;

        /// <summary>Observer of the enum's underlying type.</summary>
        private IDisposable m_UnderlyingTypeSubscription;

        /// <summary>Initializes fields and from <see cref="m_ValueEditor"/>.</summary>
        public MemberValueCellView(MemberView view)
            : base(view, nameof(Value))
        {
            // The dispatcher is a struct held in a field; its Scope is filled in later, just
            // before each dispatch, inside the lazy factory.
            m_PropertyRulesDispatcher = default;
            TypeNodeView typeNodeView = view.GetPredecessor<TypeNodeView>();

            // Only an enum context has an underlying type to observe; with no predecessor or a
            // non-enum context, no subscription is made and the editor stays on the fallback type.
            m_UnderlyingTypeSubscription = typeNodeView?.TypeContext is EnumContext context
                ? context.AddPropertyChangedHandler(RefreshEditor, nameof(EnumContext.UnderlyingType))
                : null;

            // Builds the first editor; m_ValueEditor is still null here, so no change notification
            // is raised.
            RefreshEditor(typeNodeView?.TypeContext as EnumContext);
        }

        /// <summary>Represents the encapsulated value.</summary>
        internal static readonly TemporaryPropertyDefinition<decimal, MemberView> ValueProperty =
            new TemporaryPropertyDefinition<decimal, MemberView>(
                "Temporary.Member.Value",
                target => target.Value,
                (target, value) => target.Value = value);

        /// <summary>Gets string representation of the encapsulated value.</summary>
        public override string Value => ValueProperty.Get(Target).ToString();

        /// <inheritdoc/>
        public override IViewModel ValueEditor => m_ValueEditor?.Value;

        /// <summary>Updates ValueEditor property to ensure the current editor represents the parent (TypeNodeView) model's Underlying type.</summary>
        /// <param name="context">Context object which provides the data type to the enum member.</param>
        public void RefreshEditor(EnumContext context)
        {
            bool notifyValueEditorChanged = false;

            // Only an editor that was actually materialized holds rules bound to Target; an unread
            // Lazy has nothing to detach and nothing displayed to replace.
            if (m_ValueEditor?.IsValueCreated ?? false)
            {
                if (ValueEditor is SimplePropertyView spv)
                {
                    spv.ResetRulesAndTarget();
                    // A visible editor is being replaced, so bindings must be told to re-read
                    // ValueEditor once the new Lazy is in place.
                    notifyValueEditorChanged = true;
                }
            }

            // For example, an UnderlyingType whose name maps to a native byte type yields a
            // byte-typed editor, while an unknown name yields UInt16.
            INumericType type = ResolveUnderlyingType(context);
            // The scope is captured at refresh time and used by the rules' validation when the
            // editor is later built.
            IEntryScopeProvider<ITypeEditorEntryView> scope = Target.GetPredecessor<IEntryScopeProvider<ITypeEditorEntryView>>();

            m_ValueEditor = new Lazy<IViewModel>(
                () =>
                {
                    // Scope must be assigned before dispatching because the dispatcher copies it
                    // into the rules it creates.
                    m_PropertyRulesDispatcher.Scope = scope;
                    // Passing by ref makes the dispatch run on the field itself rather than on a
                    // copy of the struct.
                    SimplePropertyGridRules[] rules = type.DispatchTo<PropertyRulesDispatcher, SimplePropertyGridRules[]>(ref m_PropertyRulesDispatcher);

                    // An empty rule set gets the shared undefined placeholder instead of a grid
                    // view.
                    return rules.Length is 0
                        ? UndefinedValueView.Instance
                        : SimplePropertyGrid.GenerateSingle(Target, ValueProperty, rules);
                });

            if (notifyValueEditorChanged)
            {
                // Raised only after m_ValueEditor holds the new Lazy, so a listener that reads
                // ValueEditor immediately gets the rebuilt editor.
                RaisePropertyChanged(nameof(ValueEditor));
            }
        }

        /// <summary>Extracts the underlying type from the context.</summary>
        private static INumericType ResolveUnderlyingType(EnumContext context)
        {
            if (context == null)
            {
                // Without an enum context, UInt16 is used as the default type.
                return RuntimeType.UInt16;
            }

            if (!NativeTypeNode.GetNativeTypeFromName(context.UnderlyingType.Name, out NativeTypeNode nativeTypeNode))
            {
                // A name that is not a known native type also falls back to UInt16.
                nativeTypeNode = NativeTypeNode.UInt16;
            }

            if (nativeTypeNode.NativeType is not INumericType nt)
            {
                // A native type that is not numeric, and therefore cannot hold an enum value,
                // falls back to UInt16 as well.
                nt = RuntimeType.UInt16;
            }

            return nt;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            base.Dispose();

            // Internal collection held by the simple property grid
            // keeps reference for the member view, which is prevents it from
            // disposal and thus, creates a resource leakage.
            if (m_ValueEditor?.IsValueCreated ?? false)
            {
                if (ValueEditor is SimplePropertyView spview)
                {
                    spview.ResetRulesAndTarget();
                }
            }

            // After disposal ValueEditor returns null instead of building a new editor.
            m_ValueEditor = null;

            // The subscription is null when the member was created without an enum context.
            if (m_UnderlyingTypeSubscription != null)
            {
                m_UnderlyingTypeSubscription.Dispose();
                m_UnderlyingTypeSubscription = null;
            }
        }

        /// <summary>Provides appropriate <see cref="SimplePropertyGridRules{TValue}"/> for concrete <see cref="IPrimitiveType{TClrType}"/>.</summary>
        private struct PropertyRulesDispatcher : IPrimitiveTypeDispatcher<SimplePropertyGridRules[]>
        {
            /// <summary>Scope for the underlying type.</summary>
            public IEntryScopeProvider<ITypeEditorEntryView> Scope;

            /// <inheritdoc/>
            public SimplePropertyGridRules[] Dispatch<TClrType>(IPrimitiveType<TClrType> type)
                where TClrType : unmanaged
            {
                // Lambdas in a struct's instance method cannot capture the struct's own fields, so
                // Scope is copied to a local that the validation closures capture.
                IEntryScopeProvider<ITypeEditorEntryView> scope = Scope;

                // TClrType is compared at runtime to choose a rule set whose value type matches
                // the primitive; each supported unsigned width has its own branch.
                if (typeof(TClrType) == typeof(byte))
                {
                    // The decimal is clamped into the byte range for display, so a stored 300 is
                    // shown as 255 and a stored -1 as 0.
                    return new SimplePropertyGridRules<byte>[]
                    {
                        new CommonWrappingRules<byte>(),
                        new SimplePropertyGridRules<byte>
                        {
                            Getter = target => (byte)ValueProperty.Get(target).Clamp(0, byte.MaxValue),
                            Setter = (target, value) => ValueProperty.Set(target, value),
                            Validation = (target, value) =>
                            {
                                // The candidate value is widened back to decimal and validated
                                // against the other entries in the scope under the name "Value"; a
                                // null result means the value is accepted.
                                IReadOnlyList<ValidationError> report = scope.ValidateInScope((ITypeEditorEntryView)target, "Value", (decimal)value);

                                // All validation messages are joined with line breaks into a
                                // single exception that the grid reports.
                                return report.Count == 0
                                    ? null
                                    : new Exception(string.Join("\n", report.Select(static r => r.Message)));
                            },
                            View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>(null)),
                        },
                    };
                }

                if (typeof(TClrType) == typeof(ushort))
                {
                    // Same rule shape as the byte case, with clamping to 0 through 65535.
                    return new SimplePropertyGridRules<ushort>[]
                    {
                        new CommonWrappingRules<ushort>(),
                        new SimplePropertyGridRules<ushort>
                        {
                            Getter = target => (ushort)ValueProperty.Get(target).Clamp(0, ushort.MaxValue),
                            Setter = (target, value) => ValueProperty.Set(target, value),
                            Validation = (target, value) =>
                            {
                                IReadOnlyList<ValidationError> report = scope.ValidateInScope((ITypeEditorEntryView)target, "Value", (decimal)value);

                                return report.Count == 0
                                    ? null
                                    : new Exception(string.Join("\n", report.Select(static r => r.Message)));
                            },
                            View = new EditablePropertyViewWrapper<ushort>(new SimplePropertyView<ushort>(null)),
                        },
                    };
                }

                if (typeof(TClrType) == typeof(uint))
                {
                    // Same rule shape, clamped to 0 through uint.MaxValue.
                    return new SimplePropertyGridRules<uint>[]
                    {
                        new CommonWrappingRules<uint>(),
                        new SimplePropertyGridRules<uint>
                        {
                            Getter = target => (uint)ValueProperty.Get(target).Clamp(0, uint.MaxValue),
                            Setter = (target, value) => ValueProperty.Set(target, value),
                            Validation = (target, value) =>
                            {
                                IReadOnlyList<ValidationError> report = scope.ValidateInScope((ITypeEditorEntryView)target, "Value", (decimal)value);

                                return report.Count == 0
                                    ? null
                                    : new Exception(string.Join("\n", report.Select(static r => r.Message)));
                            },
                            View = new EditablePropertyViewWrapper<uint>(new SimplePropertyView<uint>(null)),
                        },
                    };
                }

                if (typeof(TClrType) == typeof(ulong))
                {
                    // Same rule shape, clamped to 0 through ulong.MaxValue, which a decimal holds
                    // exactly.
                    return new SimplePropertyGridRules<ulong>[]
                    {
                        new CommonWrappingRules<ulong>(),
                        new SimplePropertyGridRules<ulong>
                        {
                            Getter = target => (ulong)ValueProperty.Get(target).Clamp(0, ulong.MaxValue),
                            Setter = (target, value) => ValueProperty.Set(target, value),
                            Validation = (target, value) =>
                            {
                                IReadOnlyList<ValidationError> report = scope.ValidateInScope((ITypeEditorEntryView)target, "Value", (decimal)value);

                                return report.Count == 0
                                    ? null
                                    : new Exception(string.Join("\n", report.Select(static r => r.Message)));
                            },
                            View = new EditablePropertyViewWrapper<ulong>(new SimplePropertyView<ulong>(null)),
                        },
                    };
                }

                // Any other primitive type, signed types included, gets a read-only text view of
                // the decimal value; its setter ignores input and the predicate blocks editing.
                return new SimplePropertyGridRules<string>[]
                {
                    new CommonWrappingRules<string>(),
                    new SimplePropertyGridRules<string>
                    {
                        Getter = target => ValueProperty.Get(target).ToString(),
                        Setter = (_, _) => {},
                        WriteabilityPredicate = _ => false,
                        View = new SimplePropertyView<string>(null),
                    },
                };
            }
        }
    }
}
