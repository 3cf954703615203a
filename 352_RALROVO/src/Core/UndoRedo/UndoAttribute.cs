using System;

namespace RALROVO.Core.UndoRedo
{
    /// <summary>Marks a class, or a member of one, whose changes are recorded for undo.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class UndoAttribute : Attribute
    {
    }
}
