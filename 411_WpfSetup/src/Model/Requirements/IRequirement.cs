/*
 * Contract for a requirement check that sets its Result, note and hint.
 */
namespace WpfSetup.Model.Requirements
{
    public interface IRequirement
    {
        string Name { get; }

        RequirementResult Result { get; set; }

        string Note { get; set; }

        string Hint { get; set; }

        void Check();
    }
}
