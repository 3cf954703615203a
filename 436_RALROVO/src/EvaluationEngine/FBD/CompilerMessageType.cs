/*
 * Kinds of message a compiler can report: plain text, error, warning or hint.
 */
namespace RALROVO.EvaluationEngine.FBD {
	public enum CompilerMessageType {
		Text = 0,
		Error = 1,
		Warning = 2,
		Hint = 3
		}
	}
