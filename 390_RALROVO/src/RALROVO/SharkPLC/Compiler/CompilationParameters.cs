using RALROVO.SharkPLC.Compiler.Backend;
using System;

namespace RALROVO.SharkPLC.Compiler
{
    /// <summary>
    /// Parameters for compilation.
    /// </summary>
    public sealed class CompilationParameters
    {
        /// <summary>
        /// Gets or sets a flags to indicate various options for the compilation
        /// </summary>
        public CompilationFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the steps we wish to perform.
        /// </summary>
        public CompilationPhases DesiredPhases { get; set; }

        /// <summary>
        /// Gets or sets the steps we wish to immediately exclude.
        /// </summary>
        public CompilationPhases ExcludedPhases { get; set; }

        /// <summary>
        /// Gets or sets the tables to search when the requested type cannot be found
        /// in the current module type.
        /// </summary>
        public SymbolTable[] SearchTables { get; set; }

        /// <summary>
        /// Gets or sets the name of the module we build. If null, then the module name 
        /// is derived from the name of the source input. If that name is absent, uses
        /// the name of the single source file if there is one. Otherwise synthesizes a
        /// module name.
        /// </summary>
        public String ModuleName { get; set; }

        /// <summary>
        /// Returns true iff the compiler will perform analysis.
        /// </summary>
        public bool PerformAnalysis
        {
            get
            {
                // A phase runs only when it is desired and not excluded; exclusion takes
                // precedence.
                return DesiredPhases.HasFlag(CompilationPhases.Analysis) && !ExcludedPhases.HasFlag(CompilationPhases.Analysis);
            }
        }

        /// <summary>
        /// Returns true iff the compiler will perform parsing (the majority of the translation itself).
        /// </summary>
		public bool PerformParsing { 
			get {
				return DesiredPhases.HasFlag (CompilationPhases.Parse) && !ExcludedPhases.HasFlag (CompilationPhases.Parse);
			}
		}

        /// <summary>
        /// True iff enum literals and DUTS are processed.
        /// </summary>
		public bool PerformDeclarations { 
			get {
				return DesiredPhases.HasFlag (CompilationPhases.Declarations) && !ExcludedPhases.HasFlag (CompilationPhases.Declarations);
			}
		}
		
        /// <summary>
        /// True iff the compiler will generate SAS code.
        /// </summary>
        public bool PerformSasmGeneration { 
			get {
				return DesiredPhases.HasFlag (CompilationPhases.Generate) && !ExcludedPhases.HasFlag (CompilationPhases.Generate);
			}
		}
	    /// <summary>
	    /// Same rule as the other phases, applied to CompilationPhases.IF.
	    /// </summary>
	    public bool PerformIF
	    {
	        get
	        {
	            return DesiredPhases.HasFlag(CompilationPhases.IF) && !ExcludedPhases.HasFlag(CompilationPhases.IF);
	        }
	    }

        /// <summary>
        /// True iff the compiler will perform dependency analysis, like for determining ls_callchain in CompiledModule
        /// </summary>
        public bool PerformDependencyAnalysis
        {
          get
          {
            return DesiredPhases.HasFlag(CompilationPhases.DependencyAnalysis) && !ExcludedPhases.HasFlag(CompilationPhases.DependencyAnalysis);
          }
        }

        /// <summary>
        /// Unlike the other phases, ExcludedPhases is not checked here, so reuse checking runs
        /// whenever it is desired.
        /// </summary>
        public bool PerformReuseCheck
        {
          get
          {
            return DesiredPhases.HasFlag(CompilationPhases.ReuseCheck);
          }
        }

        public CompilationParameters()
        {
            // By default every phase up to code generation is desired and none is excluded.
            DesiredPhases = CompilationPhases.UptoGenerate;
        }
    }
}
