/*
 * Maps a raw Value to a double through Apply and back through Invert.
 */
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.RuntimeTypes
{
	public interface ITransform
	{
		double Apply(Value value);
		Value Invert(double value);
	}
}
