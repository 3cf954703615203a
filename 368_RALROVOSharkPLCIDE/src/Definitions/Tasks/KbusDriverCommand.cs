using System.Security.Cryptography;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources;
using RALROVO.SharkPLC.IDE.Solution;
using System.Linq.Expressions;
using System.Windows;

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
