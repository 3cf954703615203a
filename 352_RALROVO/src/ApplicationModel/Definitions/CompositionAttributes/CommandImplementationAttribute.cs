using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a command implementation; the base module offers all of them through one
    /// commandable in the modules' lookup, where the command manager finds them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class CommandImplementationAttribute : ExportAttribute
    {
        public CommandImplementationAttribute()
            : base(typeof(ICommand))
        {
        }
    }
}
