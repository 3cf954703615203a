using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: one styleable property whose value in the gadget differs from
    /// the style's (<see cref="OldValue"/> is the style's, <see cref="NewValue"/> the gadget's).
    /// </summary>
    public class StyleValueDifference
    {
        public StyleValueDifference(PropertyDefinitionBase property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public PropertyDefinitionBase Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>
    /// Written from its callers: what adding one gadget to the styles changes in the style of its
    /// gadget type, or the new style made for a type the styles don't hold yet.
    /// </summary>
    public class GadgetStyleDiff
    {
        public GadgetStyleDiff(GadgetStyle affectedStyle, bool isNewStyle, IEnumerable<StyleValueDifference> differences)
        {
            AffectedStyle = affectedStyle;
            IsNewStyle = isNewStyle;
            Differences = differences.ToList();
        }

        public GadgetStyle AffectedStyle { get; }
        public bool IsNewStyle { get; }
        public IList<StyleValueDifference> Differences { get; }
    }

    /// <summary>Written from its callers: the styles document chosen and the changes to apply to it.</summary>
    public class AddGadgetToStylesDialogResult
    {
        public AddGadgetToStylesDialogResult(GadgetStyles targetStyles, IEnumerable<GadgetStyleDiff> differences)
        {
            TargetStyles = targetStyles;
            Differences = differences.ToList();
        }

        public GadgetStyles TargetStyles { get; }
        public IList<GadgetStyleDiff> Differences { get; }
    }

    /// <summary>
    /// Written from its callers: the "Add Gadget to Styles" dialog. For the chosen styles document
    /// it lists, for each gadget type among the gadgets (the first gadget of a type counts), the
    /// styleable values that differ from that type's style; the result carries them.
    /// </summary>
    public class AddGadgetToStylesDialog : DialogLogicBase<AddGadgetToStylesDialogResult>
    {
        private readonly List<GadgetBase> m_Gadgets;
        private ItemReference m_TargetStyles;

        public AddGadgetToStylesDialog(ItemReference preselectedStyles, IEnumerable<GadgetBase> gadgets)
        {
            m_Gadgets = gadgets.ToList();
            TargetStyles = preselectedStyles;
        }

        /// <summary>The styles document the gadgets are added to.</summary>
        public ItemReference TargetStyles
        {
            get => m_TargetStyles;
            set
            {
                DoPropertyChange(ref m_TargetStyles, nameof(TargetStyles), value);
                UpdateResult();
            }
        }

        private void UpdateResult()
        {
            var styles = m_TargetStyles?.Element?.GetDocument() as GadgetStyles;
            Result = styles == null ? null : new AddGadgetToStylesDialogResult(styles, CreateDifferences(styles, m_Gadgets));
            HasResult = Result != null;
        }

        public static IEnumerable<GadgetStyleDiff> CreateDifferences(GadgetStyles styles, IEnumerable<GadgetBase> gadgets)
        {
            foreach (var gadget in gadgets.GroupBy(g => g.TypeId).Select(g => g.First()))
            {
                var style = styles.Styles.FirstOrDefault(s => string.Equals(s.GadgetType, gadget.TypeId, System.StringComparison.InvariantCultureIgnoreCase));
                var isNew = style == null;
                if (isNew)
                    style = new GadgetStyle(styles) { GadgetType = gadget.TypeId };
                var differences = new List<StyleValueDifference>();
                foreach (var property in style.StyleableProperties.Where(p => p.IsDefinedFor(gadget)))
                {
                    var value = property.Get(gadget);
                    if (!style.CompareValue(property, value, out var oldValue))
                        differences.Add(new StyleValueDifference(property, style.TryGetValue(property, out var styleValue) ? styleValue : null, value));
                }
                if (isNew || differences.Count > 0)
                    yield return new GadgetStyleDiff(style, isNew, differences);
            }
        }
    }
}
