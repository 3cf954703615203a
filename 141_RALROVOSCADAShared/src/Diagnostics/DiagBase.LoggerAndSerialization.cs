using System;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Diagnostics
{
    /// <summary>
    /// The members of DiagBase that 414's diagnostic nodes and the server call: the constructor
    /// taking the node's logger, the one-argument Log, the unlucky-detail hook and the node's
    /// status as XML (status, message, error text).
    /// </summary>
    public partial class DiagBase
    {
        protected readonly ILogger m_Logger;

        public DiagBase(ILogger logger, DiagBase parent, object id, bool enableStopwatch = false)
            : this(parent, id, enableStopwatch)
        {
            m_Logger = logger;
        }

        /// <summary>Logs the whole subtree under the title.</summary>
        public void Log(string title)
        {
            Log(title, true, false);
        }

        /// <summary>Detail a node adds to its PrevStart/PrevStop text; none by default.</summary>
        protected virtual string GetUnluckyDetail()
        {
            return null;
        }

        public void WriteTo(IWriter writer)
        {
            DiagStatusInfo status;
            lock (Lock)
            {
                status = m_LastStatus;
            }
            writer.WriteValueAsAttribute(DiagXmlNamespace, "id", GetDiagId());
            writer.WriteValueAsAttribute(DiagXmlNamespace, "status", status.Status.ToString());
            writer.WriteValueAsAttribute(DiagXmlNamespace, "message", status.Message);
            writer.WriteValueAsAttribute(DiagXmlNamespace, "error", status.Error_OneLine);
        }

        public void ReadFrom(IReader reader)
        {
            var status = (DiagStatus)Enum.Parse(typeof(DiagStatus), reader.ReadValueAsAttribute<string>(DiagXmlNamespace, "status", DiagStatus.None.ToString()));
            var message = reader.ReadValueAsAttribute<string>(DiagXmlNamespace, "message", null);
            var error = reader.ReadValueAsAttribute<string>(DiagXmlNamespace, "error", null);
            lock (Lock)
            {
                m_LastStatus = new DiagStatusInfo(status, error == null ? null : new Exception(error), message);
                m_LastStatusIsValid = true;
            }
        }
    }
}
