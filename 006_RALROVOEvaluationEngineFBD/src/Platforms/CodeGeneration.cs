/*
 * Selects which code kind is generated: initialization or evaluation code.
 */
namespace RALROVO.EvaluationEngine.FBD.Platforms
{
    public enum CodeGeneration
    {
        InitializationCode,
        EvaluationCode
    };

}
