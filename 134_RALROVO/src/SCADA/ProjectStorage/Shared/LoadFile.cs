using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    /// <summary>
    /// Request to load one file. Only KeyFilter is validated, and it is checked through the
    /// validators registered for its type.
    /// </summary>
    public class LoadFileInput : IRalrovoValidatable
    {
        public FileKey KeyFilter { get; set; }
        /// <remarks>Can be null if not specified.</remarks>
        public string Variation { get; set; }
        public bool ExactVariation { get; set; }
        /// <remarks>Can be null.</remarks>
        public List<String> AllowedEncoding { get; set; }
        
        public void Validate(RalrovoValidationContext ctx) {
            ctx.ValidateObject("keyFilter", KeyFilter);
        }
        
        public void RegisterValidators(RalrovoValidationContext ctx) {
        }
    }

    /// <summary>
    /// Loaded file data. When nothing is found, FileInfo and FileStream stay null.
    /// </summary>
    public class LoadFileOutput: IEquatable<LoadFileOutput>
    {
        /// <remarks>Can be null if nothing was found.</remarks>
        public FileKeyAndVariation FileInfo { get; set; }
        /// <remarks>Can be null if nothing was found.</remarks>
        public MemoryStream FileStream { get; set; }
        /// <remarks>Can be null if the file is a binary.</remarks>
        public string Encoding { get; set; }
        /// <remarks>Can be null if FileInfo == null or FileInfo.Variation == null.</remarks>
        public DateTime? LastChange
        {
            get {
                // Returns null rather than throwing when there is no file or variation, so callers
                // can test for "nothing found".
                if(FileInfo == null || FileInfo.Variation == null ) { return null; }
                return FileInfo.Variation.LastChange;
            }
        }

        public bool Equals(LoadFileOutput other) {
            if(other == null) { return false; }
            if(!FileInfo.EqualsPair(other.FileInfo)) { return false; }
            if(FileStream == null ? other.FileStream != null : other.FileStream == null || !FileStream.ToArray().SequenceEqual(other.FileStream.ToArray())) { return false; }
            if(!String.Equals(Encoding, other.Encoding)) { return false; }
            return true;
        }
    }
    public class LoadFileDataMessage: IEquatable<LoadFileDataMessage>
    {
        /// <remarks>Cannot be null.</remarks>
        public FileKeyAndVariation FileInfo { get; set; }
        /// <summary>
        /// Non-nullable struct, so it always holds a value, even if only default fields.
        /// </summary>
        public LoadFileCheckInfo CheckInfo { get; set; }

        public bool Equals(LoadFileDataMessage other) {
            if (other == null) { return false; }
            if(!FileInfo.EqualsPair(other.FileInfo)) { return false; }
            if(!CheckInfo.EqualsPair(other.CheckInfo)) { return false; }
            return true;
        }
    }

    /// <summary>
    /// SCADA will check if the file was correctly transfered at the end.
    /// </summary>
    /// <remarks>StoredLength is a mandatory field because it's known even for never packed
    /// files.</remarks>
    public struct LoadFileCheckInfo : IEquatable<LoadFileCheckInfo>
    {   /// <remarks>Can be null.</remarks>
        /// <summary>
        /// As a struct, this type needs no null check in Equals. A default instance has
        /// StoredLength 0 and null strings.
        /// </summary>
        public String FileName { get; set; }
        public long StoredLength { get; set; }
        /// <remarks>Can be null.</remarks>
        public String StoredMd5 { get; set; }
        /// <remarks>Can be null for new files.</remarks>
        public long? OriginalLength { get; set; }
        /// <remarks>Can be null for new files.</remarks>
        public String OriginalMd5 { get; set; }
        
        public bool Equals(LoadFileCheckInfo other) {
            if(!String.Equals(FileName, other.FileName)) { return false; }
            // Object.Equals boxes both longs and compares their values.
            if(!Object.Equals(StoredLength, other.StoredLength)) { return false; }
            if(!String.Equals(StoredMd5, other.StoredMd5)) { return false; }
            if(!Object.Equals(OriginalLength, other.OriginalLength)) { return false; }
            if(!String.Equals(OriginalMd5, other.OriginalMd5)) { return false; }
            return true;
        }
    }
}
