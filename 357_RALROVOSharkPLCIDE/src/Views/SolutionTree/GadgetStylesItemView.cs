using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    /// <summary>
    /// Shown when "GadgetStyles.xml" was explicitly created as NEW Item in HMI Graphics directory.
    /// </summary>
    public class GadgetStylesItemView : SolutionItemView
    {
        /// <summary>
        /// Null when there is no wrapped item or when its document is not a GadgetStyles.
        /// </summary>
        public GadgetStyles Styles
        {
            get
            {
                Item item = WrappedItem;
                return item?.GetDocument() as GadgetStyles;
            }
        }

        public GadgetStylesItemView(Item item)
            : base(item)
        {
        }

        public override bool CanPaste(IRalrovoSerializable o)
        {
            // A style may be pasted only in the default editing mode, and only if no style for the
            // same gadget definition is already in the list, so each gadget keeps at most one
            // style.
            if(o is GadgetStyle && EditingModes.Default.IsCurrent())
            {
                GadgetStyle newStyle = o as GadgetStyle;
                // allow past only if not already present in current style, disallow pasting a new "The Styles" here!
                 
                return !Styles.Styles.Any(st => st.GadgetDefinition == newStyle.GadgetDefinition);
            }
        
            // Anything that is not a GadgetStyle, or any paste outside the default mode, falls
            // back to the base rules.
            return base.CanPaste(o);
        }

        public override void Paste(IRalrovoSerializable o)
        {
            if(o is GadgetStyle)
            {
                // The parent link is set before the style is added, so the style already points at
                // its owning set when it joins the list.
                GadgetStyles parent = Styles;
                (o as GadgetStyle).ParentStyles = parent;
                parent.Styles.Add(o as GadgetStyle);
            }
            else
                base.Paste(o);
        }
    }
}
