/*
 * View model contract for the processor template editor dialog. It is a child of that dialog,
 * knows its parent, raises property changes and must be disposed. It supplies AvalonEdit
 * highlighting and foldings, reacts to text changes, reports error segments, and builds the
 * resulting template along with new data points.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public interface IProcessorTemplateEditorView : IChild<ProcessorTemplateEditorDialog>, IParentInfo<ProcessorTemplateEditorDialog>, INotifyPropertyChanged, IDisposable
    {
        IReadOnlyList<System.Windows.Input.ICommand> Commands { get; }

        bool CheckEmptyTrailingCharacters { get; }

        IProcessorTemplate ParserTemplate { get; }

        /// <summary>
        /// Besides the template, this outputs the new data point prototypes and a jagged array of
        /// parameter setters, with one inner array per entry.
        /// </summary>
        IProcessorTemplate CreateResult(out FactoryPrototype[] newDataPoints, out FactoryPrototypeSetter[][] newDataPointParameters);

        IHighlightingDefinition CreateHighlightingDefinition();

        void RefreshResults();

        void UpdateFoldings(FoldingManager foldingManager);

        void OnTextChanged();

        ISegment[] GetErrorSegments();
    }
}
