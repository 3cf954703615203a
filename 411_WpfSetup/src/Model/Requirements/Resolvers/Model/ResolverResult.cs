namespace WpfSetup.Model.Requirements.Resolvers.Model
{
    /// <summary>What a resolver found: the requirement's result and the hint shown with it.</summary>
    public class ResolverResult
    {
        public RequirementResult Result { get; set; }

        public string Hint { get; set; }
    }
}
