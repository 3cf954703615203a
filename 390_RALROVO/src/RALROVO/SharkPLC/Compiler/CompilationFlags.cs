using System;

namespace RALROVO.SharkPLC.Compiler
{
    /// <summary>
    /// Compilation control flags.
    /// </summary>
    [Flags]
    public enum CompilationFlags
    {
        /// <summary>
        /// Compilation starting point is determined by context.
        /// </summary>
        None = 0, 
        /// <summary>
        /// Indicates the compilation should only processed changes.
        /// Unchanged sources are reused.
        /// </summary>
        ProcessOnlyChanged = 0x00000004,
        /// <summary>
        /// The flag the ST editor's completion (337) recompiles with; no phase reads it, it grants nothing.
        /// </summary>
        DoNotAddCheckedGM = 0x00000008
    }

    /// <summary>
    /// Compilation phases.
    /// </summary>
    [Flags]
    public enum CompilationPhases
    {
        /// <summary>
        /// Nothing to do.
        /// </summary>
        None = 0,
        /// <summary>
        /// Compile sources.
        /// </summary>
        Parse = 0x00000001,
        /// <summary>
        /// Introduce declarations.
        /// </summary>
        Declarations = 0x00000002,
        /// <summary>
        /// Compile source contents.
        /// </summary>
        Analysis = 0x00000004,
        /// <summary>
        /// Perform configuration.
        /// </summary>
        IF = 0x00000008,
        /// <summary>
        /// Generate code.
        /// </summary>
        Generate = 0x00000010,
        /// <summary>
        /// Perform dependency analysis.
        /// </summary>
        DependencyAnalysis = 0x00000020,
        /// <summary>
        /// Check reusability of model nodes.
        /// </summary>
        ReuseCheck = 0x00000040,

        /// <summary>
        /// Upto parsing phase.
        /// </summary>
        UptoParse = Parse,
        /// <summary>
        /// Upto declarations processing phase.
        /// </summary>
        UptoDeclarations = Parse | Declarations,
        /// <summary>
        /// Upto analysis phase.
        /// </summary>
        UptoAnalysis = Parse | Declarations | DependencyAnalysis | Analysis,
        /// <summary>
        /// Upto interface definition phase.
        /// </summary>
        UptoIF = Parse | Declarations | DependencyAnalysis | Analysis | IF,
        /// <summary>
        /// Upto compilation phase.
        /// </summary>
        UptoGenerate = Parse | Declarations | DependencyAnalysis | Analysis | IF | Generate,
        /// <summary>
        /// From declarations processing phase.
        /// </summary>
        FromDeclarations = Declarations | DependencyAnalysis | Analysis | IF | Generate,
        /// <summary>
        /// From analysis phase.
        /// </summary>
        FromAnalysis = DependencyAnalysis | Analysis | IF | Generate,
        /// <summary>
        /// From interface definition phase.
        /// </summary>
        FromIF = IF | Generate,
        /// <summary>
        /// Perform all phases.
        /// </summary>
        All = Parse | Declarations | DependencyAnalysis | Analysis | IF | Generate
    }
}
