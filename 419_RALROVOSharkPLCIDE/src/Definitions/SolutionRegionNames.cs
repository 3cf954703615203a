/*
 * Holds the region name constant for the solution region.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class SolutionRegionNames
	{
	public const string SolutionRegion = "SolutionRegion";
	}
}
