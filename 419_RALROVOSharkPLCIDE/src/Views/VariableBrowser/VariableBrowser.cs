/*
 * Declares the variable browser tool window as a VariableTreeView registered as a tool view. It
 * supplies its fixed identity, its translated title, a cached icon, a default left dock and the
 * modes it appears in. When it gains focus, it attaches its own lookup to the UI context lookup,
 * so code that reads the UI context can see what the browser exposes.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    [ToolView("Documents")]
    public class VariableBrowser : VariableTreeView, IToolView, IViewModel, IActivable, IHiddeable, IIdentification
    {
        /// <summary>
        /// Registers the help path for this view type as item metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_VariableBrowser_Metadata = MetadataDefinition.Create(typeof(VariableBrowser), MetadataProperties.HelpPath, "caldelio_ide;variable_browser");

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            LookupBase lookup = m_Lookup;   // Use explicit local variable 'lookup' instead of property Lookup to prevent modification of internal state.
            // m_Lookup may not exist yet; in that case focusing adds nothing to the UI context.
            if (lookup != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);
        }


        public string Id
        {
            get
            {
                // A fixed identifier that is independent of the translated Name.
                return "VARIABLE_BROWSER";
            }
        }

        public string Name
        {
            get
            {
                // The title goes through the gettext translation call each time it is read.
                return GT._("Variable Browser");
            }
        }

        public BitmapSource Icon
        {
            get
            {
                // The bitmap is loaded through BitmapCache on first access and kept in m_Icon for
                // later reads.
                if (m_Icon == null)
                {
                    m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/variableBrowser_16_enabled.png");
                }
                return m_Icon;
            }
        }

        public ToolViewDock DefaultDock
        {
            get
            {
                return ToolViewDock.Left;
            }
        }

        public IEnumerable<ModeIdentity> Modes
        {
            get
            {
                // The view offers every mode the mode manager knows, not a fixed subset.
                return GlobalContext.ModeManager.Modes;
            }
        }

        private BitmapSource m_Icon;
    }
}
