/*
 * Extends the on-event variable action contract with a read-only ValueType plus settable MinValue
 * and Step, both typed as object.
 */
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IDecrementValueAction : IOnEventVariableAction, IOnEventAction, IAction, RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
        Type ValueType
        {
            get;
        }

        object MinValue
        {
            get;
            set;
        }
        object Step
        {
            get;
            set;
        }
    }
}
