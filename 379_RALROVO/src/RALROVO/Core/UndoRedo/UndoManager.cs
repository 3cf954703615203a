namespace RALROVO.Core.UndoRedo
{
    /// <summary>
    /// An object whose changes are recorded by the assigned UndoManager.
    /// </summary>
    public interface IUndoable
    {
        /// <summary>
        /// Set by the owner of the undo history.
        /// </summary>
        UndoManager UndoManager { get; set; }
    }

    /// <summary>
    /// Zpracování nalezené undo položky s novou položkou
    /// </summary>
    /// <typeparam name="TUndoItem">Typ undo položky</typeparam>
    /// <param name="foundItem">Nalezená položka</param>
    /// <param name="newItem">Nová položka</param>
    /// <returns>Výsledná položka</returns>
    public delegate TUndoItem UndoItemProcessor<TUndoItem>(TUndoItem foundItem, TUndoItem newItem);
}
