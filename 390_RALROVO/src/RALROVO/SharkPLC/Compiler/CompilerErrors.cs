/*
 * Numeric compiler message codes, each built by OR-ing bit fields: a where-category (bits 20–25),
 * a what-kind such as name-not-found or typecast-not-found in higher bits, and a small
 * distinguishing number in the low bits. A severity enum sits beside them. Because every member is
 * a plain uint bit pattern, a category can be tested with a mask. Several names also resolve to
 * the same value.
 */
namespace RALROVO.SharkPLC.Compiler
{
    /// <summary>
    /// Error message code representation.
    /// </summary>
    public enum CompilerMessageCode: uint
    {
        /// <summary>
        /// No use.
        /// </summary>
        None = 0x00000000,

        #region MODEL DEFINITIONS

        /// <summary>
        /// The EXPLICIT_CODES entries duplicate other values. EXPLICIT_CODES, the two that follow
        /// it, None and SourceSemanticError all equal 0, so Enum.ToString on 0 may return any of
        /// these names.
        /// </summary>
        EXPLICIT_CODES                                  = 0,
        CAT_SOURCE_DEFINITION_MASK                      = 0xC0000000,
        SourceSemanticError                             = 0x00000000,
        SourceParserError                               = 0x10000000,
        SourceLexerError                                = 0x20000000,
        /// <summary>
        /// Masking extracts the where-category. For example, ImportedNamespaceNotFound is
        /// 0x0500000A, and 0x0500000A &amp; 0x03F00000 gives 0x01000000, which is CategoryOther.
        /// </summary>
        CAT_WHERE_DEFINITION_MASK                       = 0x03F00000,
        CategoryMemberDefinition                        = 0x00100000,
        CategoryExpression                              = 0x00200000,
        /// <summary>
        /// CategoryCall includes the CategoryExpression bit, and CategoryOper includes both.
        /// CategoryInitializer is the MemberDefinition and Expression bits together. A bare (code
        /// &amp; CategoryExpression) != 0 test therefore also matches call, operator and
        /// initializer codes; only equality on the masked where-field tells them apart.
        /// </summary>
        CategoryCall                                    = 0x00600000,
        CategoryOper                                    = 0x00E00000,
        CategoryInitializer                             = 0x00300000,
        CategoryOther                                   = 0x01000000,
        CAT_WHAT_DEFINITION_MASK                        = 0x0F000000,
        NameNotFound                                    = 0x04000000,
        NameCollision                                   = 0x08000000,
        TypecastNotFound                                = 0x0C000000,
        TypeInferenceFailed                             = 0x10000000,
        DependencyCycle                                 = 0x14000000,
        NotImplemented                                  = 0x18000000,

        EXPLICIT_CODES_TYPE                             = 0,
        /// <summary>
        /// Worked value: 0x14000000 | 0x00100000 | 1 = 0x14100001.
        /// </summary>
        TypeDependencyCycle                             = DependencyCycle | CategoryMemberDefinition | 1,
        TypeStructureConstraintBreach                   = CategoryMemberDefinition | 2,
        TypeReferencedTypeNotFound                      = NameNotFound | CategoryMemberDefinition | 3,

        EXPLICIT_CODES_STRUCTURE                        = 0,
        ImportedNamespaceNotFound                       = NameNotFound | CategoryOther | 10,
        ImportedNamespaceAlreadyImported                = CategoryOther | 11,
        MemberCollision                                 = NameCollision | CategoryMemberDefinition | 12,

        EXPLICIT_CODES_DEFINITION                       = 4,
        CallableStructureError                          = CategoryMemberDefinition | 0x10,
        VariableTypeInvalid                             = CategoryMemberDefinition | 0x20,
        VariableKindInvalid                             = CategoryMemberDefinition | 0x30,
        VariableModifiersInvalid                        = CategoryMemberDefinition | 0x40,
        VariableModifiersSuperfluous                    = CategoryMemberDefinition | 0x50,
        /// <summary>
        /// Combines a where-category, a what-kind and a low number: 0x00100000 | 0x18000000 | 0x60
        /// = 0x18100060.
        /// </summary>
        VariableModifiersNotImplemented                 = CategoryMemberDefinition | NotImplemented | 0x60,

        InitializerInvalid                              = CategoryInitializer | 0x80,
        InitializerFieldNotFound                        = CategoryInitializer | NameNotFound | 0x90,
        /// <summary>
        /// References ExpressionTypecastNotFound, which is declared further down; C# allows this in
        /// enum initializers. That member is 0x0C206000, so the result is 0x0C306000 | 0xA0 =
        /// 0x0C3060A0. It therefore also carries the expression code's 0x6000 low bits.
        /// </summary>
        InitializerTypecastNotFound                     = CategoryInitializer | ExpressionTypecastNotFound | 0xA0,

