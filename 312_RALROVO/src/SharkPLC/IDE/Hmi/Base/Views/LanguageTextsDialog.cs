/*
 * Runs the logic of a dialog with two tabs, and Result is a tuple holding a flag and a function
 * built from whichever tab is active. On tab 0 the user edits a list of language texts through the
 * add, remove and move commands, and Item1 is true. On tab 1 the user sets up a name generator,
 * and Item1 is false. UpdateResult recomputes Result and HasResult whenever the tab, a generator
 * setting or a property of a list entry changes. On tab 0 an error from the supplied validation
 * callback withholds the result, while a warning only shows a message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public partial class LanguageTextsDialog : DialogLogicBase<Tuple<bool, Func<string, string>>>
    {
        /// <summary>
        /// The editable entries, which the commands order and select by OrderIndex.
        /// </summary>
        public ObservableCollectionImpl<LanguageTextView> LanguageTexts { get; private set; }

        private LanguageTextView m_SelectedItem;
        public LanguageTextView SelectedItem
        {
            get => m_SelectedItem;
            set => DoPropertyChange(ref m_SelectedItem, "SelectedItem", value);
        }

        private int m_SelectedTabIndex;
        public int SelectedTabIndex
        {
            get => m_SelectedTabIndex;
            set
            {
                DoPropertyChange(ref m_SelectedTabIndex, "SelectedTabIndex", value);
                // Switching tabs rebuilds Result, so HasResult always reflects the tab now shown.
                UpdateResult();
            }
        }

        private int m_GeneratorMode;
        public int GeneratorMode
        {
            get => m_GeneratorMode;
            set
            {
                DoPropertyChange(ref m_GeneratorMode, "GeneratorMode", value);
                UpdateResult();
            }
        }

        private int m_FromChar;
        public int FromChar
        {
            get => m_FromChar;
            set
            {
                // The value must be positive: zero or a negative value throws before it is stored,
                // so UpdateResult never sees it. CharCount below accepts zero.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();

                DoPropertyChange(ref m_FromChar, "FromChar", value);
                UpdateResult();
            }
        }

        private int m_CharCount;
        public int CharCount
        {
            get => m_CharCount;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();

                DoPropertyChange(ref m_CharCount, "CharCount", value);
                UpdateResult();
            }
        }

        private string m_HintMessage;
        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, "HintMessage", value);
        }

        private string m_ErrorMessage;
        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                // Makes WPF ask the bound commands again whether they can execute, so the buttons
                // follow a new or cleared error.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        private string m_WarningMessage;
        public string WarningMessage
        {
            get => m_WarningMessage;
            set => DoPropertyChange(ref m_WarningMessage, "WarningMessage", value);
        }

        /// <summary>
        /// Set by UpdateResult to true only when exactly one entry is selected.
        /// </summary>
        private bool m_TextBoxVisibility;
        public bool TextBoxVisibility
        {
            get => m_TextBoxVisibility;
            set => DoPropertyChange(ref m_TextBoxVisibility, "TextBoxVisibility", value);
        }

        private GeneratedNamesPreviewCollection m_PreviewCollection;
        public GeneratedNamesPreviewCollection PreviewCollection
        {
            get => m_PreviewCollection;
            set => DoPropertyChange(ref m_PreviewCollection, "PreviewCollection", value);
        }


        public static LanguageTextsDialog Create(string initialValue,
            IEnumerable<string> fullPathsForPreview,
            int activatedTabIndex,
            Func<string, ValidationResult> validation)
        {
            return new LanguageTextsDialog(initialValue, fullPathsForPreview, activatedTabIndex, validation);
        }



        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]{
                new RoutedCommandModel<object>(LanguageTextsDialogCommands.Add, x =>
                    {
                        // The new entry starts with an empty language and empty text, so
                        // validation runs against an empty string.
                        var newLanguageText = new LanguageText(String.Empty, String.Empty);

                        // set height order index
                        var orderElement = LanguageTexts.OrderBy(m => m.OrderIndex).LastOrDefault();
                        // The entry goes after the current highest OrderIndex: with indices 0, 1
                        // and 4 it gets 5, and in an empty list it gets 0.
                        int height = orderElement == null ? 0 : orderElement.OrderIndex + 1;

                        // deselct current selection
                        LanguageTexts.Where(i => i.IsSelected).ToList().ForEach(i => i.IsSelected = false);
                        var newLanguageTextWrap = new LanguageTextView(newLanguageText, height);
                        LanguageTexts.Add(newLanguageTextWrap);
                        // Only the new entry stays selected, because all the others were
                        // deselected above.
                        newLanguageTextWrap.IsSelected = true;
                        SelectedItem = newLanguageTextWrap;
                    } , x => true
                ),
                new RoutedCommandModel<object>(LanguageTextsDialogCommands.Remove, x =>
                    {
                        var selectionToDelete = LanguageTexts.Where(i => i.IsSelected).ToArray();
                        // First() needs at least one selected entry, and the CanExecute of this
                        // command guarantees that.
                        int firstRemovedItemIndex = selectionToDelete.OrderBy(i => i.OrderIndex).First().OrderIndex;

                        LanguageTexts.RemoveRange(selectionToDelete);

                        // Selects the remaining entry with the smallest OrderIndex at or after the
                        // first removed one. If there is none, it selects the last remaining
                        // entry, and if the list is now empty it selects null.
                        var newObjectForSelection = LanguageTexts.Where(i => i.OrderIndex >= firstRemovedItemIndex).OrderBy(i => i.OrderIndex).FirstOrDefault();
                        if (newObjectForSelection == null)
                            newObjectForSelection = LanguageTexts.OrderBy(i => i.OrderIndex).LastOrDefault();

                        SelectedItem = newObjectForSelection;
                    } , x => LanguageTexts.Any(i => i.IsSelected)
                ),
                new RoutedCommandModel<object>(LanguageTextsDialogCommands.MoveUp, x => LanguageTexts.Where(i=>i.IsSelected).MoveUp(LanguageTexts), x => LanguageTexts.Any(i => i.IsSelected) && LanguageTexts.Where(i => i.IsSelected).All(i => i.CanMoveUp(LanguageTexts))
                ),
                new RoutedCommandModel<object>(LanguageTextsDialogCommands.MoveDown, x => LanguageTexts.Where(i => i.IsSelected).MoveDown(LanguageTexts), x => LanguageTexts.Any(i => i.IsSelected) && LanguageTexts.Where(i => i.IsSelected).All(i => i.CanMoveDown(LanguageTexts))
                )}
            );
        }

        /// <summary>
        /// These static fields keep the last generator settings across dialog instances. They are
        /// written only in the tab 1 branch of UpdateResult.
        /// </summary>
        static int? m_LastFromChar;
        static int? m_LastCharCount;
        static NamesGenerator.GeneratorModeEnum? m_LastGeneratorMode;

        void UpdateResult()
        {
            // Guards against re-entry, since setting the messages, Result or HasResult raises
            // notifications that can call back here. The finally block resets the flag even if
            // something throws.
            if (m_SkipUpdateResult)
                return;

            m_SkipUpdateResult = true;

            try
            {
                // Clears old messages first so that none survive into the new evaluation.
                HintMessage = null;
                ErrorMessage = null;
                WarningMessage = null;
                if (SelectedTabIndex == 0)
                {
                    TextBoxVisibility = LanguageTexts.Where(i => i.IsSelected).Count() == 1;

                    var languageTexts = LanguageTexts.Select(ltw => new LanguageText(ltw.Language, ltw.Text)).ToList();
                    // A true return means validation found an error, so the dialog offers no
                    // result. Warnings fall through and still produce a result.
                    if (ValidateLanguageTexts(languageTexts))
                    {
                        HasResult = false;
                        return;
                    }

                    // The lambda captures this snapshot of the list and ignores its string
                    // argument, so later edits only take effect through the next UpdateResult.
                    Result = new Tuple<bool, Func<string, string>>(true, str => LanguageTextsParser.CombineLanguageTextsToString(languageTexts));
                    HasResult = true;
                }
                else if (SelectedTabIndex == 1)
                {
                    // The int GeneratorMode is cast to the generator enum. The preview collection
                    // must already be set here, because its Generator is assigned right after.
                    Result = new Tuple<bool, Func<string, string>>(false, NamesGenerator.CreateGenerator((NamesGenerator.GeneratorModeEnum)m_GeneratorMode, m_FromChar, m_CharCount));
                    m_LastFromChar = m_FromChar;
                    m_LastCharCount = m_CharCount;
                    m_LastGeneratorMode = (NamesGenerator.GeneratorModeEnum)m_GeneratorMode;
                    m_PreviewCollection.Generator = Result.Item2;
                    HasResult = true;
                }
            }
            finally
            {
                m_SkipUpdateResult = false;
            }
        }

        private Func<string, ValidationResult> m_Validation;

        /// <summary>
        /// Returns true only when an error was found. With no callback nothing is checked. The loop
        /// stops at the first error and otherwise keeps the highest level: the sequence OK,
        /// Warning, OK shows the warning message and returns false.
        /// </summary>
        private bool ValidateLanguageTexts(List<LanguageText> languageTexts)
        {
            if (m_Validation == null)
                return false;

            var worstResult = ValidationResult.OK;
            for (int i = 0; i < languageTexts.Count; i++)
            {
                var validationResult = m_Validation(languageTexts[i].Text);
                if (validationResult.Level >= ValidationResult.Levels.Error)
                {
                    // Error found, break early.
                    worstResult = validationResult;
                    break;
                }

                if (validationResult.Level > worstResult.Level)
                {
                    worstResult = validationResult;
                }
            }

            if (worstResult.Level >= ValidationResult.Levels.Error)
            {
                ErrorMessage = worstResult.Message;
                return true;
            }
            else if (worstResult.Level >= ValidationResult.Levels.Warning)
            {
                WarningMessage = worstResult.Message;
            }

            return false;
        }

        private IDisposable m_Subscription;

        protected override void OnDisposing()
        {
            // Releases the subscription, if one was made, before the base class disposes.
            if (m_Subscription != null)
                m_Subscription.Dispose();

            base.OnDisposing();
        }

        /// <summary>
        /// A single stored delegate is used for both += and -=, so unsubscribing removes exactly
        /// the handler that was added.
        /// </summary>
        PropertyChangedEventHandler m_LanguageTextViewPropertyChangedHandler;

        /// <summary>
        /// Any property change of an entry recomputes the result.
        /// </summary>
        void LTextView_PropertyChanged(object s, PropertyChangedEventArgs e)
        {
            UpdateResult();
        }

        private void SubscribeTextViewPropertyChanged(LanguageTextView m)
        {
            m.PropertyChanged += m_LanguageTextViewPropertyChangedHandler;
            // Recomputing right after subscribing makes the result include the new entry at once.
            UpdateResult();
        }

        private void UnsubscribeTextViewPropertyChanged(LanguageTextView m)
        {
            m.PropertyChanged -= m_LanguageTextViewPropertyChangedHandler;
            // Recomputing after unsubscribing keeps the result from still depending on the removed
            // entry.
            UpdateResult();
        }

        volatile bool m_SkipUpdateResult;
    }
}
