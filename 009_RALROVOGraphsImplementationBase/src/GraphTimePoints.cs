/*
 * Holds a GraphDataBuffer that each new instance creates empty.
 */
namespace RALROVO.Graphs.Implementation.Base
{
	public class GraphTimePoints
	{
		GraphDataBuffer m_values;

		public GraphTimePoints( double val, long time)
		{
			m_values = new GraphDataBuffer();
		}


	}
}
