/*
 * Represents a string type with a length; DefaultStringType is the 255-long type named string.
 * StringIdent is declared before DefaultStringType because static initializers run in textual
 * order.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class StringType : Type
    {
        public int Length { get; set; }

        public const string STRING = "string";
        public static readonly CasePreservingIdentifier StringIdent = CasePreservingIdentifier.Create(STRING);

        internal static readonly StringType DefaultStringType = new StringType
        {
            Length = 255,
            NameIdentifier = StringIdent,
        };

        protected override bool CanHoldChildren => false;
    }
}
