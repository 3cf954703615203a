/*
 * Identifies stored files and their stored variations. A FileKey names a file by type and name
 * under an ordered chain of parents and renders it as a backslash path. In filter mode null parts
 * become "*"; otherwise they become empty. The same shape serves as an exact key and as a search
 * filter. FileKeyAndVariation pairs a key with a FileVariation, which records packing, author,
 * change time, storage id and the original length and MD5. Equality for all four types compares
 * field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FileKey : IEquatable<FileKey>
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public List<FileParent> Parents { get; set; }

        /// <summary>
        /// The default and two-argument constructors start with an empty, non-null parent list,
        /// which AddParent and AsPath rely on.
        /// </summary>
        public FileKey() : this(null, null) { }
        public FileKey(string type, string name) : this(type, name, new List<FileParent>()) { }
        public FileKey(string type, string name, List<FileParent> parents)
        {
            this.Type = type;
            this.Name = name;
            this.Parents = parents;
        }

        /// <summary>
        /// No characters are escaped. A null part becomes "*" for filters or an empty string
        /// otherwise, and any other value is returned unchanged.
        /// </summary>
        private string EscapePathPart(string part, bool asFilter) => part == null ? (asFilter ? "*" : string.Empty) : part;

        /// <summary>
        /// Parents are written in list order as Type\Name\ pairs, then Name.Type is appended. Index
        /// plays no part. For parents [Dir, A], Name f and Type txt the result is Dir\A\f.txt. With
        /// Name null and asFilter true the result is Dir\A\*.txt.
        /// </summary>
        public string AsPath(bool asFilter)
        {
            var sb = new StringBuilder();
            foreach (var parent in this.Parents)
            {
                sb.AppendFormat("{0}\\{1}\\", EscapePathPart(parent.Type, asFilter), EscapePathPart(parent.Name, asFilter));
            }

            var nm = EscapePathPart(this.Name, asFilter);
            var ty = EscapePathPart(this.Type, asFilter);
            // The last segment is left out only when both parts are empty. A key with null name
            // and type therefore yields just the parent prefix outside filter mode, but ends in
            // *.* in filter mode.
            if ((nm != string.Empty) || (ty != string.Empty))
            {
                sb.AppendFormat("{0}.{1}", nm, ty);
            }

            return sb.ToString();
        }

        public override string ToString() => this.AsPath(false);
        public string ToString(bool asFilter) => this.AsPath(asFilter);

        /// <summary>
        /// Index is the list position at the time of adding, so successive calls give 0, 1, 2. The
        /// method returns this so that calls can be chained.
        /// </summary>
        public FileKey AddParent(string type, string name = null)
        {
            this.Parents.Add(new FileParent { Index = this.Parents.Count, Type = type, Name = name });
            return this;
        }

        public FileKey AddParentForFilter(string type = null, string name = null, bool exactOrder = true)
        {
            // With exactOrder false the parent gets Index -1 instead of its position. FileParent
            // equality includes Index, so such a parent never equals one added by AddParent.
            this.Parents.Add(new FileParent { Index = exactOrder ? this.Parents.Count : -1, Type = type, Name = name });
            return this;
        }

        #region Implementation of IEquatable<FileKey>

        public bool Equals(FileKey other)
        {
            if (other == null) return false;
            // Type and Name use ordinal string equality. The parent lists are compared with
            // EqualsSorted, using each FileParent itself as the key.
            return string.Equals(this.Type, other.Type)
                && string.Equals(this.Name, other.Name)
                && this.Parents.EqualsSorted(other?.Parents, o => o);
        }

        #endregion
    }

    public class FileKeyAndVariation : IEquatable<FileKeyAndVariation>
    {
        public FileKey Key { get; set; }
        public FileVariation Variation { get; set; }

        public override string ToString() => $"{Key?.ToString() ?? "NoKey"} ({Variation?.ToString() ?? "NoVariation"})";

        public bool Equals(FileKeyAndVariation other)
        {
            if (other == null) return false;
            return this.Key.EqualsPair(other.Key) && this.Variation.EqualsPair(other.Variation);
        }
    }

    public class FileParent : IEquatable<FileParent>
    {
        public int Index { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        #region Implementation of IEquatable<FileParent>

        public bool Equals(FileParent other)
        {
            if (other == null) return false;
            return this.Index.EqualsPair(other.Index)
                && string.Equals(this.Type, other.Type)
                && string.Equals(this.Name, other.Name);
        }

        #endregion
    }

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

        /// <summary>
        /// LastChange is printed to whole seconds, followed by its DateTimeKind.
        /// </summary>
        public override string ToString() => $"Variation='{Variation}', Packer={Packer}/{PackerAlg}, StorageFileId='{StorageFileId}', OriginalFileLength={OriginalFileLength}, OriginalFileMd5='{OriginalFileMd5}', LastChange = '{LastChange.ToString("dd.MM.yyyy HH:mm:ss")} {LastChange.Kind}', Author='{Author}'";

        public bool Equals(FileVariation other)
        {
            if (other == null) return false;
            // All seven fields must match. The nested checks stop at the first mismatch and fall
            // through to return false. OriginalFileLength uses object.Equals, so two null lengths
            // count as equal.
            if (string.Equals(this.Variation, other.Variation))
            {
                if (this.Packer.Equals(other.Packer))
                {
                    if (this.PackerAlg.Equals(other.PackerAlg))
                    {
                        if (this.LastChange.EqualsPair(other.LastChange))
                        {
                            if (string.Equals(this.Author, other.Author))
                            {
                                if (string.Equals(this.StorageFileId, other.StorageFileId))
                                {
                                    if (object.Equals(this.OriginalFileLength, other.OriginalFileLength))
                                    {
                                        return string.Equals(this.OriginalFileMd5, other.OriginalFileMd5);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }

}
