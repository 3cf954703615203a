/*
 * The contract for the text parser preview view model. It exposes a value editor, plus validation
 * and parser results as observable lists. It has methods that react to text edits and selection,
 * refresh the results, and update foldings on a given FoldingManager.
 */
using System;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.ValueEditors.Serialization.Data;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Document;
using RALROVO.SharkPLC.ExecutableImage.Net.TextParser;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview
{
    public interface ITextParserEvaluatorView : IViewModel, INotifyPropertyChanged, IDisposable
    {
        void OnTextChanged();

        IViewModel ValueEditor { get; }

        

        /// <summary>
        /// The caller supplies the manager, so the view model does not need to own the editor's
        /// folding setup.
        /// </summary>
        void UpdateFoldings(FoldingManager manager);
        IObservableList<ValidationResult> ValidationResults { get; }
        IObservableList<TextParserItemView> ParserResults { get; }

        void RefreshResults();

        void OnSelected();
    }
}
