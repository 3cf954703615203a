/*
 * Four serializable structs describe a server's project list for exchange. ProjectList carries a
 * server hash, ProjectListItem summaries (id, name, time zone, domain, data-point version) and
 * CollisionItem entries. Each CollisionItem pairs a project id with CollidingServer records
 * holding a server id and URI. Every type reads and writes its fields as attributes in one XML
 * namespace, and nested lists are written only when they are not null. Because these are structs,
 * copying one copies the list references, so the copies share the same lists.
 */
#pragma warning disable 1591

namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Missing attributes read back as empty strings, which are passed through InternSafe, while a
    /// default-constructed value has null strings.
    /// </summary>
    [Serializable]
    [SerializationGuidAttribute("55952FB4-A73C-4887-9CC3-67F48C927DB4")]
    public struct CollidingServer : IRalrovoSerializable
    {
        public string ServerId;
        public string ServerUri;

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName
        {
            get
            {
                // ReSharper disable once ExceptionNotDocumentedOptional
                return "sci";
            }
        }

        public void ReadFrom(IReader reader)
        {
            ServerId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "sId", String.Empty).InternSafe();
            ServerUri = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "sUri", String.Empty).InternSafe();
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "sId", ServerId);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "sUri", ServerUri);
        }
    }

    [Serializable]
    [SerializationGuidAttribute("61A4E2D4-2539-445C-B9DB-E1D2AECC6957")]
    public struct CollisionItem : IRalrovoSerializable
    {
        public Guid ProjectId;
        public List<CollidingServer> CollidingServers;

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName
        {
            get
            {
                // ReSharper disable once ExceptionNotDocumentedOptional
                return "ci";
            }
        }

        /// <summary>
        /// Only ProjectId is always assigned; the servers list is set only when the read list has
        /// entries.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.ProjectId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "projId", Guid.Empty);

            var collidingServers= reader.ReadListOfObjects<CollidingServer>("http://dev.vendor.example/scada/projects", "servers", "s");
            // An empty or absent list leaves CollidingServers as it was, which is null for a
            // freshly created struct. An empty list written by WriteTo therefore does not come
            // back as empty.
            if(collidingServers?.Count > 0) {
                CollidingServers = new List<CollidingServer>(collidingServers);
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "projId", ProjectId);

            // A null list writes no element at all, while a non-null empty list is written.
            if(CollidingServers != null) {
                writer.WriteListOfObjects<CollidingServer>("http://dev.vendor.example/scada/projects", "servers", "s", CollidingServers);
            }
        }

        public override string ToString()
        {
            // Invariant culture keeps the text identical across machine locales.
            return string.Format(CultureInfo.InvariantCulture, "ProjId: {0}", ProjectId);
        }
    }

    [Serializable]
    [SerializationGuidAttribute("45070E3E-4EFC-4182-882F-29AFE5E4CA91")]
    public struct ProjectListItem : IRalrovoSerializable
    {
        public Guid ProjectId;
        public String ProjectName;
        public String TimezoneId;
        public String Domain;
        public string DatapointsDataVersion;

        #region Implementation of IRalrovoSerializable

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName
        {
            get
            {
                // ReSharper disable once ExceptionNotDocumentedOptional
                return "pli";
            }
        }

        /// <summary>
        /// Missing attributes become String.Empty and the id becomes Guid.Empty. Unlike
        /// CollidingServer, these strings are not passed through InternSafe.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "id", Guid.Empty);
            ProjectName = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "name", String.Empty);
            TimezoneId= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "timezoneId", String.Empty);
            this.Domain = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "domain", String.Empty);
            this.DatapointsDataVersion= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "datapointsDataVersion", String.Empty);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "id", ProjectId);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "name", ProjectName);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "timezoneId", TimezoneId);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "domain", Domain);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "datapointsDataVersion", DatapointsDataVersion);
        }

        #endregion Implementation of IRalrovoSerializable

        public override string ToString()
        {
            // The doubled backslash in the literal is a single backslash, so Domain "d1" gives
            // "ProjId: d1\" followed by the id.
            return string.Format(CultureInfo.InvariantCulture, "ProjId: {0}\\{1}", this.Domain, ProjectId);
        }
    }

    [Serializable]
    [SerializationGuidAttribute("931AE6B7-1841-4A03-9AD2-28BA9D399790")]
    public struct ProjectList : IRalrovoSerializable
    {
        public String ServerHash;
        public List<ProjectListItem> Projects;
        public List<CollisionItem> Collisions;

        #region Implementation of IRalrovoSerializable

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName
        {
            get
            {
                // ReSharper disable once ExceptionNotDocumentedOptional
                return "projectList";
            }
        }

        /// <summary>
        /// Both lists are always assigned, so no earlier value survives. Projects keeps an empty
        /// list as empty, while Collisions turns an empty list into null.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ServerHash= reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects", "sh", String.Empty);

            var projList= reader.ReadListOfObjects<ProjectListItem>("http://dev.vendor.example/scada/projects", "projects", "p");
            if(projList != null) {
                Projects= new List<ProjectListItem>(projList);
            }
            else {
                Projects= null;
            }

            var collList= reader.ReadListOfObjects<CollisionItem>("http://dev.vendor.example/scada/projects", "collisions", "c");
            if(collList?.Count > 0) {
                Collisions= new List<CollisionItem>(collList);
            }
            else {
                Collisions= null;
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects", "sh", ServerHash);

            // Null lists are skipped, so a null Projects field and one written as absent cannot be
            // told apart on the wire.
            if(Projects != null) {
                writer.WriteListOfObjects<ProjectListItem>("http://dev.vendor.example/scada/projects", "projects", "p", Projects);
            }

            if(Collisions != null) {
                writer.WriteListOfObjects<CollisionItem>("http://dev.vendor.example/scada/projects", "collisions", "c", Collisions);
            }
        }

        #endregion Implementation of IRalrovoSerializable
    }
}

#pragma warning restore 1591
