using RALROVO.SharkPLC.ImageParser;
using System;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.Core.Extensions
{
    // Moved here from ImageToLibExtensions.cs: only ImageToLib (ImageToLib.cs) calls it.
    // It reads back the bits 390's backend writes (GetVariableSasmFlags), under 257's names.
    public static partial class ImageToLibExtensions
    {
        public static Variable SetupVariable(this Variable variable, Metadata meta, Flags flags, bool global_scope)
        {
            // The In and Out flags are folded into the metadata before the kind is chosen.
            meta |= (flags & Flags.In) != 0 ? Metadata.In : 0;
            meta |= (flags & Flags.Out) != 0 ? Metadata.Out : 0;

            // Both direction bits give an in-out parameter, and these win over the temp and
            // scope checks.
            if ((meta & Metadata.In) > 0 && (meta & Metadata.Out) > 0)
                variable.VarKind = Variable.Kind.Inout;
            else if ((meta & Metadata.In) > 0)
                variable.VarKind = Variable.Kind.In;
            else if ((meta & Metadata.Out) > 0)
                variable.VarKind = Variable.Kind.Out;
            else if ((meta & Metadata.Temp) > 0)
                variable.VarKind = Variable.Kind.Temp;
            else if (global_scope)
                variable.VarKind = Variable.Kind.Global;
            else
                variable.VarKind = Variable.Kind.Local;

            if ((flags & Flags.Const) > 0)
                variable.VarPersistency = Variable.Persistency.Constant;

            // Only one branch runs, so a constant variable never gets an edge modifier set here.
            if ((meta & Metadata.Constant) > 0)
                variable.VarAccessModifiers = Variable.AccessModifiers.Constant;
            else if ((meta & Metadata.FallingEdge) > 0)
                variable.VarModifiers = Variable.Modifiers.FEdge;
            else if ((meta & Metadata.RaisingEdge) > 0)
                variable.VarModifiers = Variable.Modifiers.REdge;

            // EN and ENO are only marked outside global scope; for globals IsEnEno keeps its old
            // value.
            if (!global_scope)
                variable.IsEnEno = variable.NameIdentifier.Equals(CommonStIdentifiers.EN) || variable.NameIdentifier.Equals(CommonStIdentifiers.ENO);
            return variable;
        }
    }
}
