/*
 * Reports a platform's supported node and message types, login restriction and data length limits.
 */
namespace RALROVO.EvaluationEngine.FBD.Platforms {
	public interface ICapabilities {
		bool SupportsFunctionNode (string node_type_name);
		bool OnlySimplifiedLoginAvailable { get; }
		bool SupportsTCPCommunicationMessage (string message_type_name);
		int MaxRequestDataLen { get; }
		int MaxSetValuesLen { get; }
		}
	}
