/*
 * Extends the base action contract with one read-write string Event property.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IOnEventAction : IAction
    {
        String Event { get; set; }
    }
}
