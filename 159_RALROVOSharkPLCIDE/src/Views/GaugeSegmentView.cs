using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Resources;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Views
{
	/// <summary>
	///     View of a single <see cref="GaugeSegment" />
	/// </summary>
	public class GaugeSegmentView: ViewModelBase, ISelectable, IOrderIndex
	{
		#region public methods

		/// <summary>
		///     Initializes this view with the given <see cref="GaugeSegment" />
		/// </summary>
		/// <param name="gaugeSegment">
		///     the <see cref="GaugeSegment" /> to create a view for
		/// </param>
		/// <param name="template">
		///     information about what template is currently being edited
		/// </param>
		public void InitializeView(GaugeSegment gaugeSegment, int orderIndex, ApplicationModel.Infrastructure.Document.Item template)
		{
			// Copies the segment's values into this view's own properties, so edits in the grid
			// change only this view until GetGaugeSegment builds a new segment from them.
			From = gaugeSegment.From;
			To = gaugeSegment.To;
			Color = gaugeSegment.Color;
			OrderIndex = orderIndex;
			Template = template;

			// The property views are created after the values are copied, so each view's first
			// read through its getter sees the segment's values.
			FromView = GetPropertyView(FromProperty, this);
			ToView = GetPropertyView(ToProperty, this);
			ColorView = GetPropertyView(ColorProperty, this);
		}

		/// <summary>
		///     Gets a updated copy of the current <see cref="GaugeSegment" />
		/// </summary>
		/// <returns>
		///     the current <see cref="GaugeSegment" />
		/// </returns>
		public GaugeSegment GetGaugeSegment()
		{
			// Always returns a new segment built from the current From, To and Color, so the
			// segment passed to InitializeView is never changed by this view.
			return new GaugeSegment()
			{
				From = (HmiLinkBase)From,
				To = (HmiLinkBase)To, 
				Color = Color,
			};
		}

		#endregion

		#region private static members

		/// <summary>
		///     Gets the <see cref="SimplePropertyView" />
		///     for the given property and target
		/// </summary>
		/// <param name="property">
		///     the property to create a <see cref="SimplePropertyView" /> for
		/// </param>
		/// <param name="target">
		///     the object to create the view for
		/// </param>
		/// <returns>
		///     the new <see cref="SimplePropertyView" />
		/// </returns>
		private static SimplePropertyView GetPropertyView(PropertyDefinitionBase property, GaugeSegmentView target)
		{
			if (property.Equals(FromProperty))
			{
				// The grid edits From as text, but the setter does nothing; the link is only
				// written by OnSelectHmiVariableDialogResult when the selection dialog closes.
				var rules = new SimplePropertyGridRules<string>()
				{
					//Will be set by the EditablePropertyViewWrapper
					Getter = t => FromProperty.Get(t)?.ToString(),
					Setter = (t, value) => { },

					WriteabilityPredicate = t => t is GaugeSegmentView,

					View = new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
						new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, property)),
						isWrappedItemEditable: false,
						(t, rules) => CreateSelectHmiVariableDialog(t as GaugeSegmentView, FromProperty),
						(t, rules, result) => OnSelectHmiVariableDialogResult(t as GaugeSegmentView, result,
							FromProperty),
						(t, r) => { },
						title: GT._("Select From Variable"),
						windowParameters: new ApplicationModel.View.Dialog.WindowParameters()
						{
							Width = 600,
							Height = 600,
							SizeToContent = SizeToContent.Manual,
							ResizeMode = ResizeMode.CanResize,
						}),
				};

				// The view is taken from the rules and then given the same rules and target, so
				// the getter, setter and writeability predicate apply to this segment view.
				SimplePropertyView view = ((SimplePropertyGridRules)rules).GetView;
				view.SetRules(rules);
				view.SetTarget(target, property);
				return view;
			}
			else if (property.Equals(ToProperty))
			{
				var rules = new SimplePropertyGridRules<string>()
				{
					//Will be set by the EditablePropertyViewWrapper
					Getter = t => ToProperty.Get(t)?.ToString(),
					Setter = (t, value) => { },

					WriteabilityPredicate = t => t is GaugeSegmentView,

					View = new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
						new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, property)),
						isWrappedItemEditable: false,
						(t, rules) => CreateSelectHmiVariableDialog(t as GaugeSegmentView, ToProperty),
						(t, rules, result) => OnSelectHmiVariableDialogResult(t as GaugeSegmentView, result,
							ToProperty),
						(t, r) => { },
						title: GT._("Select To Variable"),
						windowParameters: new ApplicationModel.View.Dialog.WindowParameters()
						{
							Width = 600,
							Height = 600,
							SizeToContent = SizeToContent.Manual,
							ResizeMode = ResizeMode.CanResize,
						}),
				};

				SimplePropertyView view = ((SimplePropertyGridRules)rules).GetView;
				view.SetRules(rules);
				view.SetTarget(target, property);
				return view;
			}
			else if (property.Equals(ColorProperty))
			{
				// Unlike From and To, the colour is written straight through its property
				// definition, with choices taken from the composed palette.
				var rules = new SimplePropertyGridRules<Color>()
				{
					Getter = t => ColorProperty.Get(t),
					Setter = (t, value) => ColorProperty.Set(t, value),

					WriteabilityPredicate = t => t is GaugeSegmentView,

					View = new ColorPalettePropertyViewWrapper(new SimplePropertyView<Color>(target, ColorProperty),
						ColorPaletteManager.Current.ComposedPalette),
				};

				SimplePropertyView view = ((SimplePropertyGridRules)rules).GetView;
				view.SetRules(rules);
				view.SetTarget(target, property);
				return view;
			}
			// Only FromProperty, ToProperty and ColorProperty get a view; any other property
			// yields null.
			return null;
		}

		/// <summary>
		/// These definitions read and write this view's properties through the given lambdas, and
		/// GetPropertyView tells the properties apart by comparing against them.
		/// </summary>
		private static readonly PropertyDefinitionBase<HmiLinkBase> FromProperty = new TemporaryPropertyDefinition<HmiLinkBase, GaugeSegmentView>(
			"GaugeSegmentView.From", target => target.From, (target, value) => target.From = value);

		private static readonly PropertyDefinitionBase<HmiLinkBase> ToProperty = new TemporaryPropertyDefinition<HmiLinkBase, GaugeSegmentView>(
			"GaugeSegmentView.To", target => target.To, (target, value) => target.To = value);

		private static readonly PropertyDefinitionBase<Color> ColorProperty = new TemporaryPropertyDefinition<Color, GaugeSegmentView>(
			"GaugeSegmentView.Color", target => target.Color, (target, value) => target.Color = value);

		#endregion

		#region private methods

		/// <summary>
		///     Filters the given <see cref="IDialogItemWrapper" />,
		///     that represents a variable (IP variable or descriptive library variable)
		/// </summary>
		/// <param name="dialogItem">
		///     the <see cref="IDialogItemWrapper" /> to filter
		/// </param>
		/// <param name="typePredicate">
		///     the filter of descriptive library variables
		/// </param>
		/// <param name="typeSectionPredicate">
		///     the filter of IP variables
		/// </param>
		/// <returns>
		///     whether to filter out the given <see cref="IDialogItemWrapper" />
		/// </returns>
		private static bool FilterVariableDialogItem(IDialogItemWrapper dialogItem,
			Func<Compiler.STLib.Type, bool> typePredicate, Func<ImageParser.DataTypeSection, bool> typeSectionPredicate)
		{
			// Only the first wrapper kind that matches is checked; a data source variable is
			// tested with the section predicate, library elements and variable models with the
			// type predicate.
			if (dialogItem is IDialogItemWrapperWithDataSourceVariable dataSourceVariable && dataSourceVariable.Type is { } type)
			{
				if (typeSectionPredicate(type))
					return true;
			}
			else if (dialogItem is IDialogItemWrapperWithLibraryElement { Type: { } libraryElementType })
			{
				if (typePredicate(libraryElementType))
					return true;
			}
			else if (dialogItem is IDialogItemWrapperWithVariableModel { Type: { } variableModelType })
			{
				if (typePredicate(variableModelType))
					return true;
			}

			// Items of any other kind, or with no type, give false.
			return false;
		}

		/// <summary>
		///     Creates a <see cref="SelectHmiVariableDialog" />
		///     for the given target
		/// </summary>
		/// <param name="target">
		///     the target to create the <see cref="SelectHmiVariableDialog" /> for
		/// </param>
		/// <param name="property">
		///     the property, for which the dialog will be opened
		/// </param>
		/// <returns>
		///     the new <see cref="SelectHmiVariableDialog" />
		/// </returns>
		private static SelectHmiVariableDialog CreateSelectHmiVariableDialog(GaugeSegmentView target,
			PropertyDefinitionBase property)
		{

			// The same DInt predicate is passed for both library types and data type sections, so
			// segment limits only offer whole-number variables.
			Func<IDialogItemWrapper, bool> predicate = item => FilterVariableDialogItem(item,
				PropertyGridRulesValidationEwMkGadget.DIntTypePredicate,
				PropertyGridRulesValidationEwMkGadget.DIntTypePredicate);

			var dialogRoot = HmiGraphicTemplateManager.Current.CreateHmiVariableDialogRoot(target?.Template, predicate);

			// With no dialog root the dialog still opens, but with no items and no preselection.
			if (dialogRoot is null)
			{
				return SelectHmiVariableDialog.Create(Enumerable.Empty<IDialogItemWrapper>(), null,
					DataGridSelectionMode.Single, null, null, null, false);
			}
			else
			{
				// The link currently stored in the property is passed in so the dialog opens with
				// it already selected.
				return SelectHmiVariableDialog.CreateWithPreselectedLink(dialogRoot.Children,
					property.Get(target) as HmiLinkBase, DataGridSelectionMode.Single, predicate, predicate,
					target?.Template.GetRefSafe());
			}
		}

		/// <summary>
		///     Handles the result of a <see cref="SelectHmiVariableDialog" />
		/// </summary>
		/// <param name="target">
		///     the target, for which the dialog was opened
		/// </param>
		/// <param name="result">
		///     the <see cref="SelectHmiVariableResult" /> of the dialog
		/// </param>
		/// <param name="propertyDefinition">
		///     the property, for which the dialog was opened
		/// </param>
		private static void OnSelectHmiVariableDialogResult(object target, SelectHmiVariableResult result,
			PropertyDefinitionBase<HmiLinkBase> propertyDefinition)
		{
			HmiLinkBase? variable = null;

			// Only the first selected item is used; the dialog is created with single selection.
			var firstItem = result.First();
			if (firstItem is not null)
			{
				variable = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(firstItem);
			}
			
			// Set is called even when nothing was selected, so an empty selection stores null and
			// clears the limit.
			propertyDefinition.Set(target, variable);
		}

		#endregion

		#region public properties

		private HmiLinkBase m_From = null;
		/// <summary>
		///     the <see cref="HmiLinkBase" /> of this <see cref="GaugeSegmentView" />
		/// </summary>
		public HmiLinkBase From
		{
			get => m_From;
			set => DoPropertyChange(ref m_From, nameof(From), value);
		}

		private HmiLinkBase m_To = null;
		/// <summary>
		///     the <see cref="HmiLinkBase" /> of this <see cref="GaugeSegmentView" />
		/// </summary>
		public HmiLinkBase To
		{
			get => m_To;
			set => DoPropertyChange(ref m_To, nameof(To), value);
		}

		private Color m_Color;
		/// <summary>
		///     the <see cref="Color" /> of this <see cref="GaugeSegmentView" />
		/// </summary>
		public Color Color
		{
			get => m_Color;
			set => DoPropertyChange(ref m_Color, nameof(Color), value);
		}

		/// <summary>
		///     the document item of the edited template
		/// </summary>
		public ApplicationModel.Infrastructure.Document.Item Template { get; private set; }

		/// <summary>
		///     the <see cref="SimplePropertyView" /> of the <see cref="From" />
		/// </summary>
		public SimplePropertyView FromView { get; private set; }

		/// <summary>
		///     the <see cref="SimplePropertyView" /> of the <see cref="To" />
		/// </summary>
		public SimplePropertyView ToView { get; private set; }

		/// <summary>
		///     the <see cref="SimplePropertyView" /> of the <see cref="Color" />
		/// </summary>
		public SimplePropertyView ColorView { get; private set; }
        
		int m_OrderIndex = 0;
		/// <summary>
		///     the index of the <see cref="GaugeSegment" />
		/// </summary>
		public int OrderIndex
		{
			get => m_OrderIndex;
			set => DoPropertyChange(ref m_OrderIndex, nameof(OrderIndex), value);
		}

		#endregion
	}
}
