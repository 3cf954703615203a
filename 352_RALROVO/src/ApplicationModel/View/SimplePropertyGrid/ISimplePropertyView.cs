namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// interface view provides chance to return results in a
    /// "mini property grid" view.
    /// </summary>
    public interface ISimplePropertyView
    {
        /// <summary>
        /// Gets a value indicating whether [enable simple editor].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable simple editor]; otherwise, <c>false</c>.
        /// </value>
        bool EnableSimpleEditor { get; }
    }
}
