using System;
using System.Linq;
using RALROVO.SharkPLC.Compiler;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class CompilerTests
    {
        // The units are compiled as 340's BuildTask compiles a project: Compiler.Compile with the
        // build's parameters (all phases) and the project's module name; the sasm is the results' Gold,
        // as the deploy writes it out.
        private static CompilationResults Build(string st, out string sasm)
        {
            var pars = new CompilationParameters { DesiredPhases = CompilationPhases.All, ModuleName = "Main" };
            CompilationResults results = Compiler.Compile(pars, new CompilationUnit("counter.st", st));
            sasm = string.Concat(results.Gold);
            return results;
        }

        private static string Lines(params string[] lines) => string.Join(Environment.NewLine + "\t", lines);

        // A program with variables, assignments, IF, WHILE and a function-block call compiles
        // to sasm; the lines are the generators' own (a store, the operators in precedence order, the
        // loop's test, the block's call, the duration literal's value).
        [Fact]
        public void StProgramCompilesToSasm()
        {
            const string st =
                "FUNCTION_BLOCK Tick\n" +
                "VAR_INPUT enable : BOOL; END_VAR\n" +
                "VAR_OUTPUT count : INT; END_VAR\n" +
                "  IF enable THEN count := count + 1; END_IF;\n" +
                "END_FUNCTION_BLOCK\n" +
                "PROGRAM Counter\n" +
                "VAR\n" +
                "  n : INT := 5;\n" +
                "  done : BOOL;\n" +
                "  period : TIME := T#1h30ms;\n" +
                "  tick : Tick;\n" +
                "END_VAR\n" +
                "  n := n + n * 2;\n" +
                "  IF n > 10 OR done AND NOT done THEN n := 0; END_IF;\n" +
                "  WHILE n < 3 DO n := n + 1; END_WHILE;\n" +
                "  tick(enable := done, count => n);\n" +
                "END_PROGRAM\n";

            CompilationResults results = Build(st, out string sasm);

            Assert.Equal(0, results.ErrorCount);
            Assert.Contains("prog $Main$.$Counter$", sasm);
            Assert.Contains(Lines("LA address($Main$.$Counter$.$n$)", "RDSW", "LA address($Main$.$Counter$.$n$)", "RDSW",
                "LSW 2", "MUL", "ADD", "LA address($Main$.$Counter$.$n$)", "WRSW"), sasm);
            Assert.Contains(Lines("LSW 10", "TGT", "LA address($Main$.$Counter$.$done$)", "RDUB", "TNZ",
                "LA address($Main$.$Counter$.$done$)", "RDUB", "TNZ", "NOT", "LUD 1", "AND", "AND", "OR", "JZ"), sasm);
            Assert.Contains(Lines("LSW 3", "TLT", "JZ"), sasm);
            Assert.Contains(Lines("LUD offset($Main$.$Tick$.$enable$)", "ADD", "WRUB", "DUP", "LA address($Main$.$Tick$.$main$.this)",
                "WRA", "CALL address($Main$.$Tick$.$main$)"), sasm);
            Assert.Contains("var $Main$.$Counter$.$period$: $base$.$time$ =36000300000", sasm);
        }

        // An undeclared name and a type mismatch are reported with their lines, and no sasm is
        // written.
        [Fact]
        public void UndeclaredNameAndTypeMismatchAreReported()
        {
            const string st = "PROGRAM Counter\nVAR n : INT; b : BOOL; END_VAR\n  n := missing + 1;\n  b := n;\nEND_PROGRAM\n";

            CompilationResults results = Build(st, out string sasm);

            var messages = results.Messages.Select(m => (m.Line, results.GetMessageBody(m))).ToList();
            Assert.Contains(messages, m => m.Item1 == 3 && m.Item2.StartsWith("cannot find missing"));
            Assert.Contains(messages, m => m.Item1 == 4 && m.Item2 == "can't implicitly cast from 'int' to 'bool'");
            Assert.Equal(2, results.ErrorCount);
            Assert.Equal(string.Empty, sasm);
        }

        // A malformed literal is the lexer's error, with its line.
        [Fact]
        public void MalformedLiteralIsTheLexersError()
        {
            const string st = "PROGRAM Counter\nVAR t : TIME; END_VAR\n  t := T#5;\nEND_PROGRAM\n";

            CompilationResults results = Build(st, out string sasm);

            var error = Assert.IsType<LexerError>(Assert.Single(results.Messages));
            Assert.Equal(3, error.Line);
            Assert.Contains("time has to be specified in format", results.GetMessageBody(error));
            Assert.Equal(string.Empty, sasm);
        }

        // The parser's loop decisions go on at each operator they take (XOR, MOD and '/', index and
        // field access), and the number literals are read whole (1.5, 2.5e1: folded to 37.5).
        [Fact]
        public void LoopDecisionsAndNumberLiteralsTakeEachOperator()
        {
            const string st =
                "TYPE Pair : STRUCT x : DINT; y : DINT; END_STRUCT END_TYPE\n" +
                "PROGRAM P\n" +
                "VAR a : ARRAY[1..2] OF DWORD; w : DWORD; p : Pair; r : REAL; END_VAR\n" +
                "  a[2] := w XOR 16#FF;\n" +
                "  p.x := p.y MOD 7 / 2;\n" +
                "  r := 1.5 * 2.5e1;\n" +
                "END_PROGRAM\n";

            CompilationResults results = Build(st, out string sasm);

            Assert.Equal(0, results.ErrorCount);
            Assert.Contains(Lines("LUD 255", "XOR", "LA address($Main$.$P$.$a$)", "LSD (2 - (1)) * sizeof($base$.$dword$)", "ADD", "WRUD"), sasm);
            Assert.Contains(Lines("LUD offset($Main$.$Pair$.$y$)", "ADD", "RDSD", "LSD 7", "MOD", "LSD 2", "DIV"), sasm);
            Assert.Contains(Lines("LF 37.5", "LA address($Main$.$P$.$r$)", "WRF"), sasm);
        }

        // The deploy's transforms are units without ids (340's RecompileCode): each is a unit of its own, so a
        // program in the second sees a function of the first and both are compiled.
        [Fact]
        public void UnitsWithoutIdsAreCompiledEach()
        {
            CompilationResults results = Compiler.Compile("Main", new[] {
                new CompilationUnit("0", "FUNCTION Twice : INT\nVAR_INPUT x : INT; END_VAR\n  Twice := x * 2;\nEND_FUNCTION\n"),
                new CompilationUnit("1", "PROGRAM P\nVAR n : INT; END_VAR\n  n := Twice(n);\nEND_PROGRAM\n") });

            Assert.Equal(0, results.ErrorCount);
            string sasm = string.Concat(results.Gold);
            Assert.Contains("prog $Main$.$P$", sasm);
            Assert.Contains("$Main$.$Twice$", sasm);
        }

        // ROL of a BYTE: the bits rotated past bit 7 come back from bit 8, not from bit 24.
        [Fact]
        public void RolOfAByteBringsTheHighBitsBackLow()
        {
            Build("PROGRAM P\nVAR b : BYTE; END_VAR\n  b := ROL(b, 1);\nEND_PROGRAM\n", out string sasm);

            Assert.Contains(Lines("ROL", "DUP", "LUB 8", "SHR", "OR"), sasm);
        }

        // Two enumerations with other values are other types: one is not assigned to the other.
        [Fact]
        public void EnumerationsOfOtherValuesDoNotConvert()
        {
            CompilationResults results = Build("TYPE A : (r, g); END_TYPE\nTYPE B : (u, v); END_TYPE\n" +
                "PROGRAM P\nVAR a : A; b : B; END_VAR\n  a := b;\nEND_PROGRAM\n", out _);

            Assert.Equal("can't implicitly cast from 'B' to 'A'", results.GetMessageBody(Assert.Single(results.Messages)));
        }

        // $L in a string is a line feed (as $N), not a NUL.
        [Fact]
        public void LineFeedEscapeGivesALineFeed()
        {
            Build("PROGRAM P\nVAR s : STRING; END_VAR\n  s := 'a$lb';\nEND_PROGRAM\n", out string sasm);

            Assert.Contains("= \"a\\nb\"", sasm);
        }

        // A date and time keeps the milliseconds its seconds' fraction names (12.29 s: 290 ms).
        [Fact]
        public void DateAndTimeKeepsTheMillisecondsOfItsSeconds()
        {
            Build("PROGRAM P\nVAR d : DT := DT#2020-01-01-00:00:12.29; END_VAR\n  d := d;\nEND_PROGRAM\n", out string sasm);

            Assert.Contains("=637134336122900000", sasm);
        }

        // A literal beyond REAL's range is an LREAL (ABS takes it as it is), not a REAL's infinity.
        [Fact]
        public void LiteralBeyondRealIsLoadedAsLreal()
        {
            Build("PROGRAM P\nVAR x : LREAL; END_VAR\n  x := ABS(1.0E300);\nEND_PROGRAM\n", out string sasm);

            Assert.Contains(Lines("LL 1E+300", "ABS", "LA address($Main$.$P$.$x$)", "WRL"), sasm);
        }
    }
}
