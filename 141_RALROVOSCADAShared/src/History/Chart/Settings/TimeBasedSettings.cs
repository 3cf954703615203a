using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
    /// <summary>
    /// Stores only the x-axis alignment for time-based charts.
    /// </summary>
    [SerializationGuid( "5EE20318-6791-4819-82F8-619C71CAF5B7" )]
    public struct TimeBasedSettings : IRalrovoSerializable
    {
        /// <summary>
        /// Represents desired day in week or number in year as the x coordinates alignment point.
        /// </summary>
        public ChartTimeAlign Align;
        #region IRalrovoSerializable
        public string DefaultName { get { return "timeBasedSettings"; } }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }
        public void ReadFrom( IReader reader )
        {
            // An absent "align" attribute falls back to Week, so documents written before this
            // attribute existed still load.
            Align = reader.ReadValueAsAttribute<ChartTimeAlign>( "http://dev.example/scada/charts", "align", ChartTimeAlign.Week ); // default possible value
        }
        public void WriteTo( IWriter writer )
        {
            // Always written, even when it equals the Week default, so the reader never needs the
            // fallback for data written here.
            writer.WriteValueAsAttribute( "http://dev.example/scada/charts", "align", Align );
        }
        #endregion
    }
}
