/*
 * Edits one bar graph limit, a linked HMI variable plus a color, through property grid editors.
 * InitializeView copies the model's values, the order index and the template, then builds one
 * editor view per property. GetBarGraphLimit builds a new model from the current values. The value
 * editor does not accept typed text: it opens a variable selection dialog rooted at the template,
 * and the chosen link is written back through the same property definition. The color editor
 * offers the composed palette.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Resources;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// OrderIndex lives only on the view; GetBarGraphLimit does not copy it into the model.
    /// </summary>
    public class BarGraphLimitView : ViewModelBase, ISelectable, IOrderIndex
    {
        private HmiLinkBase m_Value;
        private Color m_Color;
        private int m_OrderIndex;

        /// <summary>
        /// The definitions are static and shared by all instances; their getters and setters go
        /// through the public properties, so edits made by the editors raise the same change
        /// notifications as direct assignment.
        /// </summary>
        private static readonly PropertyDefinitionBase<HmiLinkBase> ValueProperty = new TemporaryPropertyDefinition<HmiLinkBase, BarGraphLimitView>("BarGraphLimitView.Value", target => target.Value, (target, value) => target.Value = value, null);
        private static readonly PropertyDefinitionBase<Color> ColorProperty = new TemporaryPropertyDefinition<Color, BarGraphLimitView>("BarGraphLimitView.Color", target => target.Color, (target, value) => target.Color = value, null);

        public HmiLinkBase Value { get { return m_Value; } set { DoPropertyChange(ref m_Value, "Value", value); } }

        public Color Color { get { return m_Color; } set { DoPropertyChange(ref m_Color, "Color", value); } }



        public ApplicationModel.Infrastructure.Document.Item Template { get; private set; }
        public SimplePropertyView ValueView { get; private set; }
        public SimplePropertyView ColorView { get; private set; }

        public int OrderIndex { get { return m_OrderIndex; } set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); } }



        public BarGraphLimitView()
        {
        }

        /// <summary>
        /// The properties must be set before the views are built, because each view is bound to
        /// this instance. A second call builds new editor views and replaces the old ones.
        /// </summary>
        public void InitializeView(BarGraphLimit barGraphLimit, int orderIndex, ApplicationModel.Infrastructure.Document.Item template)
        {
            Value = barGraphLimit.Value;
            Color = barGraphLimit.Color;
            OrderIndex = orderIndex;
            Template = template;

            ValueView = GetPropertyView(ValueProperty, this);
            ColorView = GetPropertyView(ColorProperty, this);
        }

        /// <summary>
        /// Each call returns a new model holding only Value and Color; Template and OrderIndex are
        /// not part of it.
        /// </summary>
        public BarGraphLimit GetBarGraphLimit()
        {
            return new BarGraphLimit
            {
                Value = Value, Color = Color
            };
        }



        /// <summary>
        /// Chooses the editor by which static definition is passed in, and returns null for any
        /// other property.
        /// </summary>
        private static SimplePropertyView GetPropertyView(PropertyDefinitionBase property, BarGraphLimitView target)
        {
            if (property.Equals(ValueProperty))
            {
                // The text setter does nothing, so typing cannot change the link; the dialog
                // result handler writes through ValueProperty instead. The getter shows the link's
                // ToString, or null when no link is set.
                var rules = new SimplePropertyGridRules<string>
                {
                    Getter = t => ValueProperty.Get(t)?.ToString(),
                    Setter = (t, value) => { },
                    WriteabilityPredicate = t => t is BarGraphLimitView
                };
                // The dialog opens at 600 by 600, centered on screen, and can be resized with the
                // grip; the initializer overrides the width, height, sizing and resize mode passed
                // to the constructor.
                rules.View = new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                    new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, property), null, null),
                    false,
                    (t, _) => CreateSelectHmiVariableDialog(t as BarGraphLimitView, ValueProperty),
                    (t, _, result) => OnSelectHmiVariableDialogResult(t as BarGraphLimitView, result, ValueProperty),
                    (t, _) => { },
                    GT._("Select Value Variable"), null, null, false,
                    new WindowParameters(double.NaN, double.NaN, 0d, 0d, System.Windows.ResizeMode.NoResize, System.Windows.SizeToContent.WidthAndHeight, System.Windows.WindowStartupLocation.CenterScreen)
                    {
                        Width = 600d, Height = 600d, SizeToContent = System.Windows.SizeToContent.Manual, ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip
                    });

                // The view taken from the rules is the wrapper assigned above; it needs both the
                // rules and the target before it is returned.
                var valueView = rules.GetView;
                valueView.SetRules(rules);
                valueView.SetTarget(target, property);
                return valueView;
            }
            if (property.Equals(ColorProperty))
            {
                var rules = new SimplePropertyGridRules<Color>
                {
                    Getter = t => ColorProperty.Get(t),
                    Setter = (t, value) => ColorProperty.Set(t, value),
                    WriteabilityPredicate = t => t is BarGraphLimitView,
                    View = new ColorPalettePropertyViewWrapper(new SimplePropertyView<Color>(target, ColorProperty), ColorPaletteManager.Current.ComposedPalette)
                };

                var colorView = rules.GetView;
                colorView.SetRules(rules);
                colorView.SetTarget(target, property);
                return colorView;
            }
            return null;
        }

        /// <summary>
        /// Picks the predicate by wrapper kind: data source variables are tested with the section
        /// predicate, while library elements and variable models are tested with the type
        /// predicate. A null type or any other item kind yields false.
        /// </summary>
        private static bool FilterVariableDialogItem(SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapper dialogItem, Func<SharkPLC.Compiler.STLib.Type, bool> typePredicate, Func<SharkPLC.ImageParser.DataTypeSection, bool> typeSectionPredicate)
        {
            if (dialogItem is SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapperWithDataSourceVariable dataSourceVariableWrapper)
            {
                var dataSourceVariable = dataSourceVariableWrapper.Type;
                if (dataSourceVariable != null && typeSectionPredicate(dataSourceVariable))
                {
                    return true;
                }
            }
            else if (dialogItem is SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapperWithLibraryElement libraryElementWrapper)
            {
                var type = libraryElementWrapper.Type;
                if (type != null && typePredicate(type))
                {
                    return true;
                }
            }
            else if (dialogItem is SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapperWithVariableModel variableModelWrapper)
            {
                var type = variableModelWrapper.Type;
                if (type != null && typePredicate(type))
                {
                    return true;
                }
            }
            return false;
        }

        private static SelectHmiVariableDialog CreateSelectHmiVariableDialog(BarGraphLimitView target, PropertyDefinitionBase property)
        {
            // Both filters use the same DInt predicate, so only items whose type passes it are
            // offered. The same function is later passed for both filter slots of the dialog.
            Func<SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapper, bool> filterFunc = item => FilterVariableDialogItem(item, PropertyGridRulesValidationEwMkGadget.DIntTypePredicate, PropertyGridRulesValidationEwMkGadget.DIntTypePredicate);

            var root = HmiGraphicTemplateManager.Current.CreateHmiVariableDialogRoot(target?.Template, filterFunc);
            // When no root can be built for the template, an empty dialog is returned instead, so
            // the editor still opens.
            if (root == null)
            {
                return SelectHmiVariableDialog.Create(Enumerable.Empty<SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapper>(),
                    null, System.Windows.Controls.DataGridSelectionMode.Single,
                    null, null, null, false);
            }

            // The limit's current link is preselected, so reopening the dialog shows the existing
            // choice.
            return SelectHmiVariableDialog.CreateWithPreselectedLink(root.Children, property.Get(target) as HmiLinkBase,
                System.Windows.Controls.DataGridSelectionMode.Single, filterFunc, filterFunc, target?.Template.GetRefSafe(),
                false);
        }

        /// <summary>
        /// Only the first result entry is used, which fits the single selection mode. A null entry
        /// sets the link to null and clears the limit's variable.
        /// </summary>
        private static void OnSelectHmiVariableDialogResult(object target, SelectHmiVariableResult result, PropertyDefinitionBase<HmiLinkBase> property)
        {
            HmiLinkBase hmiLink = null;
            var newResult = result.First();
            if (newResult is not null)
            {
                hmiLink = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(newResult);
            }

            property.Set(target, hmiLink);
        }
    }
}
