using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Views.PortMonitor
{
    /// <summary>
    /// Written from its caller (424's address view editor, "Open port monitor"): the port monitor
    /// tool, one controller chosen in <see cref="PlcSelector"/> and one tab (a <see cref="PortMonitorTabBase"/>,
    /// shown by the views registered for it) for each of that controller's channels.
    /// </summary>
    [ToolView("Anchorables")]
    public class PortMonitorTool : ViewModelBase, IToolView
    {
        private readonly SelectorViewFactory.ItemSelectorView m_PlcSelector;
        private IReadOnlyList<PortMonitorTabBase> m_Tabs = new PortMonitorTabBase[0];
        private PortMonitorTabBase m_SelectedTab;

        public PortMonitorTool()
        {
            m_PlcSelector = new SelectorViewFactory.ItemSelectorView(x => x.IsItem("controller"));
            m_PlcSelector.PropertyChanged += OnPlcSelectorPropertyChanged;
        }

        public ToolViewDock DefaultDock => ToolViewDock.Bottom;

        public IEnumerable<ModeIdentity> Modes => GlobalContext.ModeManager.Modes;

        public string Name => GT._("Port monitor");

        /// <summary>The controller whose channels the tabs show.</summary>
        public ISelectorView<Item> PlcSelector => m_PlcSelector;

        /// <summary>One tab a channel of the selected controller, in the solution's order.</summary>
        public IReadOnlyList<PortMonitorTabBase> Tabs
        {
            get { return m_Tabs; }
            private set { DoPropertyChange(ref m_Tabs, nameof(Tabs), value); }
        }

        public PortMonitorTabBase SelectedTab
        {
            get { return m_SelectedTab; }
            set { DoPropertyChange(ref m_SelectedTab, nameof(SelectedTab), value); }
        }

        /// <summary>The controllers are the solution's when the tool is shown (the selector keeps a snapshot).</summary>
        protected override void OnShown()
        {
            base.OnShown();
            m_PlcSelector.SetFilter(_ => true);
        }

        private void OnPlcSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ISelector<Item>.SelectedItem))
                return;

            foreach (var tab in m_Tabs)
                tab.Dispose();
            var controller = m_PlcSelector.SelectedItem as Item;
            Tabs = controller == null
                ? new PortMonitorTabBase[0]
                : controller.Descendants().OfType<Item>().Where(x => x.IsItem("channel")).Select(x => new PortMonitorTabBase(x)).ToArray();
            SelectedTab = Tabs.FirstOrDefault();
        }
    }
}
