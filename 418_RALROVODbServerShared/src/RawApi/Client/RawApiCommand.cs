/*
 * Relative endpoint paths that RawApiDao resolves against a base URI ending in a slash.
 */
using System;

namespace RALROVO.Db.Server.Shared.RawApi.Client
{
    public static class RawApiCommand
    {
        public static readonly Uri SaveData = new Uri("save/data", UriKind.Relative);
        public static readonly Uri GetData = new Uri("get/data",UriKind.Relative);

        public static readonly Uri Ping = new Uri("ping",UriKind.Relative);
    }
}
