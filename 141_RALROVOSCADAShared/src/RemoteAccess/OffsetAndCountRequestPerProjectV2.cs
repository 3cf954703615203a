/*
 * Base for paged requests tied to one project. It carries ProjectId, Offset, Count and ServerState
 * both as data contract members and through ReadFrom and WriteTo, which use matching attribute
 * names in RequestXmlNamespace and call the RequestBase version first. SimpleValidate adds its
 * checks to the base ones, and GetHistoryRequestV2 extends it the same way.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Subsystems.Projects;
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a request with Offset and count, for given project.
    /// </summary>
    [DataContract(Name = "offsetAndCountRequestPerProjectV2")]
    public abstract class OffsetAndCountRequestPerProjectV2 : RequestBase
    {
        [DataMember(Name = "projId")]
        public Guid ProjectId;

        /// <summary>
        /// Represents a offset (skip).
        /// </summary>
        [DataMember(Name = "offset")]
        public int Offset;

        /// <summary>
        /// Represents a count (take).
        /// </summary>
        [DataMember(Name = "count")]
        public int Count;

        /// <summary>
        /// Represents a state of server
        /// </summary>
        [DataMember(Name = "serverState")]
        public string ServerState;

        /// <summary>
        /// Derived classes that do not override this property share this name; GetHistoryRequestV2
        /// is one of them.
        /// </summary>
        public override string DefaultName
        {
            get { return "ofsAndCountReqPerProj"; }
        }

        /// <summary>
        /// Each broken rule adds its own message; the method does not stop at the first one. Offset
        /// 0 with Count 10 passes, while Count 0 or Offset -1 each add a message.
        /// </summary>
        public override void SimpleValidate(string path, SimpleValidator validator)
        {
            base.SimpleValidate(path, validator);

            if (ProjectId == Guid.Empty)
            {
                validator.Add("ProjectId cannot be empty.");
            }
            if (Count <= 0)
            {
                validator.Add("Count must be greater than zero.");
            }
            if (Offset < 0)
            {
                validator.Add("Offset cannot be negative.");
            }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            ProjectId = reader.ReadValueAsAttribute<Guid>(RequestXmlNamespace, "projId", Guid.Empty);
            Offset = reader.ReadValueAsAttribute<Int32>(RequestXmlNamespace, "offset", 0);
            Count = reader.ReadValueAsAttribute<Int32>(RequestXmlNamespace, "count", 0);
            // A missing serverState attribute reads back as null, matching WriteTo, which writes
            // it only when it is non-null.
            ServerState = reader.ReadValueAsAttribute<string>(RequestXmlNamespace, "serverState", null);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<Guid>(RequestXmlNamespace, "projId", ProjectId);

            // 0 is passed as the default here, the same value ReadFrom falls back to when the
            // attribute is absent.
            writer.WriteValueAsAttribute<Int32>(RequestXmlNamespace, "offset", Offset, 0);
            writer.WriteValueAsAttribute<Int32>(RequestXmlNamespace, "count", Count, 0);
            if (ServerState != null)
            {
                writer.WriteValueAsAttribute<string>(RequestXmlNamespace, "serverState", ServerState);
            }
        }
    }
}
