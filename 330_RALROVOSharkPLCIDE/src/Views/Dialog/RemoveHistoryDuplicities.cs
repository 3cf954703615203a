using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The Remove Duplicates dialog of a history log (never came; written from its caller, the log's
    /// RemoveDuplicates command): whether the log keeps the probes it shares with its sibling logs (they leave
    /// the siblings) or gives them up, and whether the duplicates are only listed. Its result is itself.
    /// </summary>
    class RemoveHistoryDuplicities : DialogLogicBase<RemoveHistoryDuplicities>
    {
        private bool m_KeepThis = true;
        private bool m_PrintOnly;

        public RemoveHistoryDuplicities()
        {
            HasResult = true;
            Result = this;
        }

        public bool KeepThis
        {
            get => m_KeepThis;
            set { m_KeepThis = value; RaisePropertyChanged(nameof(KeepThis)); }
        }

        public bool PrintOnly
        {
            get => m_PrintOnly;
            set { m_PrintOnly = value; RaisePropertyChanged(nameof(PrintOnly)); }
        }
    }
}
