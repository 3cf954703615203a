using System;

namespace RALROVO.Core.Access.Client
{
    /// <summary>
    /// Signatura callback metody pro proanalizování průběhu zpracování synchronní operace na straně serveru. 
    /// </summary>
    public delegate void AsyncActionProgressCallback(IAsyncResult sender, double percentDone, out bool cancel);
}
