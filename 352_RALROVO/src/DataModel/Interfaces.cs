using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.DataModel
{
    /// <summary>An object of a data model; its Context is the document that owns it.</summary>
    public interface IDataModel
    {
        IDataModelContext Context { get; set; }
    }

    /// <summary>
    /// The document a data model lives in: told of every change (with the change's id), and the
    /// transaction bracket that groups changes into one undo step.
    /// </summary>
    public interface IDataModelContext
    {
        void OnDataModelChange(IDataModel obj, long changeId);
        void PushTransaction();
        void PopTransaction();
        long TransactionId { get; }
        bool CanChangeUndoManager { get; }
    }

    public interface ICopyPaste
    {
        IRalrovoSerializable Copy();
        bool CanCopy();
        void Paste(IRalrovoSerializable o);
        bool CanPaste(IRalrovoSerializable o);
    }

    public interface IDeletable
    {
        void Delete();
        bool CanDelete();
    }

    /// <summary>A node that can be removed from one of its predecessors only.</summary>
    public interface IDeletableFrom
    {
        void Delete(object from);
        bool CanDelete(object from);
    }

    /// <summary>An object offering commands (bound to the view that shows it).</summary>
    public interface ICommandable
    {
        IEnumerable<CommandModel> Commands { get; }
    }

    /// <summary>A view model: commandable, with the selection its commands act on.</summary>
    public interface IViewModel : ICommandable
    {
        System.Collections.IList SelectedItems { get; set; }
    }
}
