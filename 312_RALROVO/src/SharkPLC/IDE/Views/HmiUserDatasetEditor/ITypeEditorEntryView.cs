/*
 * Type editor entry view contract that combines tree, selection, copy-paste, deletion and disposal
 * capabilities with an explicit Validate call.
 */
using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public interface ITypeEditorEntryView : IDatasetEntryView, ITreeOrder<object>, IChild<object>, IExpandable, ISelectable, IFlatViewItem<ITypeEditorEntryView, TypeEditorView>, ICellViewCache, ICopyPaste, IDeletable, IDisposable
    {
        void Validate();
    }
}
