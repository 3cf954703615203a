/*
 * Reasons an initialization runs: at compile time or at program start.
 */
namespace RALROVO.EvaluationEngine.FBD {
	public enum InitializationReason {
		Compile = 0,
		ProgramStart = 1
		}
	}
