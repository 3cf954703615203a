/*
 * Represents a channel node in the solution tree. It hands its item straight to the base view and
 * adds only a fixed automation identifier.
 */
#region     Using Directives

using System.Windows.Automation.Peers;
using System.Windows;

using RALROVO.ApplicationModel.Infrastructure.Document;

using ICSharpCode.AvalonEdit.Search;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit;
using RALROVO.ApplicationModel;
using RALROVO.Core.Gettext;
using RALROVO.Controls.Wpf;

#endregion

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    public class SolutionChannelView : SolutionItemView
    {
        #region     Constructors

        public SolutionChannelView(Item item) : base(item)
        {
        }

        #endregion
        #region     Overriden Methods

        /// <summary>
        /// Every instance returns the same literal, so this identifier names the kind of node, not
        /// a particular channel.
        /// </summary>
        public override string AutomationId
        {
            get { return "SolutionChannelView"; }
        }

        #endregion
    }
}
