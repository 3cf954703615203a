/*
 * Holds one project's connection, queueing and overflow-buffer settings for a TorsaRix server, and
 * moves them to and from an XML file in the server's project storage. LoadConfigurationAsync
 * fetches the stored file and hands its stream to the serializer, which fills an instance through
 * ReadFrom. It then checks the URL before returning the instance. ReadFrom and WriteTo use the
 * same element names under one namespace, and ReadFrom rejects a file whose projId does not match
 * the owning project. The constructors set connection defaults only, and the properties let any
 * setting be edited without checks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    [ Obsolete( "Postupne prejdeme na TorsaRixConfigurationProfile" )]
    [ SerializationGuidAttribute( "F703741F-7C7E-4C17-AE18-882A1F447D14" ) ]
    public class ProjectTorsaRixConfiguration : IRalrovoSerializable
    {
        /// <summary>
        /// LoadConfigurationAsync, ReadFrom and WriteTo all use this namespace for the root and for
        /// every value, so they must stay in agreement.
        /// </summary>
        public const string ProjectTorsaRixConfigurationXmlNamespace = @"http://dev.jalmedor.eu/scada/torsarix-config";

        public ProjectTorsaRixConfiguration( Project project )
            : this( project, null )
        {
        }

        /// <summary>
        /// Only the URL, credentials and timeout get defaults here. The save, queue and overflow
        /// limits stay at zero, the flags at false and the overflow path at null until they are set
        /// through the properties or read from a file.
        /// </summary>
        public ProjectTorsaRixConfiguration( Project project, IServerEnvironment serverEnvironment )
        {
            m_Project = project;
            m_Url = DefaultTorsaRixServerUrl;
            m_UserName = @"root";
            m_Password = new PasswordEntry( PasswordEncoding.ClearText, @"root" );
            // m_DefaultCommTimeout is an instance field with an initializer, which runs before
            // this constructor body, so it already holds 30 seconds at this point.
            m_CommunicationTimeout = m_DefaultCommTimeout;
        }

        /// <summary>
        /// Returns null when no file is stored for the project. Throws ApplicationException when
        /// the file exists but is empty, cannot be read as this root, or holds a URL that
        /// System.Uri rejects, so a missing configuration is reported differently from a bad one.
        /// </summary>
        public static async Task< ProjectTorsaRixConfiguration > LoadConfigurationAsync( Project project, IServerEnvironment serverEnvironment )
        {
            System.Guid projId = project.Id;

            // The storage key combines the project id with a fixed file name, so each project has
            // exactly one such file.
            LoadFileResult lfr = await serverEnvironment.Storage.LoadFileAsync( ScadaDataId.ForProjectFile( projId, @"torsarixconfig" ) );

            if ( ( lfr.Exists ) && ( lfr.HasData ) )
            {
                // The root element name is the same one DefaultName returns. The project and
                // environment are passed to the serializer together with the stream.
                ProjectTorsaRixConfiguration cfg = new RalrovoXmlSerializer( lfr.File.FileStream ).ReadRoot< ProjectTorsaRixConfiguration >( ProjectTorsaRixConfigurationXmlNamespace, @"projectTorsaRixConfig", project, serverEnvironment );
                if ( cfg == null )
                    throw new System.ApplicationException( String.Format( @"TorsaRix configuration has bad format for project '{0}'.", projId ) );
                try
                {
                    // The Uri is built only to validate the text. Its constructor throws for null
                    // or for text that is not a valid absolute URI, and that exception is wrapped
                    // together with the project id and the URL.
                    new Uri( cfg.Url );
                }
                catch ( Exception ex )
                {
                    throw new System.ApplicationException( String.Format( @"TorsaRix configuration for project '{0}' contains invalid URL '{1}'.", projId, cfg.Url ), ex );
                }
                return ( cfg );
            }
            else if ( !lfr.Exists )
            {
                // Exists and HasData are both true in the branch above, so reaching this point
                // with Exists true means the file is present but empty, which falls to the throw
                // below.
                return ( null );
            }
            else
            {
                throw new System.ApplicationException( String.Format( @"TorsaRix configuration is empty for project '{0}'.", projId ) );
            }
        }

        #region IRalrovoSerializable members

        /// <summary>
        /// GetType() takes the guid from the attribute on the runtime type rather than on this
        /// declared class.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid( GetType() );

        public String DefaultName => @"projectTorsaRixConfig";

        public void ReadFrom( IReader reader )
        {
            // A missing attribute reads as Guid.Empty, which fails the check for any project whose
            // id is not empty.
            System.Guid fileProjId = reader.ReadValueAsAttribute< System.Guid >( ProjectTorsaRixConfigurationXmlNamespace, @"projId", System.Guid.Empty );
            if ( m_Project.Id != fileProjId )
                throw new ArgumentException( @"Bad projId in the hw configuration settings of the project: " + m_Project.Name );

            // Missing elements take the defaults given in these calls, such as 500 records per
            // save, a queue of 2000 or a 30-second timeout. These are not the values a newly
            // constructed instance starts with.
            m_Url = reader.ReadValueAsElement< string >( ProjectTorsaRixConfigurationXmlNamespace, @"url", DefaultTorsaRixServerUrl );
            m_UserName = reader.ReadValueAsElement< string >( ProjectTorsaRixConfigurationXmlNamespace, @"userName", @"admin" );
            // The password has no default here, unlike the other values.
            m_Password = reader.ReadObject< PasswordEntry >( ProjectTorsaRixConfigurationXmlNamespace, @"password" );

            m_MaxValueRecordsInOneSave = reader.ReadValueAsElement< int >( ProjectTorsaRixConfigurationXmlNamespace, @"maxSaveCount", 500 );
            m_MaxValueRecordsQueueLength = reader.ReadValueAsElement<int>( ProjectTorsaRixConfigurationXmlNamespace, @"maxQueueLen", 2000 );
            m_FileOverflowBuffersEnabled = reader.ReadValueAsElement<bool>( ProjectTorsaRixConfigurationXmlNamespace, @"overflowBuffersEnabled", false );
            m_OverflowBuffersPath = reader.ReadValueAsElement<string>( ProjectTorsaRixConfigurationXmlNamespace, @"overflowBuffersPath", @"" );
            m_OverflowBuffersMaxSize = reader.ReadValueAsElement<int>( ProjectTorsaRixConfigurationXmlNamespace, @"overflowBuffersMaxSize", 50000 );
            m_CommunicationTimeout = reader.ReadValueAsElement< TimeSpan >( ProjectTorsaRixConfigurationXmlNamespace, @"commTimeout", m_DefaultCommTimeout );
            m_ReadOnly = reader.ReadValueAsElement< bool >( ProjectTorsaRixConfigurationXmlNamespace, @"readOnly", false );
            m_AsyncGetDataUnsupported = reader.ReadValueAsElement< bool >( ProjectTorsaRixConfigurationXmlNamespace, @"asyncGetDataUnsupported", false );
            m_UseSourcePropertyTimestamp = reader.ReadValueAsElement< bool >( ProjectTorsaRixConfigurationXmlNamespace, @"useSourcePropertyTimestamp", false );
        }

        /// <summary>
        /// Writes the same names that ReadFrom reads, with projId first as an attribute so that
        /// loading can check ownership. Any new setting needs a matching read with a default in
        /// ReadFrom.
        /// </summary>
        public void WriteTo( IWriter writer )
        {
            writer.WriteValueAsAttribute( ProjectTorsaRixConfigurationXmlNamespace, @"projId", m_Project.Id );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"url", m_Url );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"userName", m_UserName );
            writer.WriteObject( ProjectTorsaRixConfigurationXmlNamespace, @"password", m_Password );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"maxSaveCount", m_MaxValueRecordsInOneSave );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"maxQueueLen", m_MaxValueRecordsQueueLength );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"overflowBuffersEnabled", m_FileOverflowBuffersEnabled );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"overflowBuffersPath", m_OverflowBuffersPath );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"overflowBuffersMaxSize", m_OverflowBuffersMaxSize );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"commTimeout", m_CommunicationTimeout );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"readOnly", m_ReadOnly );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"asyncGetDataUnsupported", m_AsyncGetDataUnsupported );
            writer.WriteValueAsElement( ProjectTorsaRixConfigurationXmlNamespace, @"useSourcePropertyTimestamp", m_UseSourcePropertyTimestamp );
        }

        #endregion

        #region public properties
        public Project Project => m_Project;

        /// <summary>
        /// The setter stores the value unchecked, so an invalid URL is caught only when the file is
        /// loaded again through LoadConfigurationAsync.
        /// </summary>
        public String Url { get => m_Url; set => m_Url = value; }

        public String UserName { get => m_UserName; set => m_UserName = value; }

        public PasswordEntry Password { get => m_Password; set => m_Password = value; }

        public int MaxValueRecordsInOneSave { get => m_MaxValueRecordsInOneSave; set => m_MaxValueRecordsInOneSave = value; }

        public int MaxValueRecordsQueueLength { get => m_MaxValueRecordsQueueLength; set => m_MaxValueRecordsQueueLength = value; }

        public bool FileOverflowBuffersEnabled { get => m_FileOverflowBuffersEnabled; set => m_FileOverflowBuffersEnabled = value; }

        public string PathForOverflowBuffers { get => m_OverflowBuffersPath; set => m_OverflowBuffersPath = value; }

        public int OverflowBuffersMaxSize { get => m_OverflowBuffersMaxSize; set => m_OverflowBuffersMaxSize = value; }

        public TimeSpan CommunicationTimeout { get => m_CommunicationTimeout; set => m_CommunicationTimeout = value; }

        public bool ReadOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        public bool AsyncGetDataUnsupported { get => m_AsyncGetDataUnsupported; set => m_AsyncGetDataUnsupported = value; }

        public bool UseSourcePropertyTimestamp { get => m_UseSourcePropertyTimestamp; set => m_UseSourcePropertyTimestamp = value; }
        #endregion

        #region private data and methods

        /// <summary>
        /// Assigned only in the constructors. ReadFrom and WriteTo dereference it, so it must not
        /// be null.
        /// </summary>
        private Project m_Project;
        private String m_Url;
        private String m_UserName;
        private PasswordEntry m_Password;
        private int m_MaxValueRecordsInOneSave;
        private int m_MaxValueRecordsQueueLength;
        private bool m_FileOverflowBuffersEnabled = false;
        private String m_OverflowBuffersPath;
        private int m_OverflowBuffersMaxSize;
        private TimeSpan m_CommunicationTimeout;
        private TimeSpan m_DefaultCommTimeout = TimeSpan.FromSeconds( 30.0 );

        private bool m_ReadOnly;
        private bool m_AsyncGetDataUnsupported;
        private bool m_UseSourcePropertyTimestamp;
        #endregion

        #region static data and methods
        /// <summary>
        /// Used both as the constructor default and as the fallback when the url element is missing
        /// from a file.
        /// </summary>
        private const string DefaultTorsaRixServerUrl = @"http://localhost:9876/TorsaRixAccess";
        #endregion
    }
}
