/*
 * Event data carrying the argument strings delivered with an arguments-received notification.
 */
using System;

namespace RALROVO.Core
{
  public class ArgumentsReceivedEventArgs : EventArgs
  {
    public string[] Args
    {
      get;
      set;
    }
  }
}
