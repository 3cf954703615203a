/*
 * Two evaluation node kinds with default values: And is 0, Or is 1.
 */
namespace RALROVO.Core.JPath.Tokens;

public enum EvaluationNodeType {
	And,
	Or
}
