using System;
using System.ComponentModel;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// A property-changed subscription ended by disposing it (written from the caller in
    /// 419's WatchVariableView, through the library's AddPropertyChangedHandler).
    /// </summary>
    public static class NotifyPropertyChangedHelper
    {
        /// <summary>Calls the handler when one of the named properties changes (any, when none is named).</summary>
        public static IDisposable OnPropertyChanged(INotifyPropertyChanged source, PropertyChangedEventHandler handler, params string[] propertyNames)
        {
            return source.AddPropertyChangedHandler((s, name) => handler(s, new PropertyChangedEventArgs(name)), propertyNames);
        }
    }
}
