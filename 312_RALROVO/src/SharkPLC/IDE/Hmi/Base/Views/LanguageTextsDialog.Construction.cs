using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public partial class LanguageTextsDialog
    {
        /// <summary>
        /// (this part of the dialog never came; written from its members and Create): the texts of the
        /// initial value, one row a language, watched while they are edited; the name generator's settings as the
        /// last dialog left them (from the first character, all of it, the name only), previewed on the targets'
        /// full paths; the tab the caller asks for open.
        /// </summary>
        private LanguageTextsDialog(string initialValue, IEnumerable<string> fullPathsForPreview, int activatedTabIndex,
            Func<string, ValidationResult> validation)
        {
            m_SkipUpdateResult = true;
            m_Validation = validation;
            m_LanguageTextViewPropertyChangedHandler = LTextView_PropertyChanged;
            LanguageTexts = new ObservableCollectionImpl<LanguageTextView>();
            var order = 0;
            foreach (var text in LanguageTextsParser.ParseLanguageTextsString(initialValue ?? string.Empty))
                LanguageTexts.Add(new LanguageTextView(text, order++));
            foreach (var view in LanguageTexts)
                view.PropertyChanged += m_LanguageTextViewPropertyChangedHandler;
            m_Subscription = LanguageTexts.AddCollectionChangedHandler(SubscribeTextViewPropertyChanged, UnsubscribeTextViewPropertyChanged, () => UpdateResult());

            m_FromChar = m_LastFromChar ?? 1;
            m_CharCount = m_LastCharCount ?? 0;
            m_GeneratorMode = (int)(m_LastGeneratorMode ?? NamesGenerator.GeneratorModeEnum.NameOnly);
            PreviewCollection = new GeneratedNamesPreviewCollection(fullPathsForPreview ?? Enumerable.Empty<string>(),
                NamesGenerator.CreateGenerator((NamesGenerator.GeneratorModeEnum)m_GeneratorMode, m_FromChar, m_CharCount));
            m_SelectedTabIndex = activatedTabIndex;
            InitializeCommands();

            m_SkipUpdateResult = false;
            UpdateResult();
        }
    }
}
