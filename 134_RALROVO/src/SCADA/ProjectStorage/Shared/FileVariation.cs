/*
 * Metadata for one stored variation of a file: variation label, packing method, last change time,
 * author, storage id, and the original length and MD5. ToString lists every field for display, and
 * Equals compares all eight.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FileVariation : IEquatable<FileVariation>
    {
        public string Variation { get; set; }
        public FilePacker Packer { get; set; }
        public FilePackerAlg PackerAlg { get; set; }
        public DateTime LastChange { get; set; }
        public string Author { get; set; }
        public string StorageFileId { get; set; }
        public long? OriginalFileLength { get; set; }
        public string OriginalFileMd5 { get; set; }

        public override string ToString() {
            // Interpolation formats LastChange with the current culture, so the text varies with
            // machine settings.
            return $"Variation='{Variation}', Packer={Packer}/{PackerAlg}, StorageFileId='{StorageFileId}', OriginalFileLength={OriginalFileLength}, OriginalFileMd5='{OriginalFileMd5}', LastChange = '{LastChange}', Author='{Author}'";
        }

        public bool Equals(FileVariation other) {
            if (other == null) { return false; }
            // Strings are compared ordinally and case-sensitively, and null equals only null.
            if(!String.Equals(Variation, other.Variation)) { return false; }
            if(!Packer.Equals(other.Packer)) { return false; }
            if(!PackerAlg.Equals(other.PackerAlg)) { return false; }
            if(!LastChange.EqualsPair(other.LastChange)) { return false; }
            if(!String.Equals(Author, other.Author)) { return false; }
            if(!String.Equals(StorageFileId, other.StorageFileId)) { return false; }
            // Object.Equals on the nullable length treats two nulls as equal and null against a
            // value as unequal.
            if(!Object.Equals(OriginalFileLength, other.OriginalFileLength)) { return false; }
            if(!String.Equals(OriginalFileMd5, other.OriginalFileMd5)) { return false; }
            return true;
        }
    }
}
