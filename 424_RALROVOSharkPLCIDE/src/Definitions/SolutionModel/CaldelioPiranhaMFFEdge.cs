/*
 * Edge choice for the Piranha MFF setting: rising is 0, falling is 1.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioPiranhaMFFEdge
    {
        Rising = 0,
        Falling = 1
    }
}
