/*
 * Event-variable action carrying an untyped value, its read-only Type, a confirmation message and
 * an exportability flag.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface ISetValueAction : IOnEventVariableAction
    {
        Object Value { get; set; }
        Type ValueType { get; }

        String ConfirmationMessage { get; set; }
        Boolean HasExportableValue { get; }
    }
}
