/*
 * Bundles the box manipulation object and evaluation engine for node creation.
 */
namespace RALROVO.EvaluationEngine.FBD {
	public struct NodeCreationParameters {
		public BoxPluginsManipulation BoxManipulation;
		public Evaluation Engine;
		}
	}
