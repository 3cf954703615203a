namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
    // The evaluator that maps a value to a state's text (ValueStateEvaluator,
    // MaskStateEvaluator; StateEvaluatorFactory.Create gives one), as its implementers declare it.
    /// <summary>
    /// Writes the text of the state the evaluated value falls in into a TTarget.
    /// </summary>
    public interface IStateEvaluator<TTarget, TType> : INumericEvaluator<TTarget, TType>
    {
    }
}
