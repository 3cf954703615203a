/*
 * Event-variable action holding two 64-bit masks, a read-only variable type string and a
 * confirmation message.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface ISetMaskAction : IOnEventVariableAction
    {
        UInt64 AndMask { get; set; }
        UInt64 NopMask { get; set; }
        String VariableType { get; }
        String ConfirmationMessage { get; set; }
    }
}
