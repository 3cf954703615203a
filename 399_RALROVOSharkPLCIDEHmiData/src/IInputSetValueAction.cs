/*
 * Adds a title plus untyped minimum, maximum and step values to a set-value action.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IInputSetValueAction : ISetValueAction
    {
        String Title { get; set; }
        Object MinValue { get; set; }
        Object MaxValue { get; set; }
        Object Step { get; set; }
    }
}
