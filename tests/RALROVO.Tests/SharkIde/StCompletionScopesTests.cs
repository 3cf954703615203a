using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// ST editing with completion (337): on a key the editor's completion source (KeywordsAndWordsCompletion)
    /// recompiles the code unit into its project's build results (Compiler.Recompile, with the parameters it passes),
    /// takes the innermost node at the caret (StDocument.FindNodeByOffset) and lists the members of the scopes that
    /// node sees (GetIntroducingScopes: in code the program's block and namespaces, after "x." the type of x). The
    /// source itself is WPF (its window and images; StDocument's text is bound to the WPF dispatcher and its statics
    /// to the IDE's container), which Mono lacks: this is its compiler half, on the same calls.
    /// </summary>
    public class StCompletionScopesTests
    {
        const string Program =
            "FUNCTION_BLOCK Tick\n" +
            "VAR_INPUT enable : BOOL; END_VAR\n" +
            "VAR_OUTPUT count : INT; END_VAR\n" +
            "  IF enable THEN count := count + 1; END_IF;\n" +
            "END_FUNCTION_BLOCK\n" +
            "PROGRAM Counter\n" +
            "VAR\n" +
            "  speed : INT;\n" +
            "  running : BOOL;\n" +
            "  tick : Tick;\n" +
            "END_VAR\n" +
            "  speed := 1;\n" +
            "END_PROGRAM\n";

        [Fact]
        public void TypingInTheProgram_ListsItsVariables_AndAfterTheInstancesDot_TheBlocksMembers()
        {
            // the project's build, then "tick." typed on a new line: the unit recompiled with its text and id
            var build = Compiler.Compile(new CompilationParameters { DesiredPhases = CompilationPhases.All, ModuleName = "Main" }, new CompilationUnit("counter.st", Program, "unit"));
            Assert.Equal(0, build.ErrorCount);
            string typed = Program.Replace("  speed := 1;\n", "  speed := 1;\n  tick.\n");
            var unit = new CompilationUnit("counter.st", typed, "unit");
            Compiler.Recompile(new CompilationParameters { DesiredPhases = CompilationPhases.All, ModuleName = "Main", Flags = CompilationFlags.DoNotAddCheckedGM }, build, unit);

            // in the program's code (at "speed"): its variables and the function block instance first, then the namespaces'
            var inCode = Scopes(unit.AstRoot, typed.IndexOf("speed := 1"));
            Assert.IsType<SharkPLC.Compiler.STLib.Program>(inCode[0]);
            Assert.Equal(new[] { "speed", "running", "tick" }, Names(inCode[0]));
            Assert.Contains("Tick", inCode.Skip(1).SelectMany(Names));

            // at the dot after the instance: the members of its function block
            var afterDot = Scopes(unit.AstRoot, typed.IndexOf("tick.") + 4);
            Assert.IsType<FunctionBlockType>(Assert.Single(afterDot));
            Assert.Contains("enable", Names(afterDot[0]));
            Assert.Contains("count", Names(afterDot[0]));
        }

        static LibraryElement[] Scopes(STNode root, int offset) => Innermost(root, offset).GetIntroducingScopes().ToArray();

        static string[] Names(LibraryElement scope) => scope.Children.Select(c => c.NameIdentifier.Value).ToArray();

        // the innermost node whose text holds the offset, as StDocument.FindNodeByOffset walks the tree
        static STNode Innermost(STNode node, int offset)
        {
            if (node.StartOffset >= 0 && (node.StartOffset > offset || node.EndOffset < offset))
                return null;
            return node.Children.Select(child => Innermost(child, offset)).FirstOrDefault(found => found != null) ?? node;
        }
    }
}
