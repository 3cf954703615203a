/*
 * Holds a setter delegate that writes a TType value onto a TTarget, and it can be disposed.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
    public interface INumericEvaluator<TTarget, TType>: IDisposable
    {
        public Action<TTarget, TType> Setter { get; }
    }
}
