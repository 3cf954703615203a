using System.Security.Cryptography;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.DocumentDataCallbacks;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Elements;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Tasks.ListModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources;
using RALROVO.SharkPLC.IDE.Definitions.Snmp;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.KbusDriverTask;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.Solution.Base.Communication;
using RALROVO.Solution.Base.Environment;
using RALROVO.NetCore.JalmeDor.SCADA.Runtime.Drivers.SscpParser.Messages.RealTimeChannel;
using System.Linq.Expressions;
using System.Windows;
using RALROVO.ApplicationModel.View.EditorContent;
using RALROVO.ApplicationModel.Tasks.Undo;
using static RALROVO.SharkPLC.IDE.Definitions.DestinationModel.PhysicalTask;
using RALROVO.ApplicationModel.Solution;
using RALROVO.Windows.Dialogs;
using RALROVO.ApplicationModel.Infrastructure.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  /// <exclude />
  public enum KbusDriverCommand
  {
    /// <exclude/>
    GetAvailableTerminals = 1,
    /// <exclude />
    ReadRegister,
    /// <exclude />
    WriteRegister,
    /// <exclude />
    GetAvailableTerminalsExt,
  }
}
