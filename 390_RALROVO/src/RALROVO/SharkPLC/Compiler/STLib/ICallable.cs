namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Represents callable behavioral codepoint.
    /// </summary>
    public interface ICallable
    {
        /// <summary>
        /// Definition prototype.
        /// </summary>
        FunctionPrototype Prototype { get; }
    }
}
