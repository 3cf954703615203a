namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Written from its caller (the template re-assign dialog's filter-following selection): selects an
    /// item while the text the user is typing stays as it was.
    /// </summary>
    public static class SelectorViewSelectionExtensions
    {
        public static void SetSelectedItemWithoutTextsChange<T>(this ISelectorView<T> selector, object item)
        {
            var text = selector.Text;
            selector.SelectedItem = item;
            if (selector.Text != text)
                selector.Text = text;
        }
    }
}
