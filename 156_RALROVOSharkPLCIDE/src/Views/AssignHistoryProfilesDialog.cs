/*
 * Dialog logic whose result is the ids of the history profiles ticked in its list. The constructor
 * builds the rows and hooks each row's IsAssigned change to UpdateResult. It then runs
 * UpdateResult once, so Result and HasResult are set even if the user changes nothing. Disposal
 * unhooks the rows before clearing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Core.Collections;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public partial class AssignHistoryProfilesDialog
        : DialogLogicBase<IEnumerable<Guid>>
    {
        public ObservableCollectionImpl<HistoryProfileInfoView>
        HistoryProfiles
        {
            get;
            private set;
        }

        IDisposable m_Subscription;
        /// <summary>
        /// Guards UpdateResult against re-entry while it rebuilds the result.
        /// </summary>
        volatile bool m_SkipUpdateResult;

        AssignHistoryProfilesDialog()
        {}

        /// <summary>
        /// One row for each history profile the solution's terminals hold (the history profiles cache), the given
        /// ones assigned; each assignment change rebuilds the result (written from the dialog's members, its
        /// factory calls it). The controller is the one the profiles are assigned to.
        /// </summary>
        AssignHistoryProfilesDialog(IEnumerable<Guid> historyProfileIds, ItemReference plcReference)
        {
            // A set, so null input means no profile is assigned and duplicate ids do no harm.
            var assigned = new HashSet<Guid>(historyProfileIds ?? Enumerable.Empty<Guid>());
            HistoryProfiles = new ObservableCollectionImpl<HistoryProfileInfoView>(HistoryProfilesCache.GetHistoryProfiles()
                .Select(info => new HistoryProfileInfoView(info) { IsAssigned = assigned.Contains(info.Id) }));
            // One handler per row, combined into a single disposable so that OnDisposing can
            // release them together.
            m_Subscription = CompoundDisposable.Create(HistoryProfiles
                .Select(row => row.AddPropertyChangedHandler(_ => UpdateResult(), nameof(HistoryProfileInfoView.IsAssigned))).ToArray());
            UpdateResult();
        }

        /// <summary>
        /// Public entry point, since both constructors are private.
        /// </summary>
        public static AssignHistoryProfilesDialog
        Create(IEnumerable<Guid> historyProfileIds,
               ItemReference     plcReference)
        {
            var dialog = new AssignHistoryProfilesDialog
                             (historyProfileIds, plcReference);
            return dialog;
        }

        void UpdateResult()
        {
            if (IsDisposed || m_SkipUpdateResult) { return; }

            m_SkipUpdateResult = true;

            var assignedIds = from historyProfile in HistoryProfiles
                            where historyProfile.IsAssigned
                            select historyProfile.Id;
            // The order follows the rows, not the given ids: given {B} with rows A, B, C, ticking
            // C gives [B, C].
            Result = assignedIds.ToArray();
            HasResult = true;

            m_SkipUpdateResult = false;
        }

        protected override void OnDisposing()
        {
            m_Subscription?.Dispose();
            m_Subscription = null;

            HistoryProfiles.Clear();

            base.OnDisposing();
        }
    }
}
