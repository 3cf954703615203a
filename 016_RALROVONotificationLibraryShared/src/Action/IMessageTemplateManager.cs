using System;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using RALROVO.NotificationLibrary.Shared.Event;

namespace RALROVO.NotificationLibrary.Shared.Action
{
    /// <summary>
    /// Registry of message templates by Guid.
    /// </summary>
    public interface IMessageTemplateManager
    {
        /// <summary>
        /// Must be called before any template is registered.
        /// </summary>
        void Initialize(ILoggerFactory loggerFactory, Tuple<IAudit, string>  auditWithCategory);
        /// <summary>
        /// Method GetMessagaTemplate of this manager must be always called with actionMessageResolver null, because it should not have access to any instance associated with ctxData context
        /// </summary>
        Result RegisterTemplate(Guid id, String template,IActionMessageResolver actionMessageResolver);
        /// <summary>
        /// Removes the template registered under id.
        /// </summary>
        void DeregisterTemplate(Guid id);
        /// <summary>
        /// Method GetMessagaTemplate of this manager must be always called with actionMessageResolver null, because it should not have access to any instance associated with ctxData context
        /// </summary>
        string GetTmpleate(Guid id);
    }
}
