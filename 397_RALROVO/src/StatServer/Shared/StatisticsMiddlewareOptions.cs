/*
 * Options with a single Uri setting, requested through IOptionsSnapshot by the middleware.
 */
using System;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsMiddlewareOptions
    {
        public string Uri { get; set; }
    }
}
