/*
 * Sets out the view contract for the MQTT parser editor, linked to MqttParserEditorDialog as child
 * and parent info. It exposes commands and the parser template, raises property change events and
 * can be disposed. It feeds an AvalonEdit editor with a highlighting definition, foldings and
 * error segments.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public interface IMqttParserEditorView : IChild<MqttParserEditorDialog>, IParentInfo<MqttParserEditorDialog>, INotifyPropertyChanged, IDisposable
    {
        IReadOnlyList<System.Windows.Input.ICommand> Commands { get; }

        bool CheckEmptyTrailingCharacters { get; }

        IProcessorTemplate ParserTemplate { get; }

        /// <summary>
        /// Returns the resulting template. It also yields, through out parameters, new data point
        /// prototypes and a jagged array of setter arrays.
        /// </summary>
        IProcessorTemplate CreateResult(out RALROVO.ApplicationModel.Infrastructure.Document.FactoryPrototype[] newDataPoints, out RALROVO.ApplicationModel.Infrastructure.Document.FactoryPrototypeSetter[][] newDataPointParameters);

        IHighlightingDefinition CreateHighlightingDefinition();

        void RefreshResults();

        void UpdateFoldings(FoldingManager foldingManager);

        void OnTextChanged();

        ICSharpCode.AvalonEdit.Document.ISegment[] GetErrorSegments();
    }
}
