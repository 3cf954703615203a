/*
 * Marks a terminal as a parameter terminal; it adds no members and passes its TerminalParameters
 * unchanged to SlaveTerminal.
 */
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
    public class ParameterTerminal : SlaveTerminal
    {
        public ParameterTerminal(TerminalParameters parameters)
            : base(parameters)
        {
        }
    }
}
