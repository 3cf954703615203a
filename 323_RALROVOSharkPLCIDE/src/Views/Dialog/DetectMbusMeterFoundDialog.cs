/*
 * View models for the stage of an M-Bus meter search that lists the found meters. Each found meter
 * (ExploreMbusMeterResult) is wrapped in a DetectedMbusMeterView row. The row exposes the meter's
 * data, its compatible device prototypes (each wrapped in MbusCompatiblePrototypeView) and
 * Import/Create flags that are written back to the wrapped meter. DetectMbusMeterFoundDialog holds
 * the rows and keeps the nullable ImportAll and CreateAll checkboxes in step with them through a
 * row-change subscription and a defer flag. It also offers a command that sends a new address for
 * the selected meter to the PLC, and UseOnlyReleaseStatus refills every row's prototype list.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Members;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.ViewModelWizard;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.DialogViewModel;
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Rpc.MbusTasks;
using System.Collections.Generic;
using System.Linq;
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Read-only wrapper around a device prototype item. It reads the display name, version and
    /// status from the item's properties on each access.
    /// </summary>
    public class MbusCompatiblePrototypeView
    {
        private Item m_WrappedItem;

        public String ModelDisplayName
        {
            get
            {
                return RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DevicePrototypeProperties.ModelDisplayNameProperty.Get(m_WrappedItem);
            }
        }
        public RALROVO.SharkPLC.IDE.Definitions.ProjectModel.CodeVersion Version
        {
            get
            {
                return RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DevicePrototypeProperties.PrototypeVersionIdProperty.Get(m_WrappedItem);
            }
        }
        public RALROVO.SharkPLC.IDE.Definitions.LibraryModel.LibraryElementStatus Status
        {
            get
            {
                return RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DevicePrototypeProperties.StatusProperty.Get(m_WrappedItem);
            }
        }
        public Item WrappedItem
        {
            get
            {
                return this.m_WrappedItem;
            }
            set
            {
                this.m_WrappedItem = value;
            }
        }
        public MbusCompatiblePrototypeView(Item compatiblePrototype)
        {
            this.m_WrappedItem = compatiblePrototype;
        }
    }
    public class DetectedMbusMeterView :
        ViewModelBase<ExploreMbusMeterResult>
    {
        #region real properties
        private bool m_Import;
        /// <summary>
        /// Starts as an empty array so CompatiblePrototypes is never null before the constructor
        /// fills it.
        /// </summary>
        private IEnumerable<MbusCompatiblePrototypeView> m_CompatiblePrototypesView = new MbusCompatiblePrototypeView[] { };
        private MbusCompatiblePrototypeView m_SelectedPrototype;

        public bool Import
        {
            get
            {
                return m_Import;
            }
            set
            {
                // Import can only be true when the meter has at least one compatible prototype. A
                // request for true on a meter with none stores false, both in this view and in the
                // wrapped meter.
                this.DoPropertyChange(ref m_Import, "Import", value && this.CanBeImported);
                
                this.WrappedItem.Import = value && this.CanBeImported;
            }
        }

        /// <summary>
        /// Reads the wrapped meter's current prototype list, so the answer changes after
        /// FillCompatiblePrototypes. Bound views learn of the change only through the CanBeImported
        /// notification raised there.
        /// </summary>
        public bool CanBeImported
        {
            get
            {
                return this.WrappedItem.CompatiblePrototypes.Any();
            }
        }

        public bool Create
        {
            get
            {
                return WrappedItem.Create;
            }
            set
            {
                // Create and Import exclude each other. Turning Create on clears Import first;
                // turning it off leaves Import as it is.
                if (value)
                {
                    Import = false;
                }
                // The value is written and notified only on a real change, so setting the same
                // value again raises no notification.
                if (this.WrappedItem.Create != value)
                {
                    this.WrappedItem.Create = value;
                    this.RaisePropertyChanged("Create");
                }
            }
        }
        public Byte Address
        {
            get
            {
                return WrappedItem.Address;
            }
        }
        public Int32 IdentNr
        {
            get
            {
                return WrappedItem.IdentNr;
            }
        }
        public String Manufacturer
        {
            get
            {
                return WrappedItem.Manufacturer;
            }
        }
        public Byte Version
        {
            get
            {
                return WrappedItem.Version;
            }
        }
        public MbusMediumType Medium
        {
            get
            {
                return WrappedItem.Medium;
            }
        }
        public IEnumerable<MbusCompatiblePrototypeView> CompatiblePrototypes
        {
            get
            {
                return m_CompatiblePrototypesView;
            }
        }

        public MbusCompatiblePrototypeView SelectedPrototype
        {
            get
            {
                return m_SelectedPrototype;
            }
            set
            {
                m_SelectedPrototype = value;
                // The wrapped meter gets the prototype item itself, or null when the selection is
                // cleared.
                this.WrappedItem.SelectedPrototype = m_SelectedPrototype?.WrappedItem;
                RaisePropertyChanged("SelectedPrototype");
            }
        }

        #endregion
        #region constructors

        /// <summary>
        /// Prototypes are filled with the release-status-only option set. The views are copied into
        /// an array so that later enumeration does not rerun the query. The selection is the view
        /// whose item is the meter's current SelectedPrototype, or null if none matches. It is
        /// assigned to the field, so no notification is raised and the wrapped meter is not
        /// rewritten.
        /// </summary>
        public DetectedMbusMeterView(ExploreMbusMeterResult wrappedItem) : base(wrappedItem)
        {
            wrappedItem.FillCompatiblePrototypes(true);
            m_CompatiblePrototypesView = wrappedItem.CompatiblePrototypes.Select(x => new MbusCompatiblePrototypeView(x)).ToArray();
            m_SelectedPrototype = m_CompatiblePrototypesView?.FirstOrDefault(x => x.WrappedItem == wrappedItem.SelectedPrototype);
        }
        /// <summary>
        /// Refills the wrapped meter's prototype list with the given status filter and rebuilds the
        /// views. It then reselects, through the setter, the view matching the meter's selected
        /// prototype, so the meter gets null back when its previous prototype is no longer in the
        /// list. If no prototype remains, Import is switched off.
        /// </summary>
        public void FillCompatiblePrototypes(Boolean useOnlyReleaseStatus)
        {
            if (WrappedItem != null)
            {
                WrappedItem.FillCompatiblePrototypes(useOnlyReleaseStatus);
                this.m_CompatiblePrototypesView = WrappedItem.CompatiblePrototypes.Select(x => new MbusCompatiblePrototypeView(x)).ToArray();
                RaisePropertyChanged("CompatiblePrototypes");
                SelectedPrototype = m_CompatiblePrototypesView.FirstOrDefault(x => x.WrappedItem == WrappedItem.SelectedPrototype);
                RaisePropertyChanged("CanBeImported");
                if (!CanBeImported)
                {
                    Import = false;
                }
            }
        }
        #endregion
    }
    public class DetectMbusMeterFoundDialog :
        DialogLogicBase<DriverCommandCommissioningResult>, ILocallyCommandable, ICommandable, ICanClose
    {
        #region real properties

        private string m_Hint;
        private string m_ErrorMessage;
        private byte m_NewAddress;
        private DetectedMbusMeterView m_SelectedMeter;
        private DetectedMbusMeterView[] m_MeterViews;
        private String m_FoundMetersHeader;
        /// <summary>
        /// Set while ImportAll or CreateAll push a value into every row. While it is set, the
        /// row-change handler does not recompute the summary checkboxes halfway through.
        /// </summary>
        private bool m_DeferImportCreateUpdate;

        /// <summary>
        /// Nullable summary of the rows' Import flags, worked out by
        /// AllOrPartialLogicHelpers.EvaluateState together with m_PartialImport.
        /// </summary>
        private bool? m_ImportAll;
        private bool m_PartialImport;

        private bool? m_CreateAll;
        private bool m_PartialCreate;
        /// <summary>
        /// Row-change subscription created in the constructor and released in OnDisposing.
        /// </summary>
        private System.IDisposable m_ImportChangedSubscriptions;
        private Boolean m_UseOnlyReleaseStatus;

        public bool? CreateAll
        {
            get
            {
                return m_CreateAll;
            }
            set
            {
                // The defer flag is cleared in finally, so a failing row update cannot leave the
                // handler switched off. The helper applies the value to each row and hands back
                // the value stored as the checkbox state. The partial flag is then reset.
                try
                {
                    m_DeferImportCreateUpdate = true;
                    AllOrPartialLogicHelpers.SetAll(value, MeterViews, (mv, v) => mv.Create = v, out var passThrough);
                    DoPropertyChange(ref m_CreateAll, "CreateAll", passThrough);
                    PartialCreate = false;
                }
                finally
                {
                    m_DeferImportCreateUpdate = false;
                }
            }
        }
        public String FoundMetersHeader
        {
            get
            {
                return this.m_FoundMetersHeader;
            }
            set
            {
                this.DoPropertyChange<String>(ref this.m_FoundMetersHeader, "FoundMetersHeader", value);
            }
        }
        public bool? ImportAll
        {
            get
            {
                return m_ImportAll;
            }
            set
            {
                // Same pattern as CreateAll, applied to each row's Import. Rows without compatible
                // prototypes still end with Import false because of the row setter's rule.
                try
                {
                    m_DeferImportCreateUpdate = true;
                    AllOrPartialLogicHelpers.SetAll(value, MeterViews, (mv, v) => mv.Import = v, out var passThrough);
                    DoPropertyChange(ref m_ImportAll, "ImportAll", passThrough);
                    PartialImport = false;
                }
                finally
                {
                    m_DeferImportCreateUpdate = false;
                }
            }
        }
        public DetectedMbusMeterView[] MeterViews
        {
            get
            {
                return m_MeterViews;
            }
        }
        public Byte NewAddress
        {
            get
            {
                return m_NewAddress;
            }
            set
            {
                this.DoPropertyChange(ref m_NewAddress, "NewAddress", value);
            }
        }
        public Boolean PartialCreate
        {
            get
            {
                return m_PartialCreate;
            }
            set
            {
                this.DoPropertyChange(ref m_PartialCreate, "PartialCreate", value);
            }
        }

        public bool PartialImport
        {
            get
            {
                return m_PartialImport;
            }
            set
            {
                this.DoPropertyChange(ref m_PartialImport, "PartialImport", value);
            }
        }

        public DetectedMbusMeterView SelectedMeter
        {
            get
            {
                return this.m_SelectedMeter;
            }
            set
            {
                this.DoPropertyChange<DetectedMbusMeterView>(ref this.m_SelectedMeter, "SelectedMeter", value);
                // Selecting a meter preselects its current address as the new address. Clearing
                // the selection keeps the last NewAddress.
                if (m_SelectedMeter != null)
                    NewAddress = m_SelectedMeter.Address;
            }
        }

        public Boolean UseOnlyReleaseStatus
        {
            get
            {
                return m_UseOnlyReleaseStatus;
            }
            set
            {
                // This flag starts false, yet until it is set the rows keep the lists their
                // constructors filled with release status only. Each change refills every row and
                // raises MeterViews.
                this.DoPropertyChange<Boolean>(ref m_UseOnlyReleaseStatus, "UseOnlyReleaseStatus", value);
                InvalidateCompatiblePrototypes();
                RaisePropertyChanged("MeterViews");
            }
        }

        public String Hint
        {
            get
            {
                return m_Hint;
            }
            set
            {
                this.DoPropertyChange<String>(ref m_Hint, "Hint", value);
            }
        }

        public String ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                this.DoPropertyChange<String>(ref m_ErrorMessage, "ErrorMessage", value);
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Written from its caller (the meter search's found stage) and its members: a row per found meter,
        /// the "all" checkboxes worked out from the rows before their changes are followed, and the address change of
        /// the selected meter (OnOk) as the dialog's SetPrimaryAddress command.
        /// </summary>
        public DetectMbusMeterFoundDialog(DetectMbusMeterResult result)
        {
            Result = result;
            // A null meter list gives zero rows rather than an exception, so the header then reads
            // "Found meters: 0".
            m_MeterViews = (result.Meters ?? new ExploreMbusMeterResult[0]).Select(x => new DetectedMbusMeterView(x)).ToArray();
            FoundMetersHeader = RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Found meters: {0}"), m_MeterViews.Length);
            // The summary checkboxes are computed once before subscribing, so they match the rows
            // from the start.
            OnImportCreateChanged(null);
            m_ImportChangedSubscriptions = AllOrPartialLogicHelpers.CreateOnItemStateChangedSubscription(m_MeterViews, null, OnImportCreateChanged);
            CommandList.Add(new RoutedCommandModel<object>(RALROVO.SharkPLC.IDE.Definitions.Commands.MbusCommands.SetPrimaryAddress, OnOk, CanOk));
            UpdateResult();
        }

        #endregion

        #region methods

        /// <summary>
        /// Recomputes ImportAll/PartialImport and CreateAll/PartialCreate from all rows; the
        /// argument is not used. The fields are written directly, so only ImportAll and CreateAll
        /// raise notifications, and each only when its value changed.
        /// </summary>
        private void OnImportCreateChanged(DetectedMbusMeterView obj)
        {
            if (m_DeferImportCreateUpdate)
            {
                return;
            }
            var oldValue = m_ImportAll;
            // Rows that cannot be imported count as null rather than false in the import summary.
            AllOrPartialLogicHelpers.EvaluateState(
                MeterViews,
                view => view.CanBeImported
                    ? (bool?)view.Import
                    : default,
                out m_ImportAll,
                out m_PartialImport);
            if (oldValue != m_ImportAll)
            {
                RaisePropertyChanged("ImportAll");
            }

            oldValue = m_CreateAll;
            AllOrPartialLogicHelpers.EvaluateState(
                MeterViews,
                view => view.Create,
                out m_CreateAll,
                out m_PartialCreate);
            if (oldValue != m_CreateAll)
            {
                RaisePropertyChanged("CreateAll");
            }
        }

        /// <summary>
        /// Called when the status filter changes. Each row refills its own list and clears Import
        /// where nothing compatible remains.
        /// </summary>
        private void InvalidateCompatiblePrototypes()
        {
            foreach(var vm in m_MeterViews)
            {
                vm.FillCompatiblePrototypes(m_UseOnlyReleaseStatus);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Called once from the constructor, so HasResult is true from the start.
        /// </summary>
        void UpdateResult()
        {
            this.HasResult = true;
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();
            // The null check and the reset mean a second call does not dispose the subscription
            // again.
            if (m_ImportChangedSubscriptions != null)
            {
                m_ImportChangedSubscriptions.Dispose();
                m_ImportChangedSubscriptions = null;
            }
        }

        #endregion

        /// <summary>
        /// Always false, reported through ICanClose.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Command handler for SetPrimaryAddress; CanOk ensures a meter is selected. With primary
        /// addressing the old address is the meter's address; otherwise it is the meter's
        /// identification number. For example, a meter at address 5 with IdentNr 12345678 under
        /// secondary addressing sends 12345678. The task is awaited and its outcome is shown
        /// through Hint and ErrorMessage.
        /// </summary>
        async void OnOk(Object x)
        {
            SetPrimaryAddressResult spar = new SetPrimaryAddressResult();
            spar.Channel = this.Result.ItemChannel;
            spar.OldAddress = (this.Result as DetectMbusMeterResult).AddressType == MbusAddressType.Primary ? this.SelectedMeter.Address : this.SelectedMeter.IdentNr;
            spar.NewAddress = this.NewAddress;
            spar.AddressType = (this.Result as DetectMbusMeterResult).AddressType;
            var res = await SetPrimaryAddressTask.Bundle.InvokeAsync(CommandContext.CurrentToken, spar).ConfigureAwait().Post();
            // On failure the hint is cleared and known driver error codes map to a message, with
            // the raw code as the fallback. On success a hint is shown, the error is cleared and
            // HasResult is set. Any other outcome changes nothing.
            switch (res.TaskBundle.OperationResult)
            {
                case RALROVO.ApplicationModel.Infrastructure.TaskOperationResult.Failed:
                    this.Hint = "";
                    switch (res.TaskBundle.Result)
                    {
                        case RALROVO.Drivers.SscpParser.ErrorCodes.FailedToConnect:
                            this.ErrorMessage = RALROVO.Core.Gettext.GT._("Failed to connect to PLC. Probably incorrect IP settings.");
                            break;
                        case RALROVO.Drivers.SscpParser.ErrorCodes.NotRegistered:
                            this.ErrorMessage = RALROVO.Core.Gettext.GT._("PLC is not registered on Proxy server.");
                            break;
                        case RALROVO.Drivers.SscpParser.ErrorCodes.NotCommissioningMode:
                            this.ErrorMessage = RALROVO.Core.Gettext.GT._("PLC must be in Commissioning mode");
                            break;
                        case RALROVO.Drivers.SscpParser.ErrorCodes.UnknownChannel:
                            this.ErrorMessage = RALROVO.Core.Gettext.GT._("Selected channel does not exist in the PLC");
                            break;
                        case RALROVO.Drivers.SscpParser.ErrorCodes.UnknownDriverCommand:
                            this.ErrorMessage = RALROVO.Core.Gettext.GT._("Selected command not available for selected PLC");
                            break;
                        case RALROVO.Drivers.SscpParser.ErrorCodes.DriverCommandTimeout:
                            this.ErrorMessage = RALROVO.Core.Gettext.GT._("Timeout while communication with meter");
                            break;
                        default:
                            this.ErrorMessage = RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Unknown error occurred ({0})."), res.TaskBundle.Result.ToString());
                            break;
                    }
                    break;
                case RALROVO.ApplicationModel.Infrastructure.TaskOperationResult.Succeeded:
                    this.Hint = RALROVO.Core.Gettext.GT._("Address setting successful");
                    this.ErrorMessage = "";
                    this.HasResult = true;
                    break;
            }
        }

        /// <summary>
        /// Enables the command only while a meter is selected, because OnOk dereferences it.
        /// </summary>
        Boolean CanOk(Object x)
        {
            return this.SelectedMeter != null;
        }
    }
}
