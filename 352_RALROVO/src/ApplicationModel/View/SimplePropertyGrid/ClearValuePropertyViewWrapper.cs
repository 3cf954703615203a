/*
 * Property-grid wrapper that can reset the wrapped item's property to m_EmptyValue.
 * DiffersFromEmptyValue compares the current value with that empty value, Refresh re-raises it for
 * bindings, and CanClearValue allows ClearValue only while the value differs and the property is
 * writable.
 */
using System;


namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class ClearValuePropertyViewWrapper<T>
            : SimplePropertyViewWrapper<T>, ILocallyCommandable, ICommandable
    {
        private T m_EmptyValue;

        public override string ViewName
        {
            get { return "emptyvalue"; }
        }

        public bool DiffersFromEmptyValue
        {
            get
            {
                // False when nothing is wrapped; Object.Equals makes a null value equal a null
                // empty value.
                return this.WrappedItem != null && !Object.Equals(Property.Get(WrappedItem), m_EmptyValue);
            }
        }


        protected internal override void Refresh()
        {
            base.Refresh();

            this.RaisePropertyChanged("DiffersFromEmptyValue");
        }

        private void ClearValue(object parameter)
        {
            Property.Set(WrappedItem, m_EmptyValue);
            RefreshValue();
        }

        private bool CanClearValue(object parameter)
        {
            return DiffersFromEmptyValue && IsWritable;
        }
    }
}
