using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
// The older ANTLR 3 C# runtime's name for the default token channel, which one lexer part still
// uses; the 3.5 runtime calls it TokenChannels.Default.
public partial class STgrammarLexer : Lexer
{
    private const int DEFAULT_TOKEN_CHANNEL = TokenChannels.Default;

    // The generated per-decision flags read only by DebugEnterDecision, which the runtime compiles
    // in under ANTLR_DEBUG alone; the grammar that fills them never shipped.
    private static readonly bool[] decisionCanBacktrack = new bool[0];
}
}
