/*
 * Drives a find dialog: a child ValueDialog collects the search text, while scope, case and
 * whole-word options sit on this compound dialog. UpdateResult builds a fresh GlobalSearchInfo
 * from all four values when the text child has a result. It runs after each option change and
 * whenever the child's HasResult changes; without valid text it sets HasResult to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class GlobalSearchDialog : CompoundDialogLogic<GlobalSearchInfo>
    {
        #region Properties

        /// <summary>
        /// Created and attached in the private constructor; UpdateResult reads its HasResult and
        /// Result.
        /// </summary>
        public ValueDialog<string> TextDialog { get; set; }

        public GlobalSearchInfo.ScopeType SelectedScope
        {
            get { return m_SelectedScope; }
            set
            {
                // After disposal the setter does nothing, so a disposed dialog raises no
                // notification and rebuilds no result.
                if (IsDisposed)
                    return;
                m_SelectedScope = value;

                RaisePropertyChanged("SelectedScope");
                UpdateResult();
            }
        }

        public IEnumerable<GlobalSearchInfo.ScopeType> ScopeValues
        {
            // Lists every ScopeType member, for example to fill a selection list.
            get { return from object o in Enum.GetValues(typeof (GlobalSearchInfo.ScopeType)) select (GlobalSearchInfo.ScopeType) o; }
        }

        private bool m_MatchCase;
        public bool MatchCase
        {
            get { return m_MatchCase; }
            // UpdateResult runs even when DoPropertyChange sees no change, so every assignment
            // rebuilds the result; WholeWord behaves the same way.
            set
            {
                DoPropertyChange(ref m_MatchCase, "MatchCase", value);
                UpdateResult();
            }
        }

        private bool m_WholeWord;
        public bool WholeWord
        {
            get { return m_WholeWord; }
            set
            {
                DoPropertyChange(ref m_WholeWord, "WholeWord", value);
                UpdateResult();
            }

        }

        /// <summary>
        /// Always null; this dialog sets no error text of its own.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Constructors

        private GlobalSearchDialog()
        {
            // The validator lambda pairs a flag that is true only for non-empty text with the
            // prompt message.
            TextDialog = ValueDialog<string>.Create(GT._("Name:"),
                name => new Tuple<bool, string>(!String.IsNullOrEmpty(name), GT._("Enter what you need to find.")));

            AttachToChild(TextDialog);

            
        }

        #endregion

        #region Inetrface methods

        public static GlobalSearchDialog Create()
        {
            return new GlobalSearchDialog();
        }

        /// <summary>
        /// Applies the predefined values one at a time; each option setter rebuilds the result, so
        /// after the last one Result holds all four copied values. A null argument gives the same
        /// defaults as Create().
        /// </summary>
        public static GlobalSearchDialog Create(GlobalSearchInfo predefined)
        {
            var result = new GlobalSearchDialog();
            if (predefined != null)
            {
                result.TextDialog.Value = predefined.Text;
                result.SelectedScope = predefined.Scope;
                result.MatchCase = predefined.MatchCase;
                result.WholeWord = predefined.WholeWord;
            }
            return result;
        }

        #endregion

        #region DialogLogicBase Members

        /// <summary>
        /// Rebuilds the result whenever the child's HasResult flips, since the search text is the
        /// only required input.
        /// </summary>
        protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
        {
            UpdateResult();
        }

        #endregion

        #region private


        private void UpdateResult(bool fixSelection = false)
        {
            if (TextDialog.HasResult)
            {
                // Each call creates a new GlobalSearchInfo rather than changing the previous one.
                HasResult = true;
                Result = new GlobalSearchInfo()
                         {
                             Text = TextDialog.Result,
                             Scope = SelectedScope,
                             MatchCase = MatchCase,
                             WholeWord = WholeWord
                         };

            }
            else
            {
                HasResult = false;
            }
        }

        private GlobalSearchInfo.ScopeType m_SelectedScope;

        protected override void OnDisposed()
        {
            base.OnDisposed();
        }
        #endregion

    }
    
}
