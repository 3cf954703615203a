namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    using System;
    using System.Text.RegularExpressions;

    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// The version of a code unit or device prototype (written from its callers). Its text
    /// form, as the property grids and the new-code-unit dialog ask for it, is "v{major}_{minor}"
    /// (e.g. "v1_2"), or "vNone" for <see cref="None"/>; a prototype id appends it as one more dotted
    /// segment. A new version of a code unit is (major, minor + 1). Versions are equal by value.
    /// </summary>
    public sealed class CodeVersion : IEquatable<CodeVersion>, IRalrovoSerializable
    {
        private const string NoneText = "vNone";
        private static readonly Regex VersionPattern = new Regex(@"^v(\d+)_(\d+)$");

        public static readonly CodeVersion None = new CodeVersion { IsNone = true };
        public static readonly CodeVersion Zero = new CodeVersion(0, 0);

        /// <summary>For reading from a saved document (a property value of a sealed type).</summary>
        public CodeVersion()
        {
        }

        public CodeVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public bool IsNone { get; private set; }

        public static bool TryParse(string text, out CodeVersion version)
        {
            if (text == NoneText)
            {
                version = None;
                return true;
            }

            var match = text == null ? null : VersionPattern.Match(text);
            if (match == null || !match.Success
                || !int.TryParse(match.Groups[1].Value, out int major)
                || !int.TryParse(match.Groups[2].Value, out int minor))
            {
                version = null;
                return false;
            }

            version = new CodeVersion(major, minor);
            return true;
        }

        public static CodeVersion Parse(string text)
        {
            if (!TryParse(text, out CodeVersion version))
                throw new FormatException("Version has to be in form 'v{number}_{number}' or 'vNone'");
            return version;
        }

        public override string ToString() => IsNone ? NoneText : $"v{Major}_{Minor}";

        public bool Equals(CodeVersion other) =>
            !(other is null) && IsNone == other.IsNone && (IsNone || (Major == other.Major && Minor == other.Minor));

        public override bool Equals(object obj) => Equals(obj as CodeVersion);

        public override int GetHashCode() => IsNone ? -1 : (Major << 16) ^ Minor;

        public static bool operator ==(CodeVersion a, CodeVersion b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(CodeVersion a, CodeVersion b) => !(a == b);

        #region IRalrovoSerializable

        public string DefaultName => "CodeVersion";

        public Guid TypeId => new Guid("0B0D7E21-6A55-4E0C-8F5B-4C8B7B3C9E12");

        public void ReadFrom(IReader reader)
        {
            var version = Parse(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "version", NoneText));
            Major = version.Major;
            Minor = version.Minor;
            IsNone = version.IsNone;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "version", ToString());
        }

        #endregion
    }
}
