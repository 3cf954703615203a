/*
 * Describes one application by Guid, numeric Id and Name, all optional, on KVDataBase;
 * ApplicationInfoKeys lists the same three names as the properties.
 */
using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class ApplicationInfo : KVDataBase<ApplicationInfo, ApplicationInfo.ApplicationInfoKeys>
    {
        public enum ApplicationInfoKeys
        {
            Guid,
            Id,
            Name
        }

        public Nullable<Guid> Guid { get; set; }

        public Nullable<UInt32> Id { get; set; }

        public string Name { get; set; }
    }
}
