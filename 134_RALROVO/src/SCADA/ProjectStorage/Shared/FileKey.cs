/*
 * Identifies a stored file by type, name and an ordered chain of parents, and renders it as a
 * backslash-separated path in which unset parts become "*" in filter form. AddParent and
 * AddParentForFilter append parents fluently and record each one's position in Index. Equals
 * compares type, name and the parent list.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FileKey : IEquatable<FileKey>
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public List<FileParent> Parents { get; set; }
        
        /// <summary>
        /// Type and Name are null and Parents is an empty list.
        /// </summary>
        public FileKey() : this(null,null) {}

        public FileKey(string type, string name) : this(type, name, new List<FileParent>()) {}

        public FileKey(string type, string name, List<FileParent> parents) {
            Type = type;
            Name = name;
            Parents = parents;
        }

        /// <summary>
        /// Non-null parts pass through unchanged; null becomes "" for a plain path or "*" for a
        /// filter.
        /// </summary>
        private string EscapePathPart(string part, bool asFilter) {
            if (part != null) { return part; }
            if (!asFilter) { return String.Empty; }
            return "*";
        }

        /// <summary>
        /// Parents must not be null here. Example: parent (folder, a), Name "cfg" and Type "xml"
        /// give "folder\a\cfg.xml"; with Name null and asFilter true the result is
        /// "folder\a\*.xml".
        /// </summary>
        public string AsPath(bool asFilter) {
            var sb = new StringBuilder();
            foreach(var p in Parents) {
                sb.AppendFormat("{0}\\{1}\\", EscapePathPart(p.Type, asFilter), EscapePathPart(p.Name, asFilter));
            }
            var name = EscapePathPart(Name, asFilter);
            var type = EscapePathPart(Type, asFilter);
            // The tail is skipped only in plain form when both parts are null or empty, so the
            // path then ends with the last parent's backslash.
            if (!String.IsNullOrEmpty(name) || !String.IsNullOrEmpty(type)) {
                sb.AppendFormat("{0}.{1}", name, type);
            }
            return sb.ToString();
        }

        public override string ToString() {
            return AsPath(false);
        }
        public string ToString(bool asFilter) {
            return AsPath(asFilter);
        }

        public FileKey AddParent(string type, string name = null) {
            Parents.Add(new FileParent { Index = Parents.Count, Type = type, Name = name });
            return this;
        }

        public FileKey AddParentForFilter(string type = null, string name = null, bool exactOrder = true) {
            // With exactOrder false the parent gets Index -1 instead of its position.
            Parents.Add(new FileParent { Index = exactOrder ? Parents.Count : -1, Type = type, Name = name });
            return this;
        }

        public bool Equals(FileKey other)
        {
            if (other == null) { return false; }
            if (!string.Equals(Type, other.Type)) { return false; }
            if (!string.Equals(Name, other.Name)) { return false; }
            if (!Parents.EqualsSorted(other?.Parents, o => o)) { return false; }
            return true;
        }
    }
}
