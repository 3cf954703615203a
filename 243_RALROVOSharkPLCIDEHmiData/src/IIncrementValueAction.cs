/*
 * Event action on a referenced variable with an untyped maximum and step, plus a read-only
 * ValueType.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IIncrementValueAction : IOnEventVariableAction
    {
        object MaxValue { get; set; }
        object Step { get; set; }
        Type ValueType { get; }
    }
}
