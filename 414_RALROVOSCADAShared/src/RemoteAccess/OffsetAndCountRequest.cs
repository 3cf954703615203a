using System;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;
using System.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// base for requests that uses offset and count and server state parameters
    /// </summary>
    [DataContract(Name = "offsetAndCountRequest")]
    public abstract class OffsetAndCountRequest : RequestBase, IOffsetAndCountRequest
    {
        /// <summary>
        /// Gets or sets projects IDs. NULL represents all projects that user can access, can also be an empty array.
        /// </summary>
        [DataMember(Name = "projIds")]
        public Guid[] ProjectIds { get; set; }

        /// <summary>
        /// Gets or sets offset of requested data
        /// </summary>
        [DataMember(Name = "offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets maximum count of requested data
        /// </summary>
        [DataMember(Name = "count")]
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets serverState.
        /// </summary>
        [DataMember(Name = "serverState")]
        public string ServerState { get; set; }

        /// <inheritdoc />
        public override string DefaultName => "ofsAndCountReq";

        /// <inheritdoc />
        public override void SimpleValidate(string path, SimpleValidator validator)
        {
            base.SimpleValidate(path, validator);
            // Count must be at least 1 and Offset at least 0. For example, offset 20 with count 10
            // asks for items 21 to 30.
            if (Count <= 0)
            {
                validator.Add("Count must be greater than zero.");
            }
            if (Offset < 0)
            {
                validator.Add("Offset cannot be negative.");
            }
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // An absent projIds list is read back as null, which means all accessible projects; an
            // empty list is read back as an empty array, which means none. The reader gives an empty
            // list for both, so an empty one is told by its element.
            ProjectIds = null;
            var projectIds = reader.ReadListOfValues<Guid>(RequestXmlNamespace, "projIds", "projId");
            if (projectIds != null && (projectIds.Count > 0 || reader.ReadValueAsElement<string>(RequestXmlNamespace, "projIds", null) != null))
            {
                ProjectIds = projectIds.ToArray();
            }
            Offset = reader.ReadValueAsAttribute<int>(RequestXmlNamespace, "offset");
            Count = reader.ReadValueAsAttribute<int>(RequestXmlNamespace, "count");
            ServerState = reader.ReadValueAsAttribute<string>(RequestXmlNamespace, "serverState");
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (ProjectIds != null)
                writer.WriteListOfValues(RequestXmlNamespace, "projIds", "projId", ProjectIds);
            // A default value of 0 lets the writer omit zero values, and reading them back gives 0
            // again.
            writer.WriteValueAsAttribute(RequestXmlNamespace, "offset", Offset, 0);
            writer.WriteValueAsAttribute(RequestXmlNamespace, "count", Count, 0);
            if (ServerState != null)
            {
                writer.WriteValueAsAttribute(RequestXmlNamespace, "serverState", ServerState);
            }
        }

        public T Copy<T>() where T : IOffsetAndCountRequest
        {
            // MemberwiseClone is shallow, so ProjectIds is copied into a new array to keep the
            // copy independent; other reference fields stay shared.
            var copy = (T)this.MemberwiseClone();
            if (this.ProjectIds != null)
            {
                copy.ProjectIds = this.ProjectIds.Select(projId => projId).ToArray();
            }
            return copy;
        }
    }
}
