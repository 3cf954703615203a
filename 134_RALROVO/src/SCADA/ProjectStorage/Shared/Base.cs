/*
 * Base classes for project-storage inputs and outputs. They give empty virtual hooks for
 * validation and log scope items, so subclasses override only the hooks they need and call base
 * first, as the delete types do.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class BaseInput : IRalrovoValidatable, ILogScopeItems
    {
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }

        public virtual void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        public virtual void Validate(RalrovoValidationContext ctx)
        {
        }
    }

    public class BaseOutput : ILogScopeItems
    {
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }
    }
}
