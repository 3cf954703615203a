using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    // IStTypeTpgDescriptor's GetDefaultStates, which the Bool/Float/Uint TPG descriptors override and
    // GetTpgDesc reads, was missing from the base; as in its twin in View.STTypePropertyGridRules, the base throws.
    public partial class TpgTypeDescriptorBase<T>
    {
        public virtual IEnumerable<IStateDescription> GetDefaultStates()
        {
            throw new NotSupportedException();
        }
    }
}
