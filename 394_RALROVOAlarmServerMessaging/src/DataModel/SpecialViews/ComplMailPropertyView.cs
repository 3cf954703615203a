/*
 * Property view for a string property that also acts as a completion provider: its completion list
 * is the cached mail list from MailValidation, and every ICompletionsProvider member forwards
 * unchanged to an inner SimpleCompletionsProvider. The Update methods pass the current text and
 * caret position to that provider, and HasCompletions, GetCompletions and AdvisedCompletion report
 * its resulting state.
 */
using System;
using System.Collections.Generic;
using RALROVO.Controls.Wpf;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.Validation;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class ComplMailPropertyView : SinglePropertyView<String>, ICompletionsProvider
    {
        SimpleCompletionsProvider m_Provider = new SimpleCompletionsProvider();
        public ComplMailPropertyView(string propname, IEnumerable<Object> target) :
            base(propname, target)
        {
            // Completions are assigned only here; nothing in this class sets them again later.
            m_Provider.Completions = MailValidation.GetCachedMailList();
        }

        #region ICompletionsProvider Members

        public int AdvisedCompletion
        {
            get { return m_Provider.AdvisedCompletion; }
        }

        public int CompletionListId
        {
            get { return m_Provider.CompletionListId; }
        }

        public IEnumerable<string> GetCompletions()
        {
            return m_Provider.GetCompletions();
        }

        public bool HasCompletions
        {
            get { return m_Provider.HasCompletions; }
        }

        public void UpdateForSelection(string inputText, int cursorPosition)
        {
            m_Provider.UpdateForSelection(inputText, cursorPosition);
        }

        public void UpdateForText(string inputText, int cursorPosition, System.Windows.Controls.TextChangedEventArgs args)
        {
            m_Provider.UpdateForText(inputText, cursorPosition, args);
        }

        public string UpdateTextWithCompletion(string inputText, int cursorPosition, string completion)
        {
            return m_Provider.UpdateTextWithCompletion(inputText, cursorPosition, completion);
        }
        #endregion
    }
}
