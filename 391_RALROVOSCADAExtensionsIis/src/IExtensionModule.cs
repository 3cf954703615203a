/*
 * Declares an asynchronous per-request handler type and a module contract that exposes such
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace RALROVO.SCADA.Extensions.Iis
{
    public delegate System.Threading.Tasks.Task ForwardingActionDelegate(HttpContext context);

    public interface IExtensionModule
    {
        /// <summary>
        /// Each tuple pairs a string key with its handler.
        /// </summary>
        IEnumerable<Tuple<string, ForwardingActionDelegate>> GetApiCallsMapping();
    }
}
