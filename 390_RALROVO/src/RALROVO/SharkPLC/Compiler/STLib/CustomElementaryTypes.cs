/*
 * Holds predefined derived types built on elementary ones. EnBool is a BOOL-based type named
 * bool_1 whose initial value is numeric 1.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public static class CustomElementaryTypes
    {
        public static readonly DerivedType EnBool = new DerivedType
        {
            BaseType = ElementaryType.Bool,
            InitialValue = new SimpleInitialvalue
            {
                NumericValue = 1,
                Type = ElementaryType.Bool,
            },
            NameIdentifier = CasePreservingIdentifier.Create("bool_1")
        };
    }
}
