using System;
using System.IO;
using System.ServiceModel;

namespace RALROVO.Core.RemoteAccess
{
    // The older WCF callers (server monitoring, alarm/SCADA web access) name no context: they
    // work on the current operation's context.
    public static partial class WebServerUtilities
    {
        public static void SetWebResponseMime(string mimetype) => SetWebResponseMime(OperationContext.Current, mimetype);

        public static Stream CreateWebRequestResultStream() => CreateWebRequestResultStream(OperationContext.Current);

        public static Stream FinishWebRequestResultStream(Stream resultStream) => FinishWebRequestResultStream(OperationContext.Current, resultStream);

    }
}
