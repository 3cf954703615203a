/*
 * Categories of block terminals: inputs, outputs and parameters.
 */
namespace RALROVO.EvaluationEngine.FBD {
	public enum TerminalType {
		Inputs = 0,
		Outputs = 1,
		Parameters = 2
		}
	}
