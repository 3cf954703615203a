/*
 * Row view model for one HistoryProfileInfo in the assignment dialog. The descriptive properties
 * read through to the wrapped info on every get. IsAssigned is the row's own state, false by
 * default, and the dialog listens to its change notification to rebuild its result.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class HistoryProfileInfoView : ViewModelBase
                          <HistoryProfileInfo>
    {
        bool m_IsAssigned;
        public Guid Id
        {
            get { return WrappedItem.Id; }
        }

        public string DisplayName { 
            get { return WrappedItem.ToString(); }
        }

        public string TerminalName
        {
            get { return WrappedItem.Terminal.GetName(); }
        }

        public string ProfileName
        {
            get { return WrappedItem.Name; }
        }

        public bool IsPlcHistoryProfile
        {
            get { return WrappedItem.IsPlcHistoryProfile; }
        }

        /// <summary>
        /// Not written back to the wrapped info; the dialog collects it from the rows.
        /// </summary>
        public bool IsAssigned
        {
            set { DoPropertyChange(ref m_IsAssigned,
                                   "IsAssigned",
                                   value); }
            get { return m_IsAssigned; }
        }

        public HistoryProfileInfoView(HistoryProfileInfo historyProfileInfo)
            : base(historyProfileInfo)
        {
        }
    }
}
