/*
 * An action filter with no members of its own, so it keeps ActionFilterAttribute's pass-through
 * behaviour.
 */
using RALROVO.Core.Rest.RemoteData;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace RALROVO.Core.Rest.Validation
{
    public class ValidateModelAttribute : ActionFilterAttribute
    {
    }
}
