/*
 * Struct pairing a BoxPluginsManipulation with an Evaluation engine, both public fields.
 */
namespace RALROVO.EvaluationEngine.FBD
{
	public struct NodeCreationParameters
	{
		public BoxPluginsManipulation BoxManipulation;
		public Evaluation Engine;
	}
}
