/*
 * Marks a terminal as an input; all its behaviour comes from SlaveTerminal.
 */
namespace RALROVO.EvaluationEngine.FBD.Terminals
{
    public class InputTerminal : SlaveTerminal
    {
        public InputTerminal(TerminalParameters parameters)
            : base(parameters)
        {
        }
    }
}
