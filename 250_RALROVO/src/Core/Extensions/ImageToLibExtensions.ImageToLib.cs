using RALROVO.SharkPLC.ImageParser;
using System;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.Core.Extensions
{
    // Moved here from ImageToLibExtensions.cs (issue 16): only ImageToLib (file.cs) calls it, and like it,
    // it is written for a newer image parser (Metadata.Var_*, Flags.RETAIN/NON_RETAIN/CONSTANT), so it
    // stays out of the build with file.cs.
    public static partial class ImageToLibExtensions
    {
        public static Variable SetupVariable(this Variable variable, Metadata meta, Flags flags, bool global_scope)
        {
            // RETAIN and NON_RETAIN flags are folded into the metadata before the kind is chosen.
            meta |= (flags & Flags.RETAIN) != 0 ? Metadata.Var_RETAIN : 0;
            meta |= (flags & Flags.NON_RETAIN) != 0 ? Metadata.Var_NON_RETAIN : 0;

            // The retain bits are read as the parameter direction here: both set gives InOut,
            // RETAIN alone Input, NON_RETAIN alone Output, and these win over the FB instance and
            // scope checks.
            if ((meta & Metadata.Var_RETAIN) > 0 && (meta & Metadata.Var_NON_RETAIN) > 0)
                variable.VarKind = Variable.Kind.InOut;
            else if ((meta & Metadata.Var_RETAIN) > 0)
                variable.VarKind = Variable.Kind.Input;
            else if ((meta & Metadata.Var_NON_RETAIN) > 0)
                variable.VarKind = Variable.Kind.Output;
            else if ((meta & Metadata.Object_FbInstance) > 0)
                variable.VarKind = Variable.Kind.FunctionBlockInstance;
            else if (global_scope)
                variable.VarKind = Variable.Kind.Global;
            else
                variable.VarKind = Variable.Kind.Local;

            if ((flags & Flags.CONSTANT) > 0)
                variable.VarPersistency = Variable.Persistency.Constant;

            // Only one branch runs, so a public variable never gets Static or Reference set here.
            if ((meta & Metadata.Var_Public) > 0)
                variable.VarAccessModifiers = Variable.AccessModifiers.Public;
            else if ((meta & Metadata.Var_NoInstanceOwner) > 0)
                variable.VarModifiers = Variable.Modifiers.Static;
            else if ((meta & Metadata.VarInOut) > 0)
                variable.VarModifiers = Variable.Modifiers.Reference;

            // EN and ENO are only marked outside global scope; for globals IsEnEno keeps its old
            // value.
            if (!global_scope)
                variable.IsEnEno = variable.NameIdentifier.Equals(CommonStIdentifiers.EN) || variable.NameIdentifier.Equals(CommonStIdentifiers.ENO);
            return variable;
        }
    }
}
