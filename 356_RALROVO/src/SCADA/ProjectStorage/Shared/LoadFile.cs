/*
 * Types for loading one file by key and variation. The input gives the key, a variation with an
 * exact-match flag, and the encodings the caller accepts. The output returns the matched key and
 * variation, the content as a MemoryStream and an encoding name. LoadFileDataMessage pairs a key
 * and variation with a LoadFileCheckInfo, whose lengths and MD5 sums describe both the stored
 * stream and the original file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class LoadFileInput : BaseInput
    {
        public FileKey KeyFilter { get; set; }
        public string Variation { get; set; }
        public bool ExactVariation { get; set; }
        public List<string> AllowedEncoding { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // Unlike the find and delete inputs, this input renders the key with asFilter false,
            // so null parts appear empty rather than as "*".
            logItems.Add("KeyFilter", this.KeyFilter?.AsPath(asFilter: false));
            logItems.Add("Variation", this.Variation, false, false);
            logItems.Add("ExactVariation", this.ExactVariation);
            if (level == LogScopeLevel.Debug)
            {
                // Encodings are logged only at Debug level, joined with commas. A null list is
                // logged as an empty string.
                logItems.Add("AllowedEncoding", AllowedEncoding == null ? string.Empty : string.Join(",", AllowedEncoding));
            }
        }

        #region Implementation of IRalrovoValidatable

        public override void Validate(RalrovoValidationContext ctx)
        {
            // Only the key filter object is checked here; Variation may be null or empty.
            ctx.ValidateObject("keyFilter", this.KeyFilter, false);
        }

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        #endregion
    }

    public class LoadFileOutput : BaseOutput, IEquatable<LoadFileOutput>
    {
        public FileKeyAndVariation FileInfo { get; set; }
        public MemoryStream FileStream { get; set; }
        public string Encoding { get; set; }

        /// <summary>
        /// Null when FileInfo or its Variation is null; otherwise the LastChange of the variation.
        /// </summary>
        public DateTime? LastChange => FileInfo?.Variation?.LastChange;


        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("FileInfo", this.FileInfo, false, false);
            logItems.Add("Encoding", this.Encoding, false, false);
            logItems.Add("LastChange", this.LastChange, false, false);
        }

        public bool Equals(LoadFileOutput other)
        {
            if (other == null) return false;
            // Two outputs are equal only if they hold the same MemoryStream instance, because
            // MemoryStream keeps reference equality; stream content is not compared.
            return this.FileInfo.EqualsPair(other.FileInfo) && this.FileStream.Equals(other.FileStream) && string.Equals(this.Encoding, other.Encoding);
        }
    }

    public class LoadFileDataMessage : IEquatable<LoadFileDataMessage>
    {
        public FileKeyAndVariation FileInfo { get; set; }
        public LoadFileCheckInfo CheckInfo { get; set; }

        public bool Equals(LoadFileDataMessage other)
        {
            if (other == null) return false;
            return this.FileInfo.EqualsPair(other.FileInfo) && this.CheckInfo.EqualsPair(other.CheckInfo);
        }
    }

    public struct LoadFileCheckInfo : IEquatable<LoadFileCheckInfo>
    {
        /// <summary>
        /// May be empty. Designed for possible logging/testing purposes.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Byte length of a opened demand file's stream.
        /// </summary>
        public long StoredLength { get; set; }

        /// <summary>
        /// Chech sum on a opened demand file's stream.
        /// </summary>
        public string StoredMd5 { get; set; }

        /// <summary>
        /// Byte length of the original file (possibly before zipping or encryption).
        /// </summary>
        public long? OriginalLength { get; set; }

        /// <summary>
        /// Chech sum on the original file (possibly before zipping or encryption).
        /// </summary>
        public string OriginalMd5 { get; set; }
        
        /// <summary>
        /// Because this is a struct, other is never null. StoredLength and OriginalLength go
        /// through object.Equals on boxed values, which compares by value and treats two null
        /// original lengths as equal.
        /// </summary>
        public bool Equals(LoadFileCheckInfo other)
        {
            return string.Equals(this.FileName, other.FileName)
                && object.Equals(this.StoredLength, other.StoredLength)
                && string.Equals(this.StoredMd5, other.StoredMd5)
                && object.Equals(this.OriginalLength, other.OriginalLength)
                && string.Equals(this.OriginalMd5, other.OriginalMd5);
        }
    }
}
