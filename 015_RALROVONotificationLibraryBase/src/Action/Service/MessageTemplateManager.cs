/*
 * Keeps message templates in a process-wide registry keyed by Guid, reached through the single
 * instance that GetInstance returns. A template is first validated by the caller's resolver, then
 * added or replaced under a write lock; lookups take a read lock so several readers can run at
 * once. Initialize attaches logging and auditing, and until it is called, or when it gets null
 * sinks, those calls are skipped.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Common;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.NotificationLibrary.Base.Action.Service {
    public class MessageTemplateManager : IMessageTemplateManager {
        static private Object m_InstanceLock = new Object();
        /// <summary>
        /// Created eagerly when the type is first used, so GetInstance needs no locking.
        /// </summary>
        static private IMessageTemplateManager m_Instance = new MessageTemplateManager();

        private ReaderWriterLockSlim m_TemplatesLock;
        private Dictionary<Guid, string> m_Templates;

        private MessageTemplateManager() {
            m_TemplatesLock = new ReaderWriterLockSlim();
            m_Templates = new Dictionary<Guid, string>();
        }
        static public IMessageTemplateManager GetInstance() {
            return m_Instance;
        }

        private ILogger m_Logger;
        private IAudit m_Audit;
        private string auditCategory;
        /// <summary>
        /// auditWithCategory itself must not be null because Item1 and Item2 are read directly; a
        /// null loggerFactory or a null audit only turns that output off.
        /// </summary>
        public void Initialize(ILoggerFactory loggerFactory, Tuple<IAudit,string> auditWithCategory) {
            this.m_Logger = loggerFactory?.CreateLogger<MessageTemplateManager>();
            this.m_Audit = auditWithCategory.Item1;
            this.auditCategory = auditWithCategory.Item2;
        }

        public Result RegisterTemplate(Guid id, string template, IActionMessageResolver actionMessageResolver) {
            string errMsg = string.Empty;
            bool validationRes = false;
            // A null or empty template fails with InvalidArgument without calling the resolver;
            // otherwise the resolver's verdict and error text decide, and none of this runs under
            // the lock.
            if (string.IsNullOrEmpty(template)) { 
                errMsg = $"Template id={id} to register is empty";
            } else {
                validationRes = actionMessageResolver.ValidateMessageToResolve(template, out errMsg);
            }
            if (!validationRes) {
                return new Result((ResultCodeType)ResultCode.InvalidArgument, errMsg);
            }

            m_TemplatesLock.EnterWriteLock();
            try {
                string message = null;
                // Registering an id that already exists overwrites its template, so a second call
                // with the same Guid logs "Template replaced" instead of failing.
                if (m_Templates.ContainsKey(id)) {
                    m_Templates[id] = template;
                    message = $"Template replaced: {id}";
                } else {
                    m_Templates.Add(id, template);
                    message = $"Template added: {id}";
                }
                this.m_Logger?.LogInformation(message);
                this.m_Audit?.WriteAudit(new AuditRecord(auditCategory, message));
            } finally {
                m_TemplatesLock.ExitWriteLock();
            }
            return new Result((ResultCodeType)ResultCode.Success);
        }

        public void DeregisterTemplate(Guid id) {
            m_TemplatesLock.EnterWriteLock();
            try {
                // Removing an unknown id is not an error: it only logs a warning and writes no
                // audit record.
                if (m_Templates.ContainsKey(id)) {
                    m_Templates.Remove(id);
                    var message = $"Template removed: {id}";
                    this.m_Logger?.LogInformation(message);
                    this.m_Audit?.WriteAudit(new AuditRecord(auditCategory, message));
                }
                else {
                    this.m_Logger?.LogWarning($"Template does not exist: {id}");
                }
            } finally {
                m_TemplatesLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null, not an exception, for an unregistered id, so callers must check the
        /// result.
        /// </summary>
        public string GetTmpleate(Guid id) {
            m_TemplatesLock.EnterReadLock();
            try {
                if (m_Templates.ContainsKey(id)) {
                    return m_Templates[id];
                }
                this.m_Logger?.LogWarning($"Template does not exist: {id}");
                return null;
            } finally {
                m_TemplatesLock.ExitReadLock();
            }
        }
    }
}
