namespace RALROVO.EvaluationEngine.FBD.Platforms
{
    /// <summary>
    /// This interface is to be implemented by every code generator that wants to work
    /// with a platform code generator on C# level.
    /// </summary>
    public interface ICodeGenerator
    {
        /// <summary>
        /// Called once before any group or expression callbacks; GenerationDone is called at the
        /// end.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Started and Ended calls come in matching, nested pairs.
        /// </summary>
        void GroupStarted(ExpressionGroup group);
        void GroupEnded(ExpressionGroup group);
        void ExpressionListStarted(ExpressionItemsList list);
        void ExpressionListEnded(ExpressionItemsList list);
        void ExpressionStarted(ExpressionItem expression);
        void ExpressionEnded(ExpressionItem expression);

        void GenerateInitializationCode(FunctionNode node);
        void GenerateEvaluationCode(FunctionNode node);
        void GenerationDone();
    }
}
