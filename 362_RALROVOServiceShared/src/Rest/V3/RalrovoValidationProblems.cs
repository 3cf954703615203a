/*
 * Bundles validation problems and error messages; AnyProblem reports true when either list holds
 * entries, and a null list counts as empty.
 */
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Validation problems and errors collected during validation
    /// </summary>
    public class RalrovoValidationProblems
    {
        public List<string> Errors { get; }

        public List<ModelItemValidationProblem> Problems { get; }

        public RalrovoValidationProblems(List<ModelItemValidationProblem> problems, List<string> errors)
        {
            Errors = errors;
            Problems = problems;
        }

        public bool AnyProblem()
        {
            // For example, two null lists or two empty lists give false.
            return Problems?.Count > 0 || Errors?.Count > 0;
        }
    }
}
