/*
 * A dockable tool view titled "Properties" that docks at the bottom by default and is offered in
 * every mode the global mode manager lists. While it has focus, its own lookup is attached as a
 * child of the modules lookup. The lookup is detached when focus is lost, so the two handlers must
 * stay paired.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core;
using RALROVO.Core.Gettext;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Views
{
    [ToolView]
    public class PropertyView : ApplicationModel.ViewModelBase, ApplicationModel.IFocusable, ApplicationModel.IActivable, ApplicationModel.Infrastructure.IToolView, ApplicationModel.IViewModel, ApplicationModel.IHiddeable, ApplicationModel.IIdentification, ApplicationModel.IGuiContextProvider
    {
        #region Properties
        public string Name => GT._("Properties");
        public ApplicationModel.Infrastructure.ToolViewDock DefaultDock => ApplicationModel.Infrastructure.ToolViewDock.Bottom;
        public IEnumerable<ApplicationModel.Infrastructure.ModeIdentity> Modes => ApplicationModel.Infrastructure.GlobalContext.ModeManager.Modes;
        #endregion

        #region Constructor
        public PropertyView()
        {
            // Registers the view as its own GUI context.
            ContextsList.Add(this);
        }
        #endregion

        #region Functionality
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // GetLookup is called with the same arguments here and in OnUnfocused, so the child
            // removed matches the child added.
            GlobalContext.LookupManager.ModulesLookup.AddChild(GlobalContext.LookupManager.GetLookup(this, true));
        }
        protected override void OnUnfocused()
        {
            GlobalContext.LookupManager.ModulesLookup.RemoveChild(GlobalContext.LookupManager.GetLookup(this, true));
        }
        #endregion

        /// <summary>
        /// Fixed identifier, the same for every instance.
        /// </summary>
        public string Id => "PROPERTY_VIEW";
    }
}
