/*
 * Supplies one shared, lazily built placeholder view model whose Value and ValueToWrite read as
 * empty strings and whose ValueEditor is the placeholder itself.
 */
using RALROVO.ApplicationModel;
using System;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor
{
    public class PlaceholderView : ViewModelBase
    {
        private static readonly Lazy<PlaceholderView> m_Instance = new Lazy<PlaceholderView>(() => new PlaceholderView());
        public static PlaceholderView Instance => m_Instance.Value;

        public new Object Value { get { return "";} }
        public new Object ValueToWrite { get { return "";} }

        new public IViewModel ValueEditor { get { return this; } }
    }
}
