namespace RALROVO.Core.UndoRedo
{
   /// <summary>
   /// Interface provide ability mergeable item.
   /// </summary>
   public interface IMergeableUndoItem
   {
      /// <summary>
      /// Merges the with.
      /// </summary>
      /// <param name="undoItem">The undo item.</param>
      void MergeWith(IMergeableUndoItem undoItem);
      /// <summary>
      /// Determines whether this instance can merge with the specified undo item.
      /// </summary>
      /// <param name="undoItem">The undo item.</param>
      /// <returns>True if can merge.</returns>
      bool CanMergeWith(IMergeableUndoItem undoItem);
   }
}
