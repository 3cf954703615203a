/*
 * Extends the on-event variable action contract with a read-only ValueType plus settable MaxValue
 * and Step, both typed as object.
 */
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IIncrementValueAction : IOnEventVariableAction, IOnEventAction, IAction, RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
        Type ValueType
        {
            get;
        }

        object MaxValue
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
