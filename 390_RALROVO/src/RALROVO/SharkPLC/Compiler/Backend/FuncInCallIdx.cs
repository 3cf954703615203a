namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// Argument indexes of a built-in function call: 0 and 1 are the ENO and EN slots
    /// (GenConditionalEval, PushArgumentsSkipEnEno), so the first real argument is index 2.
    /// Written from its callers: the class never came.
    /// </summary>
    internal static class FuncInCallIdx
    {
        public const int _1st = 2;
        public const int _2nd = 3;
        public const int _3rd = 4;
    }
}
