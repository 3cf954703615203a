namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// A declared variable (or parameter, or structure field) of a POU, a structure or the global
    /// scope: its type, its kind (VAR, VAR_INPUT…), its modifiers, access and persistency.
    /// Written from its callers in 390 and 250: the class never came.
    /// </summary>
    public class Variable : LibraryElement
    {
        public enum Kind
        {
            Local, Temp, Global, External, In, Out, Inout, FunctionBlockInstance,
            // the IDE's (419) names: kinds of their own, and the names it gives the kinds above (its
            // Input/Output/InOut are the parser's In/Out/Inout: as kinds of their own, no variable had them)
            Invalid, Default, Variable, ExternalKind, ExtWithDirect,
            Temporary = Temp, VarTemp = Temp, VarInput = In, VarOutput = Out, VarInOut = Inout,
            Input = In, Output = Out, InOut = Inout,
            // A literal constant's kind (340's metadata export leaves its value to the property); a new value
            ConstantLiteral = ExtWithDirect + 1,
            // The kinds the refactoring module (283) names for a variable bound to hardware and one
            // mapped through another; the compiler gives no variable these kinds (new values)
            HardVariable, MappingVia,
            // The kind the ST editor's refactoring (337) names for an enumeration's value; enumeration
            // values are no variables here, so no variable has it (a new value)
            EnumerationValue
        }

        public enum Modifiers { None, FEdge, REdge, Static, Reference }

        public enum AccessModifiers { None, Constant, Public }

        // Persistent, the persistency the ST and FBD editors (337, 369) name beside Retain; the parser
        // knows no PERSISTENT section and gives no variable this value (a new value)
        public enum Persistency { Auto, NonRetain, Retain, Constant, Persistent }

        public Type Type { get; set; }

        public Kind VarKind { get; set; }

        public Modifiers VarModifiers { get; set; }

        public AccessModifiers VarAccessModifiers { get; set; }

        public Persistency VarPersistency { get; set; }

        public bool IsEnEno { get; set; }

        public InitialValue InitialValue { get; set; }

        protected override bool CanHoldChildren => false;
    }
}
