/*
 * Lets the user choose how PLCs are searched for. The dialog's Result is an object supplied by the
 * caller, and UpdateResult fills it in place after most setters. It copies the probe method and
 * the reboot flag, and for an attach-controller result also the broadcast flag and the address
 * range. It also derives EnableBroadcastAndRangeSelectComplex from the range option and the chosen
 * method. The list of methods is built lazily and includes Manual only when enabled.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    using System.Collections;
    using System.Linq;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using RALROVO.ApplicationModel.View.Dialog;
    using RALROVO.Core.Gettext;

    public class SelectPlcProbingMethodDialog : DialogLogicBase<ControllerOperationResultBase>
    {
        #region Private fields

        private readonly bool m_EnableManual;
        private PlcProbingMethod[] m_PlcProbingMethods;
        /// <summary>
        /// The default range is 1 to 10. Both are bytes, so values stay within 0–255, and nothing
        /// here checks that start is not above end.
        /// </summary>
        private byte m_StartAddress = 1;
        private byte m_EndAddress = 10;
        private bool m_Broadcast = true;
        private PlcProbingMethod m_SelectedMethod;
        private string m_Hint = GT._("Select the way PLCs will be searched");
        private bool m_EnableBroadcastAndRangeSelect;
        private bool m_EnableBroadcastAndRangeSelectComplex;
        private bool m_EnableRebootPlcCommand;
        private bool m_RebootPlc;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Built on first read and cached; the cache stays valid because m_EnableManual is
        /// readonly. For example, with enableManual true the list is UdpBroadcast, DeployParams,
        /// Manual.
        /// </summary>
        public IEnumerable ProbingMethods
        {
            get
            {
                if (m_PlcProbingMethods == null)
                {
                    m_PlcProbingMethods = new[] { PlcProbingMethod.UdpBroadcast, PlcProbingMethod.DeployParams };
                    if (m_EnableManual)
                    {
                        m_PlcProbingMethods = m_PlcProbingMethods.Concat(new[] { PlcProbingMethod.Manual }).ToArray();
                    }
                }

                return m_PlcProbingMethods;
            }
        }

        public bool EnableBroadcastAndRangeSelect
        {
            get => m_EnableBroadcastAndRangeSelect;
            set
            {
                DoPropertyChange(ref m_EnableBroadcastAndRangeSelect, nameof(EnableBroadcastAndRangeSelect), value);
                UpdateResult();
            }
        }

        public PlcProbingMethod SelectedMethod
        {
            get => m_SelectedMethod;
            set
            {
                DoPropertyChange(ref m_SelectedMethod, nameof(SelectedMethod), value);
                UpdateResult();
            }
        }

        /// <summary>
        /// A derived flag, set by UpdateResult: true only when range selection is enabled and
        /// DeployParams is selected. Its own setter does not call UpdateResult.
        /// </summary>
        public bool EnableBroadcastAndRangeSelectComplex
        {
            get => m_EnableBroadcastAndRangeSelectComplex;
            set => DoPropertyChange(ref m_EnableBroadcastAndRangeSelectComplex, nameof(EnableBroadcastAndRangeSelectComplex), value);
        }

        public bool EnableRebootPlcCommand
        {
            get => m_EnableRebootPlcCommand;
            set
            {
                DoPropertyChange(ref m_EnableRebootPlcCommand, nameof(EnableRebootPlcCommand), value);
                UpdateResult();
            }
        }

        public byte StartAddress
        {
            get { return m_StartAddress; }
            set { DoPropertyChange(ref m_StartAddress, nameof(StartAddress), value); UpdateResult(); }
        }

        public byte EndAddress
        {
            get { return m_EndAddress; }
            set { DoPropertyChange(ref m_EndAddress, nameof(EndAddress), value); UpdateResult(); }
        }

        public bool Broadcast
        {
            get { return m_Broadcast; }
            set
            {
                DoPropertyChange(ref m_Broadcast, nameof(Broadcast), value);
                UpdateResult();
            }
        }

        public bool RebootPlc
        {
            get => m_RebootPlc;
            set
            {
                DoPropertyChange(ref m_RebootPlc, nameof(RebootPlc), value);
                UpdateResult();
            }
        }

        public string Hint => m_Hint;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Result must be assigned before any setter runs, because UpdateResult writes through it;
        /// for the same reason, the fields above it are set directly. The reboot option starts
        /// ticked exactly when it is enabled.
        /// </summary>
        public SelectPlcProbingMethodDialog(ControllerOperationResultBase result, bool enableManual, bool enableBroadcastAndRangeSelect, bool enableRebootPlcCommand)
        {
            m_EnableManual = enableManual;
            m_EnableBroadcastAndRangeSelect = enableBroadcastAndRangeSelect;

            Result = result;
            m_SelectedMethod = PlcProbingMethod.UdpBroadcast;

            EnableRebootPlcCommand = enableRebootPlcCommand;
            RebootPlc = enableRebootPlcCommand;

            UpdateResult();
        }

        /// <summary>
        /// The form the controller configuration item's commands use (no manual or address-range choice):
        /// whether the reboot checkbox shows, its first value and its text.
        /// </summary>
        public SelectPlcProbingMethodDialog(ControllerOperationResultBase result, bool showCheckBox, bool defaultCheckBox, string checkBoxContent = null)
            : this(result, false, false, showCheckBox)
        {
            // Replaces the pre-tick from the chained constructor with the caller's default; the
            // setter refreshes Result again.
            RebootPlc = defaultCheckBox;
            CheckBoxContent = checkBoxContent;
        }

        /// <summary>The reboot checkbox's text (null: the view's own).</summary>
        public string CheckBoxContent { get; }

        #endregion Constructors

        /// <summary>
        /// For example, choosing DeployParams with range selection enabled makes the complex flag
        /// true, and switching back to UdpBroadcast makes it false.
        /// </summary>
        private void UpdateResult()
        {
            Result.ProbeMethod = SelectedMethod;
            Result.RebootControllerAfterFinish = RebootPlc;

            if (Result is AttachControllerDialogResult attachControllerDialogResult)
            {
                attachControllerDialogResult.Broadcast = Broadcast;
                attachControllerDialogResult.StartAddress = StartAddress;
                attachControllerDialogResult.EndAddress = EndAddress;
            }

            EnableBroadcastAndRangeSelectComplex = EnableBroadcastAndRangeSelect && SelectedMethod == PlcProbingMethod.DeployParams;

            // HasResult is always true, so the dialog can be confirmed with its defaults.
            HasResult = true;
        }
    }
}