        EXPLICIT_CODES_CONSTANTS                        = 8,
        /// <summary>
        /// ConstantValueOverflow and ConstantEvaluationError carry no category bits, so their
        /// masked where-field is 0.
        /// </summary>
        ConstantValueOverflow                           = 0x100,
        ConstantTypeInferenceFailed                     = TypeInferenceFailed | 0x200,
        ConstantEvaluationError                         = 0x300,

        EXPLICIT_CODES_CALL                             = 8,
        CallTooMuchParameters                           = CategoryCall | 0x400,
        CallTooFewParameters                            = CategoryCall | 0x500,
        CallArgumentInvalid                             = CategoryCall | 0xC00,
        /// <summary>
        /// Differs from CallArgumentInvalid only by the TypecastNotFound bits: 0x0C600C00 versus
        /// 0x00600C00.
        /// </summary>
        CallArgumentTypecastNotFound                    = CategoryCall | TypecastNotFound | 0xC00,
        CallArgumentGenericMismatch                     = CategoryCall | 0xD00,
        CallConventionMixed                             = CategoryCall | 0x600,
        CallParameterNotFound                           = CategoryCall | NameNotFound | 0x700,
        CallSyntaxError                                 = CategoryCall | 0x800,
        CallOutputOperatorInvalid                       = CategoryCall | 0x900,
        CallParameterTypeInferenceFailed                = CategoryCall | TypeInferenceFailed | 0xA00,
        CallResultTypeInferenceFailed                   = CategoryCall | TypeInferenceFailed | 0xB00,

        EXPLICIT_CODES_OPER                             = 12,
        /// <summary>
        /// Low numbers are reused across categories. This member is 0x00E01000, while
        /// BuiltinNotImplemented is 0x19001000, so codes stay distinct only through their upper
        /// fields.
        /// </summary>
        OperatorCallNotImplemented                      = CategoryOper | 0x1000,
        OperatorFieldAccNotImplemented                  = CategoryOper | 0x2000,
        OperatorFieldAccFieldNotFound                   = CategoryOper | NameNotFound | 0x3000,
        OperatorAssignmentLvalueInvalid                 = CategoryOper | 0x4000,
        OperatorReferenceAssignmentRvalueInvalid        = CategoryOper | CategoryExpression | 0x5000,

        EXPLICIT_CODES_EXPR                             = 12,
        ExpressionTypecastNotFound                      = CategoryExpression | TypecastNotFound | 0x6000,
        ObjectNotFound                                  = CategoryExpression | NameNotFound | 0x7000,
        AmbiguousExpression                             = CategoryExpression | 0x8000,
        InvalidExpression                               = CategoryExpression | 0x9000,
        ThisIsNotPresent                                = CategoryExpression | NameNotFound | 0xA000,
        SuperIsNotPresent                               = CategoryExpression | NameNotFound | 0xB000,
        AccessNotAllowed                                = CategoryExpression | 0xC000,

        EXPLICIT_CODES_CTRL                             = 12,
        IfElseConditionInvalid                          = CategoryExpression | 0xD000,
        CaseControlVariableInvalid                      = CategoryExpression | 0xE000,
        CaseIndexValueInvalid                           = CategoryExpression | 0xF000,
        /// <summary>
        /// Expression low numbers continue past 0xF000 into bit 16. This gives 0x00210000, which
        /// still stays below the where-field.
        /// </summary>
        ForControlVariableInvalid                       = CategoryExpression | 0x10000,
        ForInitializerInvalid                           = CategoryExpression | 0x11000,
        WhileControlExpressionInvalid                   = CategoryExpression | 0x12000,
        RepeatControlExpressionInvalid                  = CategoryExpression | 0x13000,
        ExitNotInLoop                                   = CategoryExpression | 0x14000,
        ForStepExcpressionInvalid                       = CategoryExpression | 0x15000,

        BuiltinNotImplemented                           = NotImplemented | CategoryOther | 0x1000,
        SasmDoesNotSupport                              = NotImplemented | CategoryOther | 0x2000,

        #endregion

        #region COMMON ERRORS DEFINITION

        /// <summary>
        /// GeneralSyntaxError equals SourceParserError and TypeInferenceFailed (0x10000000), and
        /// GeneralLexerError equals SourceLexerError (0x20000000). Two such names cannot both
        /// appear as case labels in one switch, because the compiler rejects duplicate case values.
        /// </summary>
        GeneralSyntaxError                              = 0x10000000,
        GeneralLexerError                               = 0x20000000,

        #endregion
    }

    /// <summary>
    /// Severity of the compiler message represented as enumeration.
    /// </summary>
    public enum CompilerMessageImportance
    {
        /// <summary>
        /// Warning message.
        /// </summary>
        Warning,

        /// <summary>
        /// Error message.
        /// </summary>
        Error
    }
}
