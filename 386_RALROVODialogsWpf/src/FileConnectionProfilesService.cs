/*
 * Stores connection profiles as one XML file per profile in a single directory. It also maintains
 * a special recently used profile file that holds a copy of whichever profile was last selected.
 * Loading tags each profile with its file path under the FILENAME metadata key and marks the
 * recently used profile as selected. Saving and removing rely on these metadata tags to pick
 * target paths and to delete stale files. Names become file names after invalid characters are
 * replaced.
 */
namespace RALROVO.Dialogs.Wpf
{
    using RALROVO.Core.Persistence.Xml;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    public class FileConnectionProfilesService : IConnectionProfilesService
    {
        #region <> Constants & Default Values <>
        /// <summary>
        /// The default storage location is a fixed subfolder under the machine-wide common
        /// application data folder.
        /// </summary>
        static string DIRECTORY_JalmeDorCommonConnectionProfilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\JalmeDor\\Common\\ConnectionProfiles";
        static char[] m_InvalidFilenameCharacters = Path.GetInvalidFileNameChars();
        /// <summary>
        /// A profile loaded from a file whose path ends with this name is treated as the recently
        /// used profile.
        /// </summary>
        public static string FILENAME_RecentlyUsedConnectionProfile = "RecentlyUsed.ConnectionProfile";

        #region <Xml Constants>
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/Common";
        public const string XML_NODE_connectionProfileFilePersistantContainer = "connectionProfileFilePersistantContainer";
        #endregion
        public const string FILEEXTENSION_ConnectionProfile = "ConnectionProfile";
        #region <Metadata Keys>
        /// <summary>
        /// This key holds the full path a profile was loaded from or saved to. It drives file
        /// deletion on rename and removal.
        /// </summary>
        public const string MEATADATAKEY_FILENAME = "FILENAME";
        #endregion
        #endregion

        #region <> Fields <>
        string m_ConnectionProfilesDirectory;
        #endregion

        #region <> Constructors <>
        public FileConnectionProfilesService()
            : this(DIRECTORY_JalmeDorCommonConnectionProfilesDirectory)
        {

        }
        /// <summary>
        /// Creates the directory, including any missing parent folders, when it does not exist yet,
        /// so the later enumeration and writes have a target.
        /// </summary>
        public FileConnectionProfilesService(string connectionProfilesDirectory)
        {
            m_ConnectionProfilesDirectory = connectionProfilesDirectory;
            CheckConnectionProfilesDirectory();
        }
        void CheckConnectionProfilesDirectory()
        {
            if (!Directory.Exists(m_ConnectionProfilesDirectory))
            {
                Directory.CreateDirectory(m_ConnectionProfilesDirectory);
            }
        }
        #endregion

        #region <> Methods <>
        /// <summary>
        /// Scans only the top level of the directory for files with the profile extension. It
        /// always returns a recently used profile, creating an unsaved empty one when no such file
        /// loads.
        /// </summary>
        public IEnumerable<ConnectionProfile> GetConnectionProfiles()
        {
            List<ConnectionProfile> connectionProfiles = new List<ConnectionProfile>();
            ConnectionProfile recentlyUsedConnectionProfile = null;
            foreach (string filename in Directory.EnumerateFiles(m_ConnectionProfilesDirectory, String.Format("*.{0}", FILEEXTENSION_ConnectionProfile), SearchOption.TopDirectoryOnly))
            {
                // Any file that fails to open or parse is skipped silently and left out of the
                // result.
                try
                {
                    ConnectionProfile connectionProfile = new RalrovoXmlSerializer(filename).ReadRoot<ConnectionProfile>(XML_NAMESPACE, XML_NODE_connectionProfileFilePersistantContainer);
                    connectionProfile.SetMetadata(MEATADATAKEY_FILENAME, filename);
                    // The match uses the path suffix. For example, a path like
                    // "...\\RecentlyUsed.ConnectionProfile" qualifies.
                    if (filename.EndsWith(FILENAME_RecentlyUsedConnectionProfile))
                        recentlyUsedConnectionProfile = connectionProfile;
                    connectionProfiles.Add(connectionProfile);
                }
                catch
                {

                }
            }
            // The fallback profile has no FILENAME metadata and is not written to disk here.
            if (recentlyUsedConnectionProfile == null)
            {
                recentlyUsedConnectionProfile = new ConnectionProfile();
                connectionProfiles.Add( recentlyUsedConnectionProfile);
            }
            // Whatever name was stored in the file, the recently used profile is shown under the
            // localized resource string. It is flagged as both recently used and selected.
            recentlyUsedConnectionProfile.Name = Resources.FileConnectionProfilesService.RecentlyUsed;
            recentlyUsedConnectionProfile.SetMetadata(ConnectionProfile.MEATADATAKEY_RECENTLYUSED, true);
            recentlyUsedConnectionProfile.SetMetadata(ConnectionProfile.MEATADATAKEY_IS_SELECTED, true);
            return connectionProfiles;
        }
        /// <summary>
        /// Profiles without a FILENAME tag were never stored and are skipped. For tagged profiles,
        /// the tag is removed and the file is deleted when it exists.
        /// </summary>
        public void RemoveConnectionProfiles(IEnumerable<ConnectionProfile> connectionProfiles)
        {
            foreach (ConnectionProfile connectionProfile in connectionProfiles)
            {
                if (connectionProfile.ContainsMetadataKey(MEATADATAKEY_FILENAME))
                {
                    string filename = (string)connectionProfile.GetMetadata(MEATADATAKEY_FILENAME);
                    connectionProfile.RemoveMetadata(MEATADATAKEY_FILENAME);
                    if (File.Exists(filename))
                        File.Delete(filename);
                }
            }
        }
        /// <summary>
        /// Writes every ordinary profile to its own file, then copies the chosen profile into the
        /// recently used file. The recently used profile is never written under its own name.
        /// </summary>
        public void SaveConnectionProfiles(IEnumerable<ConnectionProfile> connectionProfiles)
        {
            ConnectionProfile selectedConnectionProfile = null;
            foreach (ConnectionProfile connectionProfile in connectionProfiles)
            {
                // Flags are checked in list order, so the last profile flagged selected wins. For
                // example, for the list [RecentlyUsed(selected), Plant(selected)], Plant is
                // chosen.
                if (connectionProfile.ContainsMetadataKey(ConnectionProfile.MEATADATAKEY_IS_SELECTED) && (bool)connectionProfile.GetMetadata(ConnectionProfile.MEATADATAKEY_IS_SELECTED))
                    selectedConnectionProfile = connectionProfile;
                if (connectionProfile.ContainsMetadataKey(ConnectionProfile.MEATADATAKEY_RECENTLYUSED) && (bool)connectionProfile.GetMetadata(ConnectionProfile.MEATADATAKEY_RECENTLYUSED))
                {
                    // The recently used profile serves as the choice only when no selected profile
                    // has been seen before it in the list.
                    if (selectedConnectionProfile == null)
                        selectedConnectionProfile = connectionProfile;
                }
                else
                    SaveConnectionProfile(connectionProfile);
            }
            if (selectedConnectionProfile != null)
                SaveRecentlyUsedConnectionProfile(selectedConnectionProfile);
        }
        /// <summary>
        /// Modifies the passed profile in place: it takes the localized recently used name, the
        /// recently used flag and the fixed recently used path. GetFilename therefore returns that
        /// path.
        /// </summary>
        public void SaveRecentlyUsedConnectionProfile(ConnectionProfile connectionProfile)
        {
            connectionProfile.Name = Resources.FileConnectionProfilesService.RecentlyUsed;
            connectionProfile.SetMetadata(ConnectionProfile.MEATADATAKEY_RECENTLYUSED, true);
            string recentlyUsedConnectionProfileFilename = String.Format("{0}\\{1}", m_ConnectionProfilesDirectory, FILENAME_RecentlyUsedConnectionProfile);
            connectionProfile.SetMetadata(FileConnectionProfilesService.MEATADATAKEY_FILENAME, recentlyUsedConnectionProfileFilename);
            SaveConnectionProfile(connectionProfile);
        }
        /// <summary>
        /// Writes the file first and only then deletes any previous file, so a failed write leaves
        /// the old file in place.
        /// </summary>
        void SaveConnectionProfile(ConnectionProfile connectionProfile)
        {
            string filename = GetFilename(connectionProfile);
            RalrovoXmlSerializer ralrovoXmlSerializer = new RalrovoXmlSerializer(filename);
            ralrovoXmlSerializer.WriteRoot(XML_NAMESPACE, XML_NODE_connectionProfileFilePersistantContainer, connectionProfile);
            // When the profile was renamed, the old file is deleted. For example, after renaming A
            // to B, B.ConnectionProfile is written and A.ConnectionProfile is removed.
            if (connectionProfile.ContainsMetadataKey(MEATADATAKEY_FILENAME))
            {
                string previousFilename = (string)connectionProfile.GetMetadata(MEATADATAKEY_FILENAME);
                if (previousFilename != filename)
                    File.Delete(previousFilename);
            }
            FileInfo fileInfo = new FileInfo(filename);
            FileSecurity fileSecurity = fileInfo.GetAccessControl();
            // Grants the built-in Users group full control, so any local account can later rewrite
            // or delete the file.
            fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
            fileInfo.SetAccessControl(fileSecurity);
        }
        /// <summary>
        /// A recently used profile keeps the path stored in its FILENAME metadata. Every other
        /// profile gets a path built from its sanitized Name.
        /// </summary>
        string GetFilename(ConnectionProfile connectionProfile)
        {
            string filename = connectionProfile.Name;
            if (connectionProfile.ContainsMetadataKey(ConnectionProfile.MEATADATAKEY_RECENTLYUSED) && (bool)connectionProfile.GetMetadata(ConnectionProfile.MEATADATAKEY_RECENTLYUSED))
                return (string)connectionProfile.GetMetadata(MEATADATAKEY_FILENAME);
            // Every character that the platform rejects in file names becomes an underscore. For
            // example, "A/B" becomes "<dir>\\A_B.ConnectionProfile".
            foreach (char character in m_InvalidFilenameCharacters)
                filename = filename.Replace(character, '_');
            filename = String.Format("{0}\\{1}.{2}", m_ConnectionProfilesDirectory, filename, FILEEXTENSION_ConnectionProfile);
            return filename;
        }
        #endregion
    }
}
