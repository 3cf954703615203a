/*
 * Base classes for request and response objects. Every hook here is virtual with an empty body, so
 * a derived input overrides only the logging, validator registration or validation it needs, and
 * an output overrides only logging.
 */
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class BaseInput : IRalrovoValidatable, ILogScopeItems
    {
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }
        #region Implementation of IRalrovoValidatable

        public virtual void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        public virtual void Validate(RalrovoValidationContext ctx)
        {
        }

        #endregion
    }


    public class BaseOutput : ILogScopeItems
    {
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }
    }


}
