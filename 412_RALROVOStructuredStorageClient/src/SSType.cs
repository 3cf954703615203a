/*
 * Three kinds numbered from one; default zero matches no member.
 */
namespace RALROVO.StructuredStorage.Client
{
    public enum SSType
    {
        Central = 1,
        Project = 2,
        Local = 3
    }
}
