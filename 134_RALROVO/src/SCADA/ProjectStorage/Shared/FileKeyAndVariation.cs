/*
 * Pairs an optional FileKey with an optional FileVariation for display and equality checks.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FileKeyAndVariation : IEquatable<FileKeyAndVariation>
    {   /// <remarks>Can be null.</remarks>
        public FileKey Key { get; set; }
        /// <remarks>Can be null.</remarks>
        public FileVariation Variation { get; set; }

        public override string ToString() {
            // Missing parts print as placeholders, for example "folder\a\cfg.xml (NoVariation)".
            return $"{Key?.ToString() ?? "NoKey"} ({Variation?.ToString() ?? "NoVariation"})";
        }

        public bool Equals(FileKeyAndVariation other) {
            if (other == null) { return false; }
            // Both parts go through EqualsPair, which is called even when Key or Variation is
            // null.
            if (!Key.EqualsPair(other.Key)) { return false; }
            if (!Variation.EqualsPair(other.Variation)) { return false; }
            return true;
        }
    }
}
