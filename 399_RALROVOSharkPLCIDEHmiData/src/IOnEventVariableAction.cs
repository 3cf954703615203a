/*
 * Adds a Uri-typed variable reference to the event-bound action contract.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IOnEventVariableAction : IOnEventAction
    {
        Uri VariableReference { get; set; }
    }
}
