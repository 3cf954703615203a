/*
 * Pairs a model of type T with an enabled flag that raises change notification through
 * ChangeProperty, so a view can bind to it and toggle it.
 */
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog
{
    internal sealed class ItemEnableWrapper<T> : ViewModelBase<T>
    {
        private bool m_IsEnabled;
        public bool IsEnabled
        {
            get => m_IsEnabled;
            set => ChangeProperty(ref m_IsEnabled, value, nameof(IsEnabled));
        }

        public ItemEnableWrapper(T model, bool isEnabled) : base(model)
        {
            IsEnabled = isEnabled;
        }
    }
}
