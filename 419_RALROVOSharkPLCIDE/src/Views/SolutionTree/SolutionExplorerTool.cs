/*
 * Describes the Solution Explorer as a tool view. It supplies a localized name, an icon loaded on
 * first use, left docking by default and a fixed id. Its available modes come straight from the
 * global mode manager.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using System.Windows.Media.Imaging;
    using System.Collections.Generic;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.Core.Gettext;
    using RALROVO.Controls.Wpf;


    [ToolView]
    public class SolutionExplorerTool : RALROVO.ApplicationModel.ViewModelBase, IToolView
    {
        #region Member Variables
        private BitmapSource	m_Icon;
        #endregion Member Variables

        #region Properties

        public string Name
        {
            get { return GT._("Solution Explorer"); }
        }

        public BitmapSource Icon
        {
            get
            {
                // The icon is fetched from the bitmap cache once and then held in m_Icon, so later
                // reads skip the lookup.
                if (m_Icon == null)
                {
                    m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/sharkSolution_16_enabled.png", BitmapCachingOptions.None, true);
                }
                return m_Icon;
            }
        }
        public ToolViewDock DefaultDock
        {
            get { return ToolViewDock.Left; }
        }

        public IEnumerable<ModeIdentity> Modes
        {
            // Returns the manager's whole mode collection, so the tool is listed for every mode
            // the manager reports.
            get { return GlobalContext.ModeManager.Modes; }
        }
        public string Id
        {
            get { return "SOLUTION_EXPLORER"; }
        }

        #endregion
    }
}
