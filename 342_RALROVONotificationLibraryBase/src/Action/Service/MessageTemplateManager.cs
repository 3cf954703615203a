/*
 * Process-wide registry of message templates keyed by Guid, reached through GetInstance.
 * RegisterTemplate validates a template with the supplied resolver before storing it, either
 * adding a new entry or replacing an existing one. DeregisterTemplate removes an entry, and
 * GetTmpleate reads one, returning null for an unknown id. A ReaderWriterLockSlim lets lookups run
 * in parallel while writes get exclusive access. Initialize only stores the logger and the audit
 * object; until it is called, logging is skipped.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    public class MessageTemplateManager : IMessageTemplateManager
    {
        private static object m_InstanceLock = new object();
        /// <summary>
        /// Created once, when the class is first used, so GetInstance needs no locking.
        /// </summary>
        private static IMessageTemplateManager m_Instance = new MessageTemplateManager();

        private ReaderWriterLockSlim m_TemplatesLock;
        private Dictionary<Guid, String> m_Templates;

        private ILogger m_Logger;
        private IAudit m_Audit;

        private MessageTemplateManager()
        {
            m_TemplatesLock = new ReaderWriterLockSlim();
            m_Templates = new Dictionary<Guid, string>();
        }

        public static IMessageTemplateManager GetInstance()
        {
            return m_Instance;
        }

        public void Initialize(ILoggerFactory loggerFactory, IAudit audit)
        {
            // A null factory leaves the logger null, and every log call below is then skipped
            // through the null-conditional operator.
            m_Logger = loggerFactory?.CreateLogger<MessageTemplateManager>();
            m_Audit = audit;
        }

        public Result RegisterTemplate(Guid id, String template, IActionMessageResolver actionMessageResolver)
        {
            String errorMessage = string.Empty;
            bool isValid = false;
            // A null or empty template fails without calling the resolver; for any other template,
            // actionMessageResolver must be non-null.
            if (String.IsNullOrEmpty(template))
            {
                errorMessage = String.Format("Template id={0} to register is empty", id);
            }
            else
            {
                isValid = actionMessageResolver.ValidateMessageToResolve(template, out errorMessage);
            }
            // A failed validation returns before the lock is taken, so the store is left
            // unchanged.
            if (!isValid)
            {
                return new Result(ResultCodeType.Validation, errorMessage);
            }

            m_TemplatesLock.EnterWriteLock();

            try
            {
                String log = null;

                // Registering an id again overwrites its template; for example, a second call with
                // the same id replaces the text and logs "replaced".
                if (m_Templates.ContainsKey(id))
                {
                    m_Templates[id] = template;
                    log = String.Format("Template replaced: {0}", id);
                }
                else
                {
                    m_Templates.Add(id, template);
                    log = String.Format("Template added: {0}", id);
                }

                m_Logger?.LogInformation(log);
            }
            finally
            {
                // Released in finally, so an exception while logging cannot leave the write lock
                // held and block every later reader and writer.
                m_TemplatesLock.ExitWriteLock();
            }

            return new Result(ResultCodeType.Ok);
        }

        public void DeregisterTemplate(Guid id)
        {
            m_TemplatesLock.EnterWriteLock();

            try
            {
                // Removing an unknown id is not an error; it only logs a warning.
                if (m_Templates.ContainsKey(id))
                {
                    m_Templates.Remove(id);
                    String log = String.Format("Template removed: {0}", id);
                    m_Logger?.LogInformation(log);
                }
                else
                {
                    m_Logger?.LogWarning(String.Format("Template does not exist: {0}", id));
                }
            }
            finally
            {
                m_TemplatesLock.ExitWriteLock();
            }
        }

        public String GetTmpleate(Guid id)
        {
            m_TemplatesLock.EnterReadLock();

            try
            {
                if (m_Templates.ContainsKey(id))
                {
                    // The value is returned inside the try block; finally still releases the read
                    // lock before the caller receives it.
                    return m_Templates[id];
                }
                else
                {
                    m_Logger?.LogWarning(String.Format("Template does not exist: {0}", id));
                    return null;
                }
            }
            finally
            {
                m_TemplatesLock.ExitReadLock();
            }
        }
    }
}
