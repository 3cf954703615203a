using System;

namespace RALROVO.Core.UndoRedo
{
    /// <summary>Marks a property whose value the document context leaves out when it walks a model for undo
    /// (the context walks [Undo] properties only; this property keeps its own undo, e.g. a text document's).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class UndoSupressDelveIntoAttribute : Attribute
    {
    }
}
