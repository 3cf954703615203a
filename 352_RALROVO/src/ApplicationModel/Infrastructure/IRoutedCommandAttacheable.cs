/*
 * Exposes the WPF RoutedCommand that an object can be attached to.
 */
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface IRoutedCommandAttacheable
    {
        RoutedCommand Command { get; }
    }
}
