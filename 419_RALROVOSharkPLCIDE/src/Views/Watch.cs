/*
 * Declares the Watch tool window as an initially empty VariableTreeView docked at the bottom. On
 * construction it registers itself in the global lookup under "Watch_Tool_Window", so other code
 * can locate it, and it subscribes to clear its rows when the solution closes. On focus it adds
 * its own lookup to the UI context, and Dispose takes the global registration back out.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views
{
    [ToolView]
    public class Watch : VariableBrowser.VariableTreeView, IToolView, IViewModel, IActivable, IHiddeable, IIdentification
    {
        public override string DataGridSessionKey
        {
            get
            {
                // The key under which the data grid's session settings are kept, separate from
                // other variable tree views.
                return "Watch";
            }
        }

        public ToolViewDock DefaultDock
        {
            get
            {
                return ToolViewDock.Bottom;
            }
        }
        public BitmapSource Icon
        {
            get
            {
                if (m_Icon == null)
                {
                    m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/watch_16_enabled.png");
                }
                return m_Icon;
            }
        }

        public IEnumerable<ModeIdentity> Modes
        {
            get
            {
                return GlobalContext.ModeManager.Modes;
            }
        }
        public string Name
        {
            get
            {
                return GT._("Watch");
            }
        }
        public string Id
        {
            get
            {
                return "WATCH_VIEW";
            }
        }

        private BitmapSource m_Icon;
        public Watch() :
            base(Array.Empty<VariableModel>())
        {
            // Filter matching for this view uses the "Watch_Name" comparison key.
            this.m_ContainFilter_ComparisonKey = "Watch_Name";

            // This composite lookup is the one that OnFocused adds to the UI context lookup.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this,
                x => new CompositeLookup());

            // A separate single-element lookup carries only the registration of this window in the
            // global lookup.
            m_WatchToolLookup = GlobalContext.LookupManager.GetNewLookup<Watch, SingleElementLookup>(
                this,
                x => new SingleElementLookup(),
                false);

            m_WatchToolLookup.SetValue("Watch_Tool_Window", this);
            GlobalContext.LookupManager.GlobalLookup.AddChild(m_WatchToolLookup);

            // clear the watch when the solution is closed
            this.m_SolutionClosedSubscription = SolutionEvents.SolutionClosedEvent.Subscribe(solution =>
            {
                // Only the listed rows are removed; the view itself stays open for the next
                // solution.
                this.Children.Clear();
            }, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            LookupBase lookup = m_Lookup;
            if (lookup != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);
        }

        public override void Dispose()
        {
            base.Dispose();

            // CompareExchange nulls the field and returns its previous value in one step, so a
            // second Dispose gets null and does not remove the lookup twice.
            var watchToolLookup = Interlocked.CompareExchange(ref m_WatchToolLookup, null, m_WatchToolLookup);
            if (watchToolLookup != null)
                GlobalContext.LookupManager.GlobalLookup.RemoveChild(watchToolLookup);
        }

        private LookupBase m_WatchToolLookup;
        private IDisposable m_SolutionClosedSubscription;
    }
}
