/*
 * Three-valued kind, Local, Input or Output, with Local as the zero default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
    public enum LocalDefinitionKind
    {
        Local,
        Input,
        Output
    }
}
