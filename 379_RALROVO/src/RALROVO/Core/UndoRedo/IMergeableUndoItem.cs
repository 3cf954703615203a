namespace RALROVO.Core.UndoRedo
{
    /// <summary>
    /// Interface of an mergeable undo item (i.e. to prevent undo chunks for each keystroke)
    /// </summary>
    public interface IMergeableUndoItem
    {
        /// <summary>
        /// Merges * this * undo item with the <paramref name="undoItem"/> to form
        /// ONE undo/redo step and replace the old undo item.
        /// </summary>
        /// <param name="undoItem">The undo item to merge with.</param>
        void MergeWith(IMergeableUndoItem undoItem);

        /// <summary>
        /// Checks if * this * undo item is mergeable with another.
        /// </summary>
        /// <param name="undoItem">The other undo item.</param>
        /// <returns>true when * this * item can be merged with the <paramref name="undoItem"/></returns>
        bool CanMergeWith(IMergeableUndoItem undoItem);
    }
}
