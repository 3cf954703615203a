/*
 * Rename request giving the file's key, its new name, the author and a comment, with an empty
 * result.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class RenameFileInput
    {   /// <remarks>Cannot be null.</remarks>
        public FileKey Key { get; set; }
        /// <summary>
        /// This type has no Validate, so NewName is not checked here.
        /// </summary>
        public String NewName { get; set; }
        public String Author { get; set; }
        public String Comment { get; set; }
    }
    public class RenameFileOutput : IEquatable<RenameFileOutput>
    {
        public bool Equals(RenameFileOutput other) {
            return true;
        }
    }
}
