namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// Description of a node activation. If set. it is user to automatically initialize a node instance when it is created.
	/// </summary>
	public class NodeActivation
	{
		/// <summary>
		/// Arguments applied to a new node instance when it is created; the array is held as given.
		/// </summary>
		public object[] Parameters;

		public NodeActivation (object[] parameters)
		{
			Parameters = parameters;
		}
	}
}
