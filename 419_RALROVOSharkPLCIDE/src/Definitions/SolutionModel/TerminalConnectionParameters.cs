/*
 * Groups a terminal connection's settings as ItemParameters under the group name
 * "TerminalConnectionParametersGroup". It has two aggregable properties: the connection type, held
 * as a Protocol, and the connection parameters, held as DeviceParameters. Neither has a default or
 * an initializer, so both stay null until something assigns them.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class TerminalConnectionParameters : ItemParameters
    {
        /// <summary>
        /// Registered against the TerminalConnectionParameters type rather than an item-kind
        /// string, and shares the key prefix "Terminal.Connection." with the next property.
        /// </summary>
        [ItemDefinition, Definition(typeof(TerminalConnectionParameters))]
        public static readonly PropertyDefinitionBase<Protocol> ConnectionTypeProperty =
                                                                          PropertyDefinitions.DefineAggregable<Protocol>(
                                                                              "Terminal.Connection.ConnectionType" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: null,
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );

        /// <summary>
        /// Holds DeviceParameters separately from ConnectionTypeProperty; nothing here keeps the
        /// two consistent with each other.
        /// </summary>
        [ItemDefinition, Definition(typeof(TerminalConnectionParameters))]
        public static readonly PropertyDefinitionBase<DeviceParameters> ConnectionParametersDefinition =
                                                                          PropertyDefinitions.DefineAggregable<DeviceParameters>(
                                                                              "Terminal.Connection.ConnectionParametersDefinition" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: null,
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );


        /// <summary>
        /// Only passes the group name to ItemParameters; the body is empty.
        /// </summary>
        public TerminalConnectionParameters() : base("TerminalConnectionParametersGroup")
        {
           
        }
    }
}
