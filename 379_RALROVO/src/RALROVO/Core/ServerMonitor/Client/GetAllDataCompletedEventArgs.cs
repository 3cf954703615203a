using System;
using System.ServiceModel;

namespace RALROVO.Core.ServerMonitor.Client
{
#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetAllDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

      private object[] results;

      public GetAllDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
        base(exception, cancelled, userState)
      {
        this.results = results;
      }

      public RALROVO.Core.ServerMonitor.Shared.ServerInfo Result
      {
        get
        {
          this.RaiseExceptionIfNecessary();
          return ((RALROVO.Core.ServerMonitor.Shared.ServerInfo)(this.results[0]));
        }
      }
    }

#pragma warning restore 1591
}
