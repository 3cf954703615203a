/*
 * Holds a list of StringChartMappingState entries and persists it through the serializer as a
 * states list of state items in the charts namespace.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
    [SerializationGuid( "B8EC1E35-477A-4944-861B-C193EB5D308A" )]
    public struct StringSettings : IRalrovoSerializable
    {
        public List<StringChartMappingState> States;
        #region IRalrovoSerializable
        public string DefaultName { get { return "stringSettings"; } }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }
        public void ReadFrom( IReader reader )
        {
            // The cast requires the reader to return an actual List; any other collection type
            // throws InvalidCastException.
            States = (List<StringChartMappingState>)reader.ReadListOfObjects<StringChartMappingState>( "http://dev.example/scada/charts", "states", "state" );
        }
        public void WriteTo( IWriter writer )
        {
            // A null list writes nothing at all.
            if ( States != null )
                writer.WriteListOfObjects( "http://dev.example/scada/charts", "states", "state", States );
        }
        #endregion
    }
}
