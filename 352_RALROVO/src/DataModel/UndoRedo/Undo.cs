using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using RALROVO.Core.UndoRedo;

namespace RALROVO.DataModel.UndoRedo
{
    /// <summary>Marks a model class whose [UndoableProperty] changes are recorded for undo.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class UndoableAttribute : Attribute
    {
        public static bool IsUndoable(Type t)
        {
            return t.GetCustomAttributes(typeof(UndoableAttribute), true).Length > 0;
        }
    }

    /// <summary>Marks a property whose changes are recorded for undo.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class UndoablePropertyAttribute : Attribute
    {
        public static bool IsUndoable(PropertyInfo pi)
        {
            return pi.GetCustomAttributes(typeof(UndoablePropertyAttribute), true).Length > 0;
        }
    }
}

namespace RALROVO.DataModel.UndoRedo
{
    /// <summary>Finds the undo manager of a context and adds undo items to it.</summary>
    public static class UndoHelper
    {
        /// <summary>The context's undo manager: an IUndoable's, or its public UndoManager property.</summary>
        public static UndoManager GetUndoManager(object context)
        {
            if (context == null) return null;
            var undoable = context as IUndoable;
            if (undoable != null) return undoable.UndoManager;
            var pi = context.GetType().GetProperty("UndoManager", BindingFlags.Instance | BindingFlags.Public);
            return pi != null && typeof(UndoManager).IsAssignableFrom(pi.PropertyType) ? (UndoManager)pi.GetValue(context, null) : null;
        }

        /// <summary>Adds the item unless the context refuses changes of its undo queue (during undo/redo).</summary>
        public static void AddUndoItem(IDataModelContext context, UndoItem item)
        {
            if (context == null || !context.CanChangeUndoManager) return;
            var manager = GetUndoManager(context);
            if (manager != null && !manager.PerformingUndoRedo)
                manager.AddUndoItem(item);
        }
    }

    /// <summary>A property change: undo sets the old value back, redo the new one.</summary>
    public class PropertyChangeUndoItem : UndoItem
    {
        private readonly object m_Target;
        private readonly PropertyInfo m_Property;
        private readonly object m_OldValue;
        private readonly object m_NewValue;

        public PropertyChangeUndoItem(object target, PropertyInfo property, object oldValue, object newValue)
        {
            m_Target = target;
            m_Property = property;
            m_OldValue = oldValue;
            m_NewValue = newValue;
        }

        protected override void DoUndoCore() { m_Property.SetValue(m_Target, m_OldValue, null); }

        protected override void DoRedoCore() { m_Property.SetValue(m_Target, m_NewValue, null); }
    }

    /// <summary>Undo and redo as command models for a document whose context holds an undo manager.</summary>
    public static class Commands
    {
        public static readonly CommandModel UndoCommandModel = new UndoRedoCommandModel(true);
        public static readonly CommandModel RedoCommandModel = new UndoRedoCommandModel(false);

        private class UndoRedoCommandModel : CommandModel
        {
            private readonly bool m_Undo;

            public UndoRedoCommandModel(bool undo) : base(null)
            {
                m_Undo = undo;
            }

            // read when asked, not held in a field: the library's types load where WPF is missing (Mono)
            public override RoutedCommand Command { get { return m_Undo ? ApplicationCommands.Undo : ApplicationCommands.Redo; } }

            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
            {
                var manager = UndoHelper.GetUndoManager(target);
                e.CanExecute = manager != null && (m_Undo ? manager.CanUndo() : manager.CanRedo());
                e.Handled = true;
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
            {
                var manager = UndoHelper.GetUndoManager(target);
                if (manager == null) return;
                if (m_Undo) manager.Undo(); else manager.Redo();
                e.Handled = true;
            }
        }
    }
}
