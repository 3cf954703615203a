namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Obecný dialog
    /// </summary>
    public interface ICommonDialog
    {
        /// <summary>
        /// Zobrazí dialog
        /// </summary>
        /// <returns>Výsledek dialogu</returns>
        bool? ShowDialog();
    }
}
