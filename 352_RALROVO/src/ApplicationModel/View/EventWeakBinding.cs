using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// A property-changed subscription held weakly by the source (a model object does not keep
    /// its views alive); it lasts while the returned object is kept and ends when it is disposed.
    /// </summary>
    public static class EventWeakBinding
    {
        public static IDisposable Create(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            return new Binding(source, handler, new[] { string.Empty });
        }

        /// <summary>Calls the handler on changes of the named properties (all changes when none is named).</summary>
        public static IDisposable Create(INotifyPropertyChanged source, Action<PropertyChangedEventArgs> handler, params string[] propertyNames)
        {
            return new Binding(source, (sender, args) => handler(args), propertyNames == null || propertyNames.Length == 0 ? new[] { string.Empty } : propertyNames);
        }

        private sealed class Binding : IDisposable
        {
            private INotifyPropertyChanged m_Source;
            private readonly PropertyChangedEventHandler m_Handler;
            private readonly EventHandler<PropertyChangedEventArgs> m_WeakHandler;
            private readonly string[] m_PropertyNames;

            public Binding(INotifyPropertyChanged source, PropertyChangedEventHandler handler, string[] propertyNames)
            {
                m_Source = source;
                m_Handler = handler;
                m_WeakHandler = new EventHandler<PropertyChangedEventArgs>(m_Handler);
                m_PropertyNames = propertyNames.Distinct().ToArray();
                foreach (var name in m_PropertyNames)
                    PropertyChangedEventManager.AddHandler(source, m_WeakHandler, name);
            }

            public void Dispose()
            {
                var source = m_Source;
                m_Source = null;
                if (source != null)
                    foreach (var name in m_PropertyNames)
                        PropertyChangedEventManager.RemoveHandler(source, m_WeakHandler, name);
            }
        }
    }
}
