/*
 * Adds a Clear command to a property view wrapper and remembers the value that clearing writes.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class ClearValuePropertyViewWrapper<T>
    {
        /// <summary>Offers Clear, which sets the property to the empty value.</summary>
        public ClearValuePropertyViewWrapper(SimplePropertyView<T> view, T emptyValue = default(T))
            : base(view)
        {
            // When the caller omits it, emptyValue is default(T), e.g. null for a reference type
            // or 0 for int.
            this.m_EmptyValue = emptyValue;
            this.CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Clear, this.ClearValue, this.CanClearValue));
        }
    }
}
