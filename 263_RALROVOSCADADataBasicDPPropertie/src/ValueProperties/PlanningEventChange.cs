using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Broadcast packet to notify other clients about changes in calendar planning events
    /// </summary>
    public struct PlanningEventChange
    {        
        public PlanningCalendarEventDefinition Definition;
        public PlanningEventCommand Command;

        public PlanningEventChange(PlanningCalendarEventDefinition definition, PlanningEventCommand command)
        {
            Definition = definition;
            Command = command;
        }
    }
}
