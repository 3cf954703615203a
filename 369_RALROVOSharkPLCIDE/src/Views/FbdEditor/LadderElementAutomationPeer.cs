/*
 * Exposes a LadderElement to WPF UI Automation, with a fixed class name, a name chosen by the
 * element's Type, and the default child list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation.Peers;


namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    public class LadderElementAutomationPeer : FrameworkElementAutomationPeer
    {
        public LadderElementAutomationPeer(LadderElement owner) : base(owner)
        {
        }


        protected override string GetClassNameCore()
        {
            return "LadderElement";
        }

        protected override string GetNameCore()
        {
            // Owner is always a LadderElement, since the constructor accepts only that type.
            var ownerElement = this.Owner as LadderElement;
            switch (ownerElement.Type)
            {
                case LadderType.Left:
                    return "Left_LadderElement";
                case LadderType.Right:
                    return "Right_LadderElement";
                // None and any unlisted Type value both give "None_LadderElement".
                case LadderType.None:
                default:
                    return "None_LadderElement";
            }
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            return base.GetChildrenCore();
        }
    }
}
