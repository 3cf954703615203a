/*
 * Event action on a referenced variable with an untyped minimum and step, plus a read-only
 * ValueType.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IDecrementValueAction : IOnEventVariableAction
    {
        object MinValue { get; set; }
        object Step { get; set; }
        Type ValueType { get; }
    }
}
