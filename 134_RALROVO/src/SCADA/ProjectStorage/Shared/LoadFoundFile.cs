/*
 * Loads one stored file directly by its storage id rather than by key. The input names the packer,
 * the algorithm and the storage id, plus the text encodings it accepts. The output returns the
 * content stream, its encoding and the file name. The data message carries only check information.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class LoadFoundFileInput : IRalrovoValidatable
    {
        
        public FilePacker Packer { get; set; }
        public FilePackerAlg PackerAlg { get; set; }
        public String StorageFileId { get; set; }
        /// <remarks>Can be null.</remarks>
        public List<String> AllowedEncoding { get; set; }
        
        public void Validate(RalrovoValidationContext ctx) {
            // Null, empty and whitespace-only ids all fail, and the error is reported under
            // "storageFileId".
            ctx.ValidateValue("storageFileId", String.IsNullOrWhiteSpace(StorageFileId), $"Cannot be empty.");
        }
        
        public void RegisterValidators(RalrovoValidationContext ctx) {
        }
    }
    public class LoadFoundFileOutput
    {
        /// <remarks>Can be null if nothing was found.</remarks>
        public MemoryStream FileStream { get; set; }
        /// <remarks>Can be null if the file is a binary.</remarks>
        public string Encoding { get; set; }
        /// <remarks>Can be null.</remarks>
        public String FileName { get; set; }
    }
    public class LoadFoundFileDataMessage: IEquatable<LoadFoundFileDataMessage>
    {
        public LoadFileCheckInfo CheckInfo { get; set; }

        public bool Equals(LoadFoundFileDataMessage other) {
            if (other == null) { return false; }
            // CheckInfo is a struct, so it is compared field by field and has no null case.
            if(!CheckInfo.Equals(other.CheckInfo)) { return false; }
            return true;
        }
    }

}
