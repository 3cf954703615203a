/*
 * Edits a string property through a type-suggestion selector. On activation, the selector's text
 * and selection are seeded from the current value. Handlers are then subscribed so that any change
 * to the selection or to the filter text writes back to Value. The written value is the first
 * selected item's name, or the typed filter text when nothing is selected. Deactivation, which
 * also runs on a rules reset, disposes those handlers.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views.Utility;


namespace RALROVO.SharkPLC.IDE.Views.PropertyGrid
{
	public class TypeSuggestingPropertyViewWrapper : SimplePropertyViewWrapper<string>, IActivable
	{
		protected IDisposable m_Subscription;

		protected ISelectorView<TypeSuggestionView> m_SuggestionsView;

		public override string ViewName
		{
			get { return "suggestions"; }
		}

		public ISelectorView<TypeSuggestionView> SuggestionsView
		{
			get { return m_SuggestionsView; }
		}

		public TypeSuggestingPropertyViewWrapper(SimplePropertyView<string> wrapped, ISelectorView<TypeSuggestionView> selectorView) : base(wrapped)
		{
			this.m_SuggestionsView = selectorView;
		}

		public override void ResetRulesAndTarget()
		{
			base.ResetRulesAndTarget();
			// Drops the subscriptions so the selector stops writing into Value once the rules and
			// target are reset.
			OnDeactivated();
		}

		protected override void OnActivated()
		{
			// The clear and the preselection happen before the handlers are attached, so these
			// changes do not write back into Value.
			m_SuggestionsView.SelectedItemsList.Clear();
			HandlePreselection();
			m_Subscription = CompoundDisposable.Create(
				m_SuggestionsView.SelectedItems.AddCollectionChangedHandler((sender, args) =>
					base.Value = m_SuggestionsView.SelectedItems.FirstOrDefault()?.Name ?? m_SuggestionsView.FilterText),
				m_SuggestionsView.AddPropertyChangedHandler(sender =>
							base.Value = m_SuggestionsView.SelectedItems.FirstOrDefault()?.Name ?? m_SuggestionsView.FilterText, "FilterText"));
		}

		protected void HandlePreselection()
		{
			var typeName = SuggestionsView.Text = base.Value;
			
			// The match ignores case, so a value "int" selects a suggestion named "Int".
			SuggestionsView.SelectedItem = SuggestionsView.FilteredItems.FirstOrDefault(v => string.Equals(typeName, v.Name,
				StringComparison.InvariantCultureIgnoreCase));

			if (!SuggestionsView.FilteredItems.Any()) SuggestionsView.FilterText = null;
		}

		protected override void OnDeactivated()
		{
			DisposeHelpers.Cleanup(ref m_Subscription);
		}
	}
}
