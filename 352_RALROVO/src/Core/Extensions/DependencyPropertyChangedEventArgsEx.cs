using System;
using System.Windows;

namespace RALROVO.Core.Extensions
{
  /// <summary>
  /// Carries no data; it only gives a distinct EventArgs type.
  /// </summary>
  public class DependencyPropertyChangedEventArgsEx : EventArgs
  {
  }
}
