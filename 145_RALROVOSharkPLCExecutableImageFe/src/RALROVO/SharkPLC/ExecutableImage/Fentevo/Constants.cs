/*
 * Section markers. FentevoMtuSection, MtuCanSection and FenteVoTcpServer pass these same values as
 * literals, so a change must be made in both places.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Fentevo;

public static class Constants
{
	public const uint Marker_FenteVoDriver = 1145261392u;

	public const uint Marker_FentevoMtu = 1145918549u;

	public const uint Marker_FentevoMtuCan = 1145918531u;
}
