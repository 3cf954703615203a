/*
 * Event action on a referenced variable carrying an untyped Value, its read-only type, a
 * confirmation message text and a flag for whether the value can be exported.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface ISetValueAction : IOnEventVariableAction
    {
        object Value { get; set; }
        Type ValueType { get; }
        string ConfirmationMessage { get; set; }
        bool HasExportableValue { get; }
    }
}
