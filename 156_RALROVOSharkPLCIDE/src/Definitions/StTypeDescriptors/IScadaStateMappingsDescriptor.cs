using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// A type descriptor giving the SCADA state mappings a variable of its type starts with (
    /// never came; written from its callers, the data point gadgets' default values and the SCADA
    /// temporary properties, and its implementers, the bool/alarm/alarm point descriptors).
    /// </summary>
    public interface IScadaStateMappingsDescriptor
    {
        StateMappings<ScadaStateMapping> GetDefaultScadaStateMappings();
    }

    /// <summary>
    /// An ST type descriptor giving the SCADA state mappings for the type it was found on.
    /// </summary>
    public interface IStTypeScadaStateMappingsDescriptor : IStTypeDescriptor, IScadaStateMappingsDescriptor
    {
        StateMappings<ScadaStateMapping> GetDefaultScadaStateMappings(global::RALROVO.SharkPLC.Compiler.STLib.Type type);
    }
}
