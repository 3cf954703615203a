using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.Core.Utility;

namespace RALROVO.DataModel
{
    /// <summary>
    /// A view model of a tree or list: its commands and the selection they act on. Commands is the
    /// set the view binds (CommandModel.AttachCommands).
    /// </summary>
    public class ViewModelBase : PropertyChangedNotifierBase, IViewModel
    {
        private IEnumerable<CommandModel> m_Commands = Enumerable.Empty<CommandModel>();
        private IList m_SelectedItems;
        private object m_SelectedItem;
        private readonly System.Windows.Threading.Dispatcher m_Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        /// <summary>The dispatcher of the thread that created the view (work from other threads is handed to it).</summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get { return m_Dispatcher; } }

        public IEnumerable<CommandModel> Commands
        {
            get { return m_Commands; }
            set { DoPropertyChange(ref m_Commands, "Commands", value); }
        }

        public IList SelectedItems
        {
            get { return m_SelectedItems; }
            set { DoPropertyChange(ref m_SelectedItems, "SelectedItems", value); }
        }

        /// <summary>The item the view shows as current (the one single-item commands act on).</summary>
        public object SelectedItem
        {
            get { return m_SelectedItem; }
            set { DoPropertyChange(ref m_SelectedItem, "SelectedItem", value); }
        }
    }
}

namespace RALROVO.DataModel.WrapperViews
{
    /// <summary>
    /// A view of one model object: it follows the object's property changes
    /// (OnWrappedItemPropertyChanged) and is what ViewsManager hands out for it.
    /// </summary>
    public abstract class WrapperViewBase : ViewModelBase
    {
        protected WrapperViewBase(object wrappedItem)
        {
            WrappedItem = wrappedItem;
            var notifier = wrappedItem as INotifyPropertyChanged;
            if (notifier != null)
                PropertyChangedEventManager.AddHandler(notifier, OnWrappedPropertyChanged, string.Empty);
        }

        public object WrappedItem { get; private set; }

        private void OnWrappedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnWrappedItemPropertyChanged(e.PropertyName);
        }

        protected virtual void OnWrappedItemPropertyChanged(string propertyName) { }
    }

    /// <summary>A named view of a collection (e.g. the channels of a configuration).</summary>
    public class DataModelCollectionNamedView : ViewModelBase
    {
        private string m_Name;

        public DataModelCollectionNamedView(IEnumerable collection)
        {
            Items = collection;
        }

        public IEnumerable Items { get; private set; }

        /// <summary>The name the view shows for its collection.</summary>
        public string Name
        {
            get { return m_Name; }
            set { DoPropertyChange(ref m_Name, "Name", value); }
        }
    }

    /// <summary>
    /// The registry of named views: a view class registered for a model class under a name; a model
    /// object gets one view instance per name, created with the model as argument.
    /// </summary>
    public class ViewsManager
    {
        private static readonly ViewsManager s_Current = new ViewsManager();
        private readonly Dictionary<Tuple<string, Type>, Type> m_ViewTypes = new Dictionary<Tuple<string, Type>, Type>();
        private readonly ConditionalWeakTable<object, Dictionary<string, object>> m_Views = new ConditionalWeakTable<object, Dictionary<string, object>>();

        public static ViewsManager CurrentManager { get { return s_Current; } }

        public void AddNamedViewFor(string name, Type modelType, Type viewType)
        {
            lock (m_ViewTypes) m_ViewTypes[Tuple.Create(name, modelType)] = viewType;
        }

        /// <summary>The view type registered for the model's class or its nearest base class.</summary>
        public Type GetNamedViewTypeFor(string name, Type modelType)
        {
            lock (m_ViewTypes)
            {
                for (Type t = modelType; t != null; t = t.BaseType)
                {
                    Type view;
                    if (m_ViewTypes.TryGetValue(Tuple.Create(name, t), out view)) return view;
                }
            }
            return null;
        }

        /// <summary>The model's view of that name (created once); null when none is registered.</summary>
        public object GetNamedViewFor(string name, object model)
        {
            if (model == null) return null;
            var views = m_Views.GetOrCreateValue(model);
            lock (views)
            {
                object view;
                if (views.TryGetValue(name, out view)) return view;
                Type viewType = GetNamedViewTypeFor(name, model.GetType());
                if (viewType == null) return null;
                view = Activator.CreateInstance(viewType, model);
                views[name] = view;
                return view;
            }
        }

        public static IViewModel GetView(string name, object model)
        {
            return CurrentManager.GetNamedViewFor(name, model) as IViewModel;
        }

        public static T GetView<T>(string name, object model) where T : class
        {
            return CurrentManager.GetNamedViewFor(name, model) as T;
        }
    }
}
