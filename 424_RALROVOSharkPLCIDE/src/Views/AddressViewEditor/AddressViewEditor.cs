/*
 * Backs the address view editor for one channel item. It picks a data block list view from the
 * channel's link protocol and builds a block section view from the channel's data blocks. It
 * follows the parent controller's address view session to switch between a commissioning hint and
 * an alert. It also registers the editor's commands, lookup context and context and ribbon menu
 * entries, and hands paste to the data block view. The constructor runs a fixed setup sequence,
 * and Dispose undoes the lookup registration, both subscriptions and both child views.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.PortMonitor;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor.DataBlocks;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor
{
	/// <summary>
	/// Wraps a channel Item. The editor adds itself to ContextsList, so menu predicates that test
	/// contexts for AddressViewEditor can match while it is part of the context.
	/// </summary>
	public class AddressViewEditor: ModelViewModel<Item>, IFocusable, IGuiContextProvider, IActivable, IDisposable, ILocallyCommandable, ICommandable, ICopyPaste
	{
		/// <summary>
		/// Passed to the base constructor as the view key for every instance.
		/// </summary>
		public const string DefaultViewKey = "ADDRESSVIEW_EDITOR";

        /// <summary>
        /// Created in InitializeLookup and attached to the UI context lookup on focus. Dispose
        /// clears it through Interlocked, so OnFocused does nothing after disposal.
        /// </summary>
        private LookupBase m_Lookup;
        private DataBlocksView m_DataBlocksView;
        /// <summary>
        /// Watches the current session's PlcStatistics. It is replaced whenever the controller's
        /// session changes and dropped when the session becomes null.
        /// </summary>
        private IDisposable m_AddressViewSessionSubscription;
        /// <summary>
        /// Watches the controller's AddressViewSession property. It stays null when the channel has
        /// no "controller" ancestor, and then no alert is ever raised.
        /// </summary>
        private IDisposable m_ControllerSessionSubscription;
        private Item m_Controller;

		/// <summary>
		/// Can stay null when the channel has no link protocol, and Dispose sets it to null.
		/// Members that reach it through "?." tolerate this.
		/// </summary>
		public DataBlocksView DataBlocksView
		{
			get 
			{ 
				return this.m_DataBlocksView; 
			}
			set
			{
				this.ChangeProperty(ref this.m_DataBlocksView, value, "DataBlocksView");
			}
		}

		/// <summary>
		/// Created in the constructor from the same channel and replaced only by Dispose, which
		/// sets it to null.
		/// </summary>
		public BlockSectionsView BlockSectionsView
		{
			get;
			private set;
		}

		/// <summary>
		/// Read from the wrapped item on every access rather than cached, so it always reflects the
		/// current item name.
		/// </summary>
		public string Name
		{
			get
			{
				return ItemProperties.NameProperty.Get(this.WrappedItem);
			}
		}

        /// <summary>
        /// Static, so it is shared by every editor in the process. Once Collapse sets it true, new
        /// editors and session resets no longer restore the hint.
        /// </summary>
        private static bool s_DontShowHint        = false;
        private        string m_HintMessage;
        public         string HintMessage
        {
            get
            {
                return this.m_HintMessage;
            }
            set
            {
                this.ChangeProperty(ref this.m_HintMessage, value, "HintMessage");
            }
        }

        private string m_AlertMessage;
        public string AlertMessage
        {
            get
            {
                return this.m_AlertMessage;
            }
            set
            {
                this.ChangeProperty(ref this.m_AlertMessage, value, "AlertMessage");
            }
        }

        private bool m_IsVerticalSplit;
        /// <summary>
        /// The backing field's name and the property's name differ. Change notification uses
        /// "IsHorizontalSplit", so bindings must use that name.
        /// </summary>
        public bool IsHorizontalSplit
        {
            get
            {
                return this.m_IsVerticalSplit;
            }
            set
            {
                this.ChangeProperty(ref this.m_IsVerticalSplit, value, "IsHorizontalSplit");
            }
        }

		/// <summary>
		/// The order matters. RecreateValueList dereferences BlockSectionsView, so it must run
		/// after that view is assigned. InitializeDataBlocksView throws on an unknown protocol,
		/// which aborts construction.
		/// </summary>
		public AddressViewEditor(Item channel) : base(DefaultViewKey, channel)
		{
            if (!AddressViewEditor.s_DontShowHint)
            {
                this.HintMessage = Definitions.Hw.Base.Resources.Strings.ControllerMustBeInCommissioning;
            }
            this.InitializeSubscriptions(channel);
            this.InitializeLookup();
            this.InitializeCommands();
            this.InitializeDataBlocksView();

			this.BlockSectionsView = new BlockSectionsView(channel);
			this.BlockSectionsView.ParentInfo.ParentSetter = this;

			this.RecreateValueList();
		}

        private void InitializeSubscriptions(Item channel)
        {
            // The first ancestor tagged "controller", or null when there is none.
            this.m_Controller                 = channel.ParentsFirstOrDefault("controller");
            this.m_ControllerSessionSubscription = this.m_Controller?.AddPropertyChangedHandler(this.OnSessionChange, Definitions.SolutionModel.ControllerPropertiesHwBase.AddressViewSession.Name);
        }

        /// <summary>
        /// Handles a change of the controller's AddressViewSession. A null session resets the
        /// banner: the alert is cleared, the hint is restored unless suppressed, and statistics
        /// tracking stops. A non-null session replaces any earlier statistics subscription, so only
        /// one session drives the alert.
        /// </summary>
        private void OnSessionChange(Item controller)
        {
            AddressViewSession session = Definitions.SolutionModel.ControllerPropertiesHwBase.AddressViewSession.Get(controller);
            if (session == null)
            {
                this.AlertMessage = String.Empty;
                if (!AddressViewEditor.s_DontShowHint)
                {
                    this.HintMessage = Definitions.Hw.Base.Resources.Strings.ControllerMustBeInCommissioning;
                }
                if (this.m_AddressViewSessionSubscription != null)
                {
                    this.m_AddressViewSessionSubscription.Dispose();
                    this.m_AddressViewSessionSubscription = null;
                }
                return;
            }
            // The old subscription is disposed before the new one is added. Without this, a
            // handler on a previous session could still overwrite AlertMessage.
            this.m_AddressViewSessionSubscription?.Dispose();
            this.m_AddressViewSessionSubscription = session.AddPropertyChangedHandler((AddressViewSession _session) =>
            {
                // Statistics not yet available leave the current alert unchanged.
                if (_session.PlcStatistics == null)
                {
                    return;
                }
                // Every run mode except Idle (a stopped controller) shows the commissioning alert.
                if (_session.PlcStatistics.RunMode != RALROVO.Drivers.SscpParser.RunMode.Idle)
                {
                    this.AlertMessage = Definitions.Hw.Base.Resources.Strings.ControllerMustBeInCommissioning;
                }
                else
                {
                    this.AlertMessage = String.Empty;
                }
            }, "PlcStatistics");
        }

        /// <summary>
        /// Chooses the target type from the protocol: a serial line gives TargetType.Serial and TCP
        /// gives TargetType.Device. A null protocol leaves DataBlocksView unset without error. Any
        /// other protocol type throws.
        /// </summary>
        private void InitializeDataBlocksView()
        {
            Protocol protocol = Definitions.SolutionModel.ChannelProperties.LinkProtocol.Get(this.WrappedItem);
            if (protocol == null)
            {
                return;
            }

            if (protocol is SerialLineLinkProtocol)
            {
                this.DataBlocksView = new DataBlocksView(this.WrappedItem, TargetType.Serial);
                // Links the child view back to this editor as its parent.
                this.DataBlocksView.ParentInfo.ParentSetter = this;
            }
            else if (protocol is TcpLinkProtocol)
            {
                this.DataBlocksView = new DataBlocksView(this.WrappedItem, TargetType.Device);
                this.DataBlocksView.ParentInfo.ParentSetter = this;
            }
            else
            {
                throw new Exception("Missing link protocol!");
            }
        }

        /// <summary>
        /// Only link protocol changes are forwarded. The data block view adapts itself, and the
        /// null-conditional covers a channel that had no protocol at construction.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName.Equals(Definitions.SolutionModel.ChannelProperties.LinkProtocol.Name))
            {
                this.DataBlocksView?.HandleProtocolChange();
            }
        }

        /// <summary>
        /// Rebuilds the section views from the channel's DataBlocksProperty as it is at the time of
        /// the call.
        /// </summary>
        public void RecreateValueList()
        {
            var dataBlocks = Definitions.SolutionModel.ChannelPropertiesHwBase.DataBlocksProperty.Get(this.WrappedItem);
            this.BlockSectionsView.RecreateChildren(dataBlocks);
        }

        /// <summary>
        /// OpenPortMonitor and ToggleEditorLayout are always enabled. AddDataPoint and Collapse
        /// need the Default editing mode plus either an internal command context or no other active
        /// command.
        /// </summary>
        private void InitializeCommands()
        {
            this.CommandList.AddRange(
                new RoutedCommandModel<object>(AddressViewCommands.OpenPortMonitor, OpenPortMonitor, x => true),
                new RoutedCommandModel<object>(SolutionItemCommands.AddDataPoint, this.AddDataBlock,
                    x => EditingModes.Default.IsCurrent()
                         &&  (GlobalContext.CommandManager.IsInternalContext()
                         || !GlobalContext.CommandManager.IsActiveAnyCommand())),
                new RoutedCommandModel<object>(BaseCommands.Collapse, this.Collapse, _ => EditingModes.Default.IsCurrent() && (GlobalContext.CommandManager.IsInternalContext() || !GlobalContext.CommandManager.IsActiveAnyCommand())),
                new RoutedCommandModel<object>(AddressViewCommands.ToggleEditorLayout, this.ToggleEditorLayout, _ =>  true)
            );
        }

        /// <summary>
        /// Builds a private composite lookup that exposes the wrapped channel under "ISelectable".
        /// It chains the lookup obtained for this editor from the lookup manager, and it registers
        /// the editor as its own context.
        /// </summary>
        private void InitializeLookup()
        {
            this.m_Lookup = GlobalContext.LookupManager.GetNewLookup(this, x => new CompositeLookup(), false);
            this.m_Lookup.SetValue("ISelectable", this.WrappedItem);
            this.m_Lookup.AddChild(GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(), true));
            this.ContextsList.Add(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // After Dispose this field is null, so a late focus event does not re-register a
            // disposed lookup.
            if (this.m_Lookup != null)
            {
                GlobalContext.LookupManager.UIContextLookup.AddChild(this.m_Lookup);
            }
        }

        /// <summary>
        /// CompareExchange swaps the field to null and returns what was there. A second call
        /// therefore gets null and skips the removal. Every other field is also nulled after
        /// disposal, so a repeated call does nothing further.
        /// </summary>
        public void Dispose()
        {
            LookupBase removedBase = Interlocked.CompareExchange(ref this.m_Lookup, null, this.m_Lookup);
            if (removedBase != null)
            {
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(removedBase);
            }
            if (this.m_ControllerSessionSubscription != null)
            {
                this.m_ControllerSessionSubscription.Dispose();
                this.m_ControllerSessionSubscription = null;
            }
            if (this.m_AddressViewSessionSubscription != null)
            {
                this.m_AddressViewSessionSubscription.Dispose();
                this.m_AddressViewSessionSubscription = null;
            }
            this.DataBlocksView?.Dispose();
            this.DataBlocksView = null;

            this.BlockSectionsView?.Dispose();
            this.BlockSectionsView = null;
        }

        /// <summary>
        /// Context menu entries are shown according to which view types are in the current
        /// contexts. Port monitor and layout entries need the editor itself. Add-block and the
        /// all-block counter resets need the data block list. Per-block resets and communicate need
        /// a single data block view. Replicate value needs a block section view.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_OpenPortMonitor_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Open port monitor"), AddressViewCommands.OpenPortMonitor, GT._("Open port monitor"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All));

		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_ToggleOrientation_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Toggle editor layout"), AddressViewCommands.ToggleEditorLayout, GT._("Toggle editor layout"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All));
           
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddDataBlock_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Add block"), SolutionItemCommands.AddDataPoint, GT._("Add block"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlocksView>.All));
        
        /// <summary>
        /// These overloads also pass a description, an icon key and two flags. The ribbon counter
        /// items below reuse the same commands, texts and icon keys.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ResetAllErrorCounters_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Reset error counters"), null, AddressViewCommands.ResetErrorCounters, GT._("Reset all error counters"), GT._("Reset Error counters for every user block"), "counterNOOKreset", false, false, MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlocksView>.All));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ResetAllOkCounters_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Reset ok counters"), null, AddressViewCommands.ResetOkCounters, GT._("Reset all ok counters"), GT._("Reset ok counters for every user block"), "counterOKreset", false, false, MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlocksView>.All));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ResetAllCounters_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Reset all counters"), null, AddressViewCommands.ResetAllCounters, GT._("Reset all counters"), GT._("Reset counters for every user block"), "counterAllreset", false, false, MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlocksView>.All));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ResetBothCounters_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Reset both counters"), AddressViewCommands.ResetCounters, GT._("Reset both counters"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlockView>.All));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ResetOkCounter_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Reset ok counter(s)"), AddressViewCommands.ResetOkCounter, GT._("Reset ok counter(s)"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlockView>.All));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ResetErrorCounter_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Reset error counter(s)"), AddressViewCommands.ResetErrorCounter, GT._("Reset error counter(s)"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlockView>.All));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ReplicateValue_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Replicate value"), AddressViewCommands.ReplicateValue, GT._("Replicate value"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<BlockSectionView>.All));
        
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_CommunicateBlock_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Communicate block(s)"), AddressViewCommands.CommunicateBlock, GT._("Communicate block(s)"), MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataBlockView>.All));

        /// <summary>
        /// The Communication ribbon group appears when the editor is in the contexts, or when
        /// AddressView editing mode is present in any context.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_Communication = MenuPart.Define(AddressViewEditorMenuPaths.RM_AddressViewEditor_Communication, GT._("Comm"), string.Empty, null, false, false,
            MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All) |
            MenuPredicateExtensions.Any(PredicateSources.AllContexts, x => x.Equals(EditingModes.AddressView)));

        /// <summary>
        /// Start is offered while the Default editing mode is among all contexts, and Stop while
        /// the AddressView mode is. Both items sit in the Communication group.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_StartCommunication_MenuItem = MenuPart.Define(MenuPath.Create(AddressViewEditorMenuPaths.RM_AddressViewEditor_Communication, "01StartCommunication"), null, AddressViewCommands.StartCommunication, GT._("Start communication"), GT._("Start communication"), "communicationStart",
            MenuPredicateExtensions.Any(PredicateSources.AllContexts, x => x.Equals(EditingModes.Default)));

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_StopCommunication_MenuItem = MenuPart.Define(MenuPath.Create(AddressViewEditorMenuPaths.RM_AddressViewEditor_Communication, "01StopCommunication"), null, AddressViewCommands.StopCommunication, GT._("Stop communication"), GT._("Stop communication"), "communicationStop", 
            MenuPredicateExtensions.Any(PredicateSources.AllContexts, x => x.Equals(EditingModes.AddressView)));

        /// <summary>
        /// The Counters group and its three reset items appear only while the editor is among the
        /// contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_Counters = MenuPart.Define(AddressViewEditorMenuPaths.RM_AddressViewEditor_Counters, GT._("Counters"), string.Empty, null, false, false, MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All));

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_ResetAllOkCounters_MenuItem = MenuPart.Define(MenuPath.Create(AddressViewEditorMenuPaths.RM_AddressViewEditor_Counters, "01ResetAllOkCounters"), null, AddressViewCommands.ResetOkCounters, GT._("Reset all ok counters"), GT._("Reset ok counters for every user block"), "counterOKreset", false, true, MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All));
        
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_ResetAllErrorCounters_MenuItem = MenuPart.Define(MenuPath.Create(AddressViewEditorMenuPaths.RM_AddressViewEditor_Counters, "02ResetAllErrorCounters"), null, AddressViewCommands.ResetErrorCounters, GT._("Reset all error counters"), GT._("Reset Error counters for every user block"), "counterNOOKreset", false, true, MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All));
        
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_AddressViewEditor_ResetAllCounters_MenuItem = MenuPart.Define(MenuPath.Create(AddressViewEditorMenuPaths.RM_AddressViewEditor_Counters, "03ResetAllCounters"), null, AddressViewCommands.ResetAllCounters, GT._("Reset all counters"), GT._("Reset counters for every user block"), "counterAllreset", MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<AddressViewEditor>.All));
      
        #region Commands

        /// <summary>
        /// Shows the port monitor focused on this channel. Nothing happens if no PortMonitorTool is
        /// registered in the "Anchorables" region. A visible tool is first set inactive so that
        /// RedirectToChannel's switch to active is a real change. A hidden tool is made visible in
        /// a callback posted to the UI context, and redirection happens there, after this method
        /// has returned.
        /// </summary>
        private void OpenPortMonitor(object x)
        {
            Item targetController = this.WrappedItem.ParentsFirstOrDefault("controller");
            PortMonitorTool portMonitorView = GlobalContext.RegionManager.Regions["Anchorables"].Views.OfType<PortMonitorTool>().FirstOrDefault();

			if (portMonitorView == null)
			{
				return;
			}
            
            if (portMonitorView.IsVisible)
            {
                portMonitorView.IsActive = false;
                RedirectToChannel();
                return;
            }

            GlobalContext.UIContext.Post(state =>
            {
                // The posted callback runs later, so visibility is checked again before setting
                // it.
                if (!portMonitorView.IsVisible)
                {
                    portMonitorView.IsVisible = true;
                }
                RedirectToChannel();
            }, null);

            // Activates the tool and switches its PLC selector to this channel's controller only
            // if another one is selected. It then selects the tab bound to this channel, or null
            // when no tab matches.
            void RedirectToChannel()
            {
                portMonitorView.IsActive = true;
                if (!ReferenceEquals(portMonitorView.PlcSelector.SelectedItem, targetController))
                {
                    portMonitorView.PlcSelector.SelectedItem = targetController;
                }
                portMonitorView.SelectedTab = portMonitorView.Tabs.FirstOrDefault(tab => ReferenceEquals(tab.Channel, this.WrappedItem));
            }
        }

        /// <summary>
        /// Delegates to the data block list, which creates the new block.
        /// </summary>
        private void AddDataBlock(object _)
        {
            this.DataBlocksView.AddNew();
        }
        
        /// <summary>
        /// A bool true suppresses the hint for every editor. A false value, or a non-bool such as
        /// null, sets suppression back to false. Either way, this editor's hint is cleared.
        /// </summary>
        private void Collapse(object hide)
        {
            bool doHide = hide is bool hideAsBool ? hideAsBool : false;
            AddressViewEditor.s_DontShowHint = doHide;
            this.HintMessage = string.Empty;
        }
        
        /// <summary>
        /// Only flips the flag. The layout change itself comes from whatever binds
        /// IsHorizontalSplit.
        /// </summary>
        private void ToggleEditorLayout(object a)
        {
            this.IsHorizontalSplit = !this.IsHorizontalSplit;
        }
        
		#endregion

        #region ICopyPaste implementation

        /// <summary>
        /// Copy always throws, and CanCopy below always returns false, so the editor never offers
        /// copy.
        /// </summary>
        public IRalrovoSerializable Copy()
        {
            throw new InvalidOperationException();
        }



        public bool CanCopy()
        {
            return false;
        }

        #endregion

        #region ICopyPaste implementation

        /// <summary>
        /// Paste and its check both go straight to the data block list.
        /// </summary>
        public void Paste(IRalrovoSerializable o)
        {
            this.DataBlocksView.Paste(o);
        }

        public bool CanPaste(IRalrovoSerializable o)
        {
            return this.DataBlocksView.CanPaste(o);
        }

        #endregion
	}
}
