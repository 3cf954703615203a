/*
 * A variable kind that StructureType.Fields selects from a structure's children.
 */
namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class StructureField : Variable
    {
    }
}
