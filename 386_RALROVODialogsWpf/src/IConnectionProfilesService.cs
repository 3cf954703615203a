using System.Collections.Generic;

namespace RALROVO.Dialogs.Wpf
{
    /// <summary>
    /// The interface for connection profiles service
    /// </summary>
    public interface IConnectionProfilesService
    {
        /// <summary>
        /// Gets the connection profiles.
        /// </summary>
        IEnumerable<ConnectionProfile> GetConnectionProfiles();

        /// <summary>
        /// Removes the connection profiles.
        /// </summary>
        /// <param name="connectionProfiles">The connection profiles.</param>
        void RemoveConnectionProfiles(IEnumerable<ConnectionProfile> connectionProfiles);

        /// <summary>
        /// Saves the connection profiles.
        /// </summary>
        /// <param name="connectionProfiles">The connection profiles.</param>
        void SaveConnectionProfiles(IEnumerable<ConnectionProfile> connectionProfiles);

        /// <summary>
        /// Saves the recently used connection profile.
        /// </summary>
        /// <param name="connectionProfile">The connection profile.</param>
        void SaveRecentlyUsedConnectionProfile(ConnectionProfile connectionProfile);
    }
}
