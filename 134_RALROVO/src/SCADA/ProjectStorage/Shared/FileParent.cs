/*
 * One level in a FileKey's parent chain, holding its position, type and name.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FileParent : IEquatable<FileParent>
    {
        public int Index { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }

        public bool Equals(FileParent other) {
            if (other == null) { return false; }
            // Index takes part in equality, so the same type and name at different positions, or
            // with Index -1, do not match.
            if (!Index.EqualsPair(other.Index)) { return false; }
            if (!String.Equals(Type, other.Type)) { return false; }
            if (!String.Equals(Name, other.Name)) { return false; }
            return true;
        }
    }
}
