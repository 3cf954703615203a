/*
 * Types for loading a stored file by its storage id and packing settings instead of by file key.
 * The input also lists the encodings the caller accepts. The output returns the content stream,
 * its encoding and a file name. LoadFoundFileDataMessage carries only the check info for that
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class LoadFoundFileInput : BaseInput
    {
        public FilePacker Packer { get; set; }
        public FilePackerAlg PackerAlg { get; set; }
        public string StorageFileId { get; set; }

        public List<string> AllowedEncoding { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Packer", this.Packer);
            logItems.Add("PackerAlg", this.PackerAlg);
            logItems.Add("StorageFileId", this.StorageFileId);
            if (level == LogScopeLevel.Debug)
            {
                // Accepted encodings are logged only at Debug level, joined with commas, with an
                // empty string for a null list.
                logItems.Add("AllowedEncoding", AllowedEncoding == null ? string.Empty : string.Join(",", AllowedEncoding));
            }
        }

        #region Implementation of IRalrovoValidatable

        public override void Validate(RalrovoValidationContext ctx)
        {
            // Rejects a null, empty or whitespace-only id. Packer and PackerAlg are not checked.
            ctx.ValidateValue("storageFileId", string.IsNullOrWhiteSpace(this.StorageFileId), "Cannot be empty.");
        }

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        #endregion
    }

    /// <summary>
    /// DTO containing stream of user data file just restored from storage.
    /// </summary>
    public class LoadFoundFileOutput : BaseOutput
    {
        public MemoryStream FileStream { get; set; }

        public string Encoding { get; set; }

        public string FileName { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // The stream itself is not logged, only its name and encoding.
            logItems.Add("FileName", FileName);
            logItems.Add("Encoding", Encoding);
        }
    }

    public class LoadFoundFileDataMessage : IEquatable<LoadFoundFileDataMessage>
    {
        public LoadFileCheckInfo CheckInfo { get; set; }

        public bool Equals(LoadFoundFileDataMessage other)
        {
            if (other == null) return false;
            // Calls LoadFileCheckInfo.Equals directly, which compares all five check fields.
            return this.CheckInfo.Equals(other.CheckInfo);
        }
    }

}
