/*
 * Event action that also names a target variable through a Uri.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IOnEventVariableAction : IOnEventAction
    {
        Uri VariableReference { get; set; }
    }
}
