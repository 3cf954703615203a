/*
 * Wraps a property with a reset command, enabled while the value differs from its default and the
 * property is writable; resetting writes the unset marker, then refreshes.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Presentation;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class ResetPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>, AttachedPropertyProvider.ILocallyCommandable
    {
        public override string ViewName
        {
            get { return "reset"; }
        }

        public bool DiffersFromDefaultValue
        {
            // False when no item is wrapped, so there is nothing to reset.
            get { return WrappedItem != null && !Property.HasDefaultValue(WrappedItem); }
        }

        protected internal override void Refresh()
        {
            base.Refresh();
            // Lets bindings re-read this computed flag, which has no setter to raise the
            // notification itself.
            RaisePropertyChanged("DiffersFromDefaultValue");
        }

        private void ResetValue(object parameter)
        {
            Property.Set(WrappedItem, PropertyDefinitionBase.UnsetValue);
            RefreshValue();
        }

        private bool CanResetValue(object parameter)
        {
            return m_IsPropertyResetEnabled && DiffersFromDefaultValue && IsWritable;
        }
    }
}
