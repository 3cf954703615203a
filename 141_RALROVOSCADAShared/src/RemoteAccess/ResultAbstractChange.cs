/*
 * Base types for the individual change entries held by GetChangesResult. Each entry carries a
 * change type string and a version, and the derived abstract type adds a project id. Reading and
 * writing use attributes in the GetChangesResult namespace, and subclasses override ReadFrom and
 * WriteTo, calling the base first so the shared attributes are always handled before their own.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public abstract class ResultAbstractChange : IRalrovoSerializable
    {
        public string ChangeType;
        public string Version;

        public ResultAbstractChange()
        {
        }

        public ResultAbstractChange(string changeType)
        {
            this.ChangeType = changeType;
        }

        public ResultAbstractChange(string changeType, string version)
        {
            this.ChangeType = changeType;
            this.Version = version;
        }

        /// <summary>
        /// "ch" is the same item name that GetChangesResult uses for its list entries.
        /// </summary>
        public string DefaultName
        {
            get { return "ch"; }
        }

        public virtual void ReadFrom(IReader reader)
        {
            // Missing attributes become empty strings rather than null, so a change built with no
            // version reads back with "" instead.
            ChangeType = reader.ReadValueAsAttribute<string>(GetChangesResult.GetProjectChangesResultDefinitionsXmlNamespace, "typeStr", "");
            Version = reader.ReadValueAsAttribute<string>(GetChangesResult.GetProjectChangesResultDefinitionsXmlNamespace, "version", "");
        }

        /// <summary>
        /// The GUID is looked up on the concrete runtime type, not on this base class.
        /// </summary>
        public virtual Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(GetChangesResult.GetProjectChangesResultDefinitionsXmlNamespace, "typeStr", this.ChangeType);
            writer.WriteValueAsAttribute(GetChangesResult.GetProjectChangesResultDefinitionsXmlNamespace, "version", this.Version);
        }
    }

    /// <summary>
    /// Change entry that also identifies the project it applies to.
    /// </summary>
    public abstract class ResultWithProjIdAbstractChange : ResultAbstractChange
    {
        public Guid ProjectId;

        public ResultWithProjIdAbstractChange()
            : base()
        {
        }

        public ResultWithProjIdAbstractChange(string changeType)
            : base(changeType)
        {
        }

        /// <summary>
        /// This overload leaves Version null.
        /// </summary>
        public ResultWithProjIdAbstractChange(string changeType, Guid projectId)
            : base(changeType)
        {
            ProjectId = projectId;
        }

        public ResultWithProjIdAbstractChange(string changeType, string version, Guid projectId)
            : base(changeType, version)
        {
            ProjectId = projectId;
        }

        public override void ReadFrom(IReader reader)
        {
            // The base attributes are read first, then projId, in the same order WriteTo uses.
            base.ReadFrom(reader);

            // A missing projId reads back as Guid.Empty.
            ProjectId = reader.ReadValueAsAttribute<Guid>(GetChangesResult.GetProjectChangesResultDefinitionsXmlNamespace, "projId", Guid.Empty);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(GetChangesResult.GetProjectChangesResultDefinitionsXmlNamespace, "projId", this.ProjectId);
        }
    }
}
