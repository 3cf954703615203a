/*
 * Holds a StateModel reference given at construction; outside code can read it but cannot reassign
 * it.
 */
using RALROVO.SharkPLC.IDE.Driver;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    public class MemoryModel
    {
        public StateModel StateModel { get; private set; }
        
        public MemoryModel(StateModel stateModel)
        {
            StateModel = stateModel;
        }
    }
}
