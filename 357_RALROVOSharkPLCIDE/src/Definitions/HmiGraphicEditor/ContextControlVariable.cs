using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using System;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Context control variable
    /// </summary>
    public class ContextControlVariable : IRalrovoSerializable
    {
        /// <summary>
        /// Gets or sets the ID of the control variable
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Returns the elementary type of the variable in case it is analog, or VOID if it is binary
        /// </summary>
        public ElementaryType UnderlyingType { get; set; }

        /// <summary>
        /// Gets or sets the min for the control variable
        /// </summary>
        public decimal Min { get; set; }

        /// <summary>
        /// Gets or sets the max for the control variable
        /// </summary>
        public decimal Max { get; set; }

        /// <summary>
        /// Default name is the runtime type name, so a subclass serialises under its own name.
        /// </summary>
        string IRalrovoSerializable.DefaultName => GetType().Name;

        /// <summary>
        /// Type id comes from the serialisation GUID attribute on the runtime type, so each
        /// serialisable subclass needs its own attribute.
        /// </summary>
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Nothing is read back, so Id, UnderlyingType, Min and Max keep their defaults after
        /// deserialisation.
        /// </summary>
        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
        }

        /// <summary>
        /// Nothing is written, so none of the properties survive a round trip.
        /// </summary>
        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
        }
    }
}
