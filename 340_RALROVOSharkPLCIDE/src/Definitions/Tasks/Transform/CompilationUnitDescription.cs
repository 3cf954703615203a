/*
 * Holds two plain data types. CompilationUnitDescription groups a code unit item with its
 * document, name, two compilation units and a second-pass flag, and EvalPregenerateResults records
 * whether another pass is needed.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Interface;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class CompilationUnitDescription
    {
        public Item codeunit;
        public IDocument document;
        public string codeunitname;
        public CompilationUnit originalCompunit;
        public CompilationUnit compunit;
        public bool Need2ndPass;
    }

    public class EvalPregenerateResults
    {
        #region Proprietes

        public bool Need2ndPass = false;
		/// <summary>
		/// Has no state of its own and is true exactly when Need2ndPass is set.
		/// </summary>
		public bool SkipErrorReports => Need2ndPass;

		#endregion
    }
}
