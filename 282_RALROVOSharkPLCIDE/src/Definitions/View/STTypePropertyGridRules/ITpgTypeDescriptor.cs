using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    /// <summary>
    /// A type descriptor of a time program (TPG) type: the CLR type of its values and its default states
    /// (written from TpgTypeDescriptorBase&lt;T&gt; and its callers, 312's TypeExtensions and HmiStateMappings).
    /// </summary>
    public interface ITpgTypeDescriptor
    {
        System.Type ValueType { get; }

        IEnumerable<IScheduleStateDescription> GetDefaultStates();
    }
}
