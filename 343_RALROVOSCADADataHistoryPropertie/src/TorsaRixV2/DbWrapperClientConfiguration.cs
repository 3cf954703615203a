/*
 * Settings bound from the Server:DbWrapperClient section that decide which calls may use the raw
 * API and whether a shared JSON client is created.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    internal class DbWrapperClientConfiguration
    {
        public RawApiConfiguration RawApi { get; set; } = new();
        public JsonApiConfiguration JsonApi { get; set; } = new();

        public class RawApiConfiguration
        {
            public Dictionary<string, string> JalmeDorToRawPathMapping { get; set; } = new();
            public bool GetDataEnabled { get; set; }
            public bool SaveDataEnabled { get; set; }
            /// <summary>
            /// Drives whether the provider pings and attaches a raw client at all.
            /// </summary>
            public bool Enabled => GetDataEnabled || SaveDataEnabled;
        }

        public class JsonApiConfiguration
        {
            public bool Enabled { get; set; }
        }
    }
}
