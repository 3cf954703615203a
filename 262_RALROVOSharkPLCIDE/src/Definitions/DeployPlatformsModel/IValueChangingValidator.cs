using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation;


namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Base type for text template validators.
    /// </summary>
    public interface IValueChangingValidator<TValue>
        : ITextTemplateMemoryValidator
    {
        //impl. detail:
        void UpdateValue(string valueKey, TValue oldValue, TValue newValue);
    }
}
