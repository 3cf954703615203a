/*
 * Upload request in which the file content travels as a stream outside the JSON body. The JSON
 * carries the key, packing method, save mode, variation, author, timestamp, retention parameters,
 * comment, and original length and MD5. Validation requires a key, and RegisterValidators supplies
 * the rules for FileKey and FileParent. The result reports the packing used and the storage id.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;
using System.IO;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class SaveFileInput : IRalrovoValidatable
    {
        /// <summary>
        /// Excluded from serialization, so the content never appears in the JSON body.
        /// </summary>
        [JsonIgnore]
        public Stream FileData;

        public FileKey Key { get; set; }
        public FilePacker Packer { get; set; }
        public FilePackerAlg PackerAlg { get; set; }
        public SaveFileMode Mode { get; set; }
        /// <remarks>Can be null.</remarks>
        public string Variation { get; set; }
        /// <remarks>Can be null.</remarks>
        public String Author { get; set; }
        public DateTime LastChange { get; set; }
        public VacuumParams VacuumParams { get; set; }
        /// <remarks>Can be null.</remarks>
        public String Comment { get; set; }
        /// <remarks>Can be null</remarks>
        public long? OriginalFileLength { get; set; }
        /// <remarks>Can be null</remarks>
        public String OriginalFileMd5 { get; set; }

        public SaveFileInput() {
            // JSON deserialization runs this constructor first, so an absent lastChange keeps the
            // construction time in UTC and an absent mode stays CreateOrUpdate.
            LastChange = DateTime.UtcNow;
            Mode = SaveFileMode.CreateOrUpdate;
        }

        public void Validate(RalrovoValidationContext ctx) {
            ctx.ValidateObject("key", Key);
        }
        
        public void RegisterValidators(RalrovoValidationContext ctx) {
            ctx.RegisterValidator((RalrovoValidationContext subctx, FileKey o) => {
                // Fails only when both are blank: Name "cfg" with Type null passes, while both set
                // to "  " fails.
                subctx.ValidateValue("", String.IsNullOrWhiteSpace(o.Name) && String.IsNullOrWhiteSpace(o.Type), $"Name and/or Type must be set.");
                // Null Parents is accepted, but an empty list is not.
                subctx.ValidateList("parents", o.Parents, allowNull:true, allowEmptyList:false);
            });
            ctx.RegisterValidator((RalrovoValidationContext subctx, FileParent o) => {
                subctx.ValidateValue("", String.IsNullOrWhiteSpace(o.Name) && String.IsNullOrWhiteSpace(o.Type), $"Name and/or Type must be set.");
            });
        }
    }

    public class SaveFileOutput: IEquatable<SaveFileOutput>
    {
        public FilePacker Packer { get; set; }
        public FilePackerAlg PackerAlg { get; set; }
        public String StorageFileId { get; set; }

        public bool Equals(SaveFileOutput other) {
            if(other == null) { return false; }
            if(!Packer.Equals(other.Packer)) { return false; }
            if(!PackerAlg.Equals(other.PackerAlg)) { return false; }
            if(!String.Equals(StorageFileId, other.StorageFileId)) { return false; }
            return true;
        }
    }
}
