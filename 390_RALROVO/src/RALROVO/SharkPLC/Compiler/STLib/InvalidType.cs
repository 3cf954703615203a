/*
 * Stands for a type that could not be determined. Each instance sits in the default namespace of
 * the invalid library, gets a name of invalid_type_ plus a generated id, and refuses children.
 */
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Common;
using RALROVO.SharkPLC.Compiler.Common.Errors;
using RALROVO.SharkPLC.Compiler.Utilities;
using System;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class InvalidType : Type
    {
        public InvalidType()
            : base(RALROVO.SharkPLC.Compiler.STLib.Library.InvalidLibrary)
        {
            this.ParentElement = RALROVO.SharkPLC.Compiler.STLib.Library.InvalidLibrary.DefaultNamespace;
            this.NameIdentifier = CasePreservingIdentifier.Create("invalid_type_" + BackendHelpers.GenerateRandomId());
        }

        protected override bool CanHoldChildren
        {
            get { return false; }
        }
    }
}
