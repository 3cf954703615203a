/*
 * Diagnostic node for a project's tasks. It has no child nodes and reports only the item counts
 * kept by DiagBase.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagTasks : DiagBase
  {
    public DiagTasks(ILoggerFactory loggerFactory, DiagBase parent)
      : base(loggerFactory?.CreateLogger<DiagTasks>(), parent, "Tasks", true)
    {
    }

    public override string GetDiagId()
    {
      return Id.ToString();
    }

    /// <summary>
    /// For the four settled statuses it prints text such as "Items(Started: 4, Warnings: 0, Errors:
    /// 1)", counting a null list as 0; other statuses add nothing. Unlike DiagDatapoint, there is
    /// no phase and no surrounding parentheses.
    /// </summary>
    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      switch (Status)
      {
        case DiagStatus.Started:
        case DiagStatus.StartedWithWarnings:
        case DiagStatus.StartFailed:
        case DiagStatus.Stopped:
          sb.AppendFormat("Items(Started: {0}, Warnings: {1}, Errors: {2})",
            (this.m_StartedSubItems == null) ? 0 : this.m_StartedSubItems.Count,
            (this.m_Warnings == null) ? 0 : this.m_Warnings.Count,
            (this.m_Errors == null) ? 0 : this.m_Errors.Count);
          break;
      }
    }

    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
    }

    protected override void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
    }
  }
}
