/*
 * Selects which code is generated: initialization code or evaluation code.
 */
namespace RALROVO.EvaluationEngine.FBD.Platforms {
	public enum CodeGeneration {
		InitializationCode = 0,
		EvaluationCode = 1
		}
	}
