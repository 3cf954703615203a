/*
 * Parent info with a typed Parent getter, an untyped ParentSetter, and change notification.
 */
using System.ComponentModel;

namespace RALROVO.ApplicationModel
{
    public interface IParentInfo<out T> : INotifyPropertyChanged
    {
        T Parent { get; }
        object ParentSetter { set; }
    }
}
