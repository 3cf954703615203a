/*
 * Action bound to an event named by the Event string key.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IOnEventAction : IAction
    {
        string Event { get; set; }
    }
}
