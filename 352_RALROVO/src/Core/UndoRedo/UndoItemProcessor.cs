namespace RALROVO.Core.UndoRedo
{
   /// <summary>
   /// Undo processor delegate.
   /// </summary>
   /// <typeparam name="TUndoItem"></typeparam>
   /// <param name="foundItem">The found item.</param>
   /// <param name="newItem">The new item.</param>
   public delegate TUndoItem UndoItemProcessor<TUndoItem>(TUndoItem foundItem, TUndoItem newItem);
}
