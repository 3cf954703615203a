using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    /// <summary>Represents the cell representing type of <see cref="TypeNodeView"/>'s encapsulated type.</summary>
    internal sealed class TypeNodeTypeCellView : ViewModelBase, IDisposable
    {
        /// <summary>Provides editor for the cell.</summary>
        private Lazy<IViewModel> m_ValueEditor;

        /// <summary>Subscription to view's context type change event.</summary>
        private IDisposable m_OnViewContextChanged;

        /// <summary>Subscription to context's underlying type change event.</summary>
        private IDisposable m_OnContextTypeChanged;

        /// <summary>Initializes the cell editor.</summary>
        /// <param name="nodeView">Type node, whose type will be observed and manipulated by the cell.</param>
        public TypeNodeTypeCellView(TypeNodeView nodeView)
        {
            Target = nodeView;

            m_OnViewContextChanged = nodeView.AddPropertyChangedHandler(
                view =>
                {
                    // Drop the subscription to the previous context first, so a context that is
                    // replaced can no longer raise Value changes for this cell.
                    m_OnContextTypeChanged?.Dispose();

                    // Only an enum context has an underlying type to observe; for any other
                    // context the subscription stays disposed and Value shows "*".
                    if (view.TypeContext is EnumContext context)
                    {
                        m_OnContextTypeChanged = context.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Value)), nameof(EnumContext.UnderlyingType));
                    }

                    // Raised regardless of the context kind, because Value depends on the context
                    // itself, not only on its underlying type.
                    RaisePropertyChanged(nameof(Value));
                },
                nameof(TypeNodeView.TypeContext));

            // The handler above fires only on later changes, so the context present at
            // construction is subscribed here by hand.
            if (Target.TypeContext is EnumContext c)
            {
                m_OnContextTypeChanged = c.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Value)), nameof(EnumContext.UnderlyingType));
            }

            m_ValueEditor = new Lazy<IViewModel>(
                () =>
                {
                    TypeNodeView target = Target;
                    TemporaryPropertyDefinition<string, TypeNodeView> prop = TypeProperty;
                    var rules = new SimplePropertyGridRules<string>[]
                    {
                        new SimplePropertyGridRules<string>
                        {
                            // Read-only view: the property setter throws, so the writeability
                            // predicate must stay false or an edit would raise
                            // InvalidOperationException.
                            View = new SimplePropertyView<string>(null),
                            WriteabilityPredicate = _ => false,
                        },
                    };

                    IViewModel value = SimplePropertyGrid.GenerateSingle(target, prop, rules);

                    return value;
                });
        }

        /// <summary>Represents the encapsulated datatype.</summary>
        internal static readonly TemporaryPropertyDefinition<string, TypeNodeView> TypeProperty =
            new TemporaryPropertyDefinition<string, TypeNodeView>(
                "Temporary.Node.Type",
                view =>
                {
                    // "*" stands for any context that is not an enum, which has no underlying type
                    // to show.
                    return view.TypeContext is EnumContext e ? e.UnderlyingType.Name : "*";
                },
                (_, _) => throw new InvalidOperationException());

        /// <inheritdoc cref="TypeProperty"/>
        public string Value => TypeProperty.Get(Target);

        /// <summary>Provides a default value editor for this cell, if the cell is a value type cell.</summary>
        public IViewModel ValueEditor => m_ValueEditor?.Value;

        /// <inheritdoc cref="Target"/>
        private TypeNodeView Target { get; }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Detaching rules from the target here to avoid leakage via expressions and events
            if (m_ValueEditor?.IsValueCreated ?? false)
            {
                // Created only when the editor was actually requested; reading ValueEditor before
                // this check would build an editor just to dispose it.
                if (ValueEditor is SimplePropertyView spv)
                {
                    spv.ResetRulesAndTarget();
                }
            }

            if (m_OnViewContextChanged != null)
            {
                m_OnViewContextChanged.Dispose();
                m_OnViewContextChanged = null;
            }

            if (m_OnContextTypeChanged != null)
            {
                m_OnContextTypeChanged.Dispose();
                m_OnContextTypeChanged = null;
            }

            // Cleared last so a ValueEditor read after disposal returns null instead of rebuilding
            // the editor.
            m_ValueEditor = null;
        }
    }
}
