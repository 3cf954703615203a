/*
 * Declares an application context that exposes a finish cancellation token, an application name
 * and id, and a string-to-string diagnostics dictionary. Each of the three setter methods returns
 * the context, so calls can be chained.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace RALROVO.Core.DI.ApplicationContext;

public interface IApplicationContext
{
    CancellationToken ApplicationFinishToken { get; }

    Dictionary<string, string> DiagnosticsMetadata
    {
        get;
    }

    string ApplicationName
    {
        get;
    }

    string ApplicationId
    {
        get;
    }

    IApplicationContext SetApplicationFinishToken(CancellationToken value);
    /// <summary>
    /// senderApplicationId defaults to null, so a caller may pass only a name.
    /// </summary>
    IApplicationContext SetApplicationIdentification(string senderApplicationName, string senderApplicationId = null);
    IApplicationContext AddDiagnosticsMetadata(Dictionary<string, string> value);
}
