/*
 * Supplies version strings imported from the MEF container under the two contract names held as
 * constants. A single private instance composes itself against GlobalContext.Container when the
 * type is first initialized. The static getters read that instance and return an empty string when
 * nothing was exported, because AllowDefault leaves the property null instead of failing
 * composition.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Versioning
{
    public class VersionInformationImportKeys
    {
        public const string VersionFromReleaseNotesShort = "VersionInformationImportKeys.VersionFromReleaseNotesShort";
        public const string VersionFromReleaseNotesFull = "VersionInformationImportKeys.VersionFromReleaseNotesFull";
    }

    public sealed class VersionInformationImports
    {
        [Import(VersionInformationImportKeys.VersionFromReleaseNotesShort, AllowDefault = true)]
        private string ImportedVersionShort { get; set; }

        [Import(VersionInformationImportKeys.VersionFromReleaseNotesFull, AllowDefault = true)]
        private string ImportedVersionFull { get; set; }

        private VersionInformationImports()
        {
            // Composition fills the private import properties; it runs while the static field
            // initializes, so GlobalContext.Container must already hold its exports when the type
            // is first touched.
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }

        /// <summary>
        /// Created once per app domain, so every getter and Current see the same imported values.
        /// </summary>
        private static readonly VersionInformationImports m_Current = new VersionInformationImports();

        public static string VersionFromReleaseNotesShort { get { return m_Current.ImportedVersionShort ?? string.Empty; } }

        public static string VersionFromReleaseNotesFull { get { return m_Current.ImportedVersionFull ?? string.Empty; } }

        public static VersionInformationImports Current { get { return m_Current; } }
    }
}
