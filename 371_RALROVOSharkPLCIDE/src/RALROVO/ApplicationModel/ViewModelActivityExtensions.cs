namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Written from its caller (371's watch refresh, which stamps the variables of the active code
    /// editors): whether a view model is the active one; one that can't be activated is not.
    /// </summary>
    public static class ViewModelActivityExtensions
    {
        public static bool GetIsActive(this IViewModel viewModel)
        {
            return viewModel is IActivable activable && activable.IsActive;
        }
    }
}
