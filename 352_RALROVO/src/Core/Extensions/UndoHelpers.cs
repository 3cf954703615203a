using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using RALROVO.ApplicationModel;
using RALROVO.Core.UndoRedo;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// What a document context records for undo: a context with an undo manager records the
    /// changes of [Undo] classes and of their [Undo] properties.
    /// </summary>
    public static class UndoHelpers
    {
        public static bool IsUndoRedoPossible(this IDocumentContext context)
        {
            return context != null && context.UndoManager != null;
        }

        /// <summary>Whether the context's undo manager is undoing or redoing now (the solution rules
        /// skip their reactions to the changes an undo or redo replays).</summary>
        public static bool IsPerformingUndoRedo(this IDocumentContext context)
        {
            return context != null && context.UndoManager != null && context.UndoManager.PerformingUndoRedo;
        }

        public static bool IsUndoable(this PropertyInfo property)
        {
            return property.IsDefined(typeof(UndoAttribute), true);
        }

        public static bool IsUndoable(this object target)
        {
            return target != null && target.GetType().IsDefined(typeof(UndoAttribute), true);
        }

        /// <summary>A value held by an [Undo] property that is itself of an [Undo] class.</summary>
        public static bool IsUndoableAsValueFrom(this object value, PropertyInfo property)
        {
            return property.IsUndoable() && value.IsUndoable();
        }
    }
}
