using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Basic implementation of BuildHmiTemplateTargetBundleParameters for all Pc-Based templates.
    /// </summary>
    public abstract class BuildHmiTemplateBaseBundleParameters<THmiTemplate, TConnectionStorage>
        : TaskBundleParameters, IValidationResultEmitter
        where THmiTemplate : IHmiTemplate where TConnectionStorage : ConnectionInfoStorage
    {
        /// <summary>
        /// Guards m_Connections; every read of the dictionary shown here goes through this lock.
        /// </summary>
        protected readonly object m_MainLock = new object ();

        public abstract void RegisterConnection (Item device, HmiConnectionData connectionData);

        /// <summary>
        /// Gets the target device of the HMI-Template instance.
        /// </summary>
        /// <value>
        /// The target device.
        /// </value>
        public Item TargetDevice { get { return m_TargetDevice; } }
        private Item m_TargetDevice;

        /// <summary>
        /// Gets the HMI template to be built.
        /// </summary>
        /// <value>
        /// The target template.
        /// </value>
        public THmiTemplate TargetTemplate { get { return m_TargetTemplate; } }
        private THmiTemplate m_TargetTemplate;

        /// <summary>
        /// Determines wether the task bundle generates a self export.
        /// </summary>
        private bool m_IsSelfExport;

        /// <summary>
        /// Gets or sets the variable source, which is used to create the favorites.
        /// </summary>
        public Item VariableSource { get; set; }

        /// <summary>
        /// Gets or sets the result file to be stored.
        /// </summary>
        /// <value>
        /// The result file.
        /// </value>
        public FileInfo ResultFile { get; set; }

        /// <summary>
        /// Gets or sets the export culture.
        /// </summary>
        /// <value>
        /// The export culture.
        /// </value>
        private string m_ExportCulture;
        public string ExportCulture
        {
            get { return m_ExportCulture; }
            // Interlocked.Exchange publishes the new culture reference atomically for threads
            // reading it concurrently.
            set { Interlocked.Exchange (ref m_ExportCulture, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [contains error].
        /// </summary>
        /// <value>
        /// <c>true</c> if [contains error]; otherwise, <c>false</c>.
        /// </value>
        private bool m_ContainsError = false;
        public bool ContainsError
        {
            get { return m_ContainsError; }
            // ContainsError is sticky: once set to true it cannot be reset, and setting it to
            // false has no effect.
            set { if (value) m_ContainsError = true; }
        }

        /// <summary>
        /// Gets the parent parameters.
        /// </summary>
        /// <value>
        /// The parent parameters.
        /// </value>
        public TaskBundleParameters ParentParameters {  get { return m_ParentParameters; } }
        private TaskBundleParameters m_ParentParameters;

        /// <summary>
        /// Registered device Id's (item-id's).
        /// </summary>
        protected Dictionary<ItemReference, TConnectionStorage> m_Connections;

        /// <summary>
        /// Gets the DeployPlatform.
        /// </summary>
        /// <value>
        /// The deploy platform.
        /// </value>
        public DeployPlatformRegistration DeployPlatform {  get { return m_DeployPlatform; } }
        private DeployPlatformRegistration m_DeployPlatform;

        /// <summary>
        /// Workspace of the DeployPlatform
        /// </summary>
        private Workspace m_Workspace;

        /// <summary>
        /// Gets or sets the log category.
        /// </summary>
        /// <value>
        /// The log category.
        /// </value>
        private string m_LogCategory;
        public string LogCategory
        {
            get { return m_LogCategory; }
            set { m_LogCategory = value; }
        }

        /// <summary>
        /// Gets the workspace.
        /// </summary>
        /// <value>
        /// The workspace.
        /// </value>
        public Workspace Workspace { get { return m_Workspace; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildHmiTemplateBaseBundleParameters{THmiTemplate, TConnectionStorage}" /> class.
        /// </summary>
        /// <param name="targetDevice">The target device.</param>
        /// <param name="targetTemplate">The target template.</param>
        /// <param name="deployPlatform">The deploy platform.</param>
        /// <param name="parentParameters">The parent parameters.</param>
        public BuildHmiTemplateBaseBundleParameters (Item targetDevice, THmiTemplate targetTemplate, DeployPlatformRegistration deployPlatform, TaskBundleParameters parentParameters)
        {
            m_ParentParameters = parentParameters;
            m_DeployPlatform = deployPlatform;
            m_TargetDevice = targetDevice;
            m_TargetTemplate = targetTemplate;
            // Keyed by ItemReference, so lookups depend on that type's equality.
            m_Connections = new Dictionary<ItemReference, TConnectionStorage> ();
            m_Workspace = new Workspace ();
        }

        /// <summary>
        /// Gets the caps key for the native platform.
        /// </summary>
        /// <returns>The caps key for the native platform.</returns>
        public string GetCapsKey (DeployPlatform nativePlatform = null)
        {
            // A null nativePlatform is passed through unchanged to the platform manager.
            return DeployPlatformsManager.Current.GetCapsKey (m_DeployPlatform.Platform, nativePlatform); 
        }

        /// <summary>
        /// Factory method for creating validation result formats.
        /// </summary>
        /// <param name="validationResult">The validation result.</param>
        /// <param name="property">The property to format messages for.</param>
        /// <returns>A formatted string of the validation result.</returns>
        public virtual string FormatValidationResult (ValidationResult validationResult, PropertyDefinitionBase property)
        {
            var rangeResult = validationResult as RangeValidationResult;
            if (rangeResult != null)
            {
                // Example with property: "Memory: Usage 750/1000 (75%)". The percentage is printed
                // with at most one decimal place.
                return property != null ?
                    string.Format ("{0}: {1} {2}/{3} ({4:0.#}%)", property.GetMetadataDisplayName (), rangeResult.Message, rangeResult.Current, rangeResult.Max, rangeResult.Pct) :
                    string.Format ("{0} {1}/{2} ({3:0.#}%)", rangeResult.Message, rangeResult.Current, rangeResult.Max, rangeResult.Pct);
            }

            return property != null ? string.Format ("{0}: {1}", property.GetMetadataDisplayName (), validationResult.Message) : validationResult.Message;
        }

        /// <summary>
        /// Common helper method for emitting validation results.
        /// </summary>
        /// <param name="validationResult">The validation result.</param>
        /// <param name="property">The property to report errors in.</param>
        public void EmitValidationResult (
            ValidationResult validationResult,
            Item[] templateItems = null,
            int line = -1,
            int column = -1,
            PropertyDefinitionBase property = null,
            params FactoryPrototypeSetter[] traceProps
        )
        {
            if (validationResult == null)
                return;

            // Results below Information level are dropped silently.
            if (validationResult.Level < ValidationResult.Levels.Info)
                return;

            var msg = new CommonTraceEntryContent
            {
                Category = LogCategory,
                Item = TargetDevice,
                SubItems = templateItems ?? new Item[] { TargetTemplate.ParentItem },
                Message = FormatValidationResult (validationResult, property),
                Line = line,
                Column = column,
            };

            if (traceProps != null)
                System.Array.ForEach (traceProps, x => x.Property.Set (msg, x.Value));

            // Only Error level and above marks the bundle as failed; warnings and information do
            // not.
            if (validationResult.Level >= ValidationResult.Levels.Error)
            {
                ContainsError = true;
                CommonTaskHelpers.EmitError (msg, SharkIdeInfTraceTags.DeployEngine);
            }
            else if (validationResult.Level >= ValidationResult.Levels.Warning)
                CommonTaskHelpers.EmitWarning (msg, SharkIdeInfTraceTags.DeployEngine);

            else
                CommonTaskHelpers.EmitInfo (msg, SharkIdeInfTraceTags.DeployEngine);
        }

        /// <summary>
        /// Tries to get the connection storage.
        /// </summary>
        /// <param name="deviceRef">The device reference.</param>
        protected TConnectionStorage GetConnectionStorage (ItemReference deviceRef)
        {
            // Only the dictionary lookup is locked; the storage object returned is then used
            // outside this lock.
            lock (m_MainLock)
            {
                TConnectionStorage storage;
                m_Connections.TryGetValue (deviceRef, out storage);
                return storage;
            }
        }

        /// <summary>
        /// Determines whether [is self export].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is self export]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSelfExport ()
        {
            return m_IsSelfExport;
        }

        /// <summary>
        /// Sets the self export.
        /// </summary>
        public void SetSelfExport ()
        {
            m_IsSelfExport = true;
        }

        /// <summary>
        /// Gets the registered connection device reference ids.
        /// </summary>
        /// <returns></returns>
        public ItemReference [] GetRegisteredConnections ()
        {
            ItemReference [] result;
            lock (m_MainLock)
                result = m_Connections.Keys.ToArray ();

            return result;
        }

        /// <summary>
        /// Gets/ assigns a subconnection id.
        /// </summary>
        public bool TryGetConnection (ItemReference device, out int id, out HmiConnectionData connection)
        {
            TConnectionStorage storage = GetConnectionStorage (device);
            if (storage != null)
            {
                connection = storage.ConnectionData;
                id = storage.Id;
                return true;
            }

            // On a miss, id is -1 and connection is null.
            id = -1;
            connection = null;
            return false;
        }

        /// <summary>
        /// Gets parsed image from VM image (if device is a controller) or from exported image (in case of data source).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>Parsed image or null if parsing fails.</returns>
        public Image GetRetrieveImage (Item device)
        {
            // Returns null for devices that were never registered. The device itself must not be
            // null, because GetRef is called on it.
            TConnectionStorage deviceInfo = GetConnectionStorage (device.GetRef ());

            if (deviceInfo == null)
                return null;

            return deviceInfo.GetImage (device);
        }

        /// <summary>
        /// Gets IdMap from VM image (if device is a controller) or from exported image (in case of data source).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>IdMap or null if parsing fails.</returns>
        public object GetRetrieveIdMap (Item device)
        {
            TConnectionStorage deviceInfo = GetConnectionStorage (device.GetRef ());

            if (deviceInfo == null)
                return null;

            return deviceInfo.GetIdMap (device);
        }
    }

    /// <summary>
    /// Container for information associated with HMI connection.
    /// </summary>
    public class ConnectionInfoStorage
    {
        /// <summary>
        /// Declared for derived classes; nothing in this class takes it, and the lazy fields use
        /// Interlocked instead.
        /// </summary>
        protected readonly object m_PersonalLock = new object();

        private object m_Image;
        private object m_IdMap;

        public HmiConnectionData ConnectionData { get; private set; }
        public int Id { get; private set; }

        /// <summary>
        /// Creates new storage object.
        /// </summary>
        /// <param name="connectionData">The connection data.</param>
        public ConnectionInfoStorage (HmiConnectionData connectionData, int id)
        {
            ConnectionData = connectionData;
            Id = id;
            // UnsetValue marks "not yet computed", which lets a computed null (failed or
            // unsupported) be told apart from "never tried".
            m_Image = m_IdMap = PropertyDefinitionBase.UnsetValue;
        }

        /// <summary>
        /// Gets the ready to use image (parsed)
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>Parsed image or null if creation fails.</returns>
        public Image GetImage (Item device)
        {
            object img = m_Image;
            
            // Read once into a local, so the check and the return use the same value even if
            // another thread sets the field in between.
            if (img == PropertyDefinitionBase.UnsetValue)
                return InitParsedImage(device);

            return img as Image;
        }

        /// <summary>
        /// Gets the resource id map.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The Id map. Format is unknown to <see cref="ConnectionInfoStorage"/>.
        /// It must be converted to real 
        /// <see cref="SharkIdMap"/> by <see cref="SharkIdMapParser"/> to be used.</returns>
        public object GetIdMap (Item device)
        {
            object idMap = m_IdMap;

            if (idMap == PropertyDefinitionBase.UnsetValue)
                return InitIdMap(device);

            return idMap;
        }

        /// <summary>
        /// Initializes the fields for data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        protected void InitDataSourceData (Item dataSource)
        {
            // Locate executable image itself
            string ndsd = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get (dataSource);
            string path = DataSourceProperties.ExecutableImagePath.Get (dataSource);
            string absPath = FilePathHelpers.GetAbsolutePath (ndsd, path);

            FileInfo exeFile;
            // Constructing FileInfo throws on an invalid or null path; that case is treated as a
            // missing image.
            try
            {
                exeFile = new FileInfo (absPath);
            }
            catch
            {
                exeFile = null;
            }

            SharkExecutableImage img = null;
            if (exeFile != null)
            {
                try
                {
                    // Any load failure also ends as a null image rather than an exception.
                    img = ExternalImageCache.GetLoadImage (exeFile);
                }
                catch
                {
                    img = null;
                }
            }

            // Called even with null, so the fields move from UnsetValue to null and the load is
            // not retried on every access.
            InitFromDsImage(img);
        }

        /// <summary>
        /// Initializes the fields from exported image instead of HW-Tree image.
        /// </summary>
        /// <param name="exsImg">The image to be loaded.</param>
        protected virtual void InitFromDsImage (SharkExecutableImage exsImg)
        {
            if (exsImg == null)
            {
                // CompareExchange lets only the first initializer win. Image and IdMap are set
                // independently, so a concurrent initializer may set either one first.
                Interlocked.CompareExchange (ref m_Image, null, PropertyDefinitionBase.UnsetValue);
                Interlocked.CompareExchange (ref m_IdMap, null, PropertyDefinitionBase.UnsetValue);
                return;
            }

            // One executable image supplies both the parsed VM image and the communication id
            // section.
            Interlocked.CompareExchange (ref m_Image, exsImg.VmImageSection.ParsedImage, PropertyDefinitionBase.UnsetValue);
            Interlocked.CompareExchange (ref m_IdMap, exsImg.CommunicationUidSection, PropertyDefinitionBase.UnsetValue);
        }

        /// <summary>
        /// Retrieve parsed image from compilation information required by IDE.
        /// In case of data source it will create image from compiled exe file.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>Parsed image or null if creation fails.</returns>
        protected virtual Image InitParsedImage (Item device)
        {
            if (device.TypeId == "controller")
            {
                // If another thread has already stored a value, that value is kept and returned
                // instead of the one read here.
                Interlocked.CompareExchange (ref m_Image, CompilationProperties.ParsedVmImageProperty.Get(device), PropertyDefinitionBase.UnsetValue);
                return m_Image as Image;
            }
            else if (device.TypeId == "dataSource")
            {
                // Also fills m_IdMap, so a later GetIdMap call does not load the file a second
                // time.
                InitDataSourceData(device);
                return m_Image as Image;
            }

            // Any other device type caches null. Unlike the branches above, this is an
            // unconditional exchange.
            Interlocked.Exchange(ref m_Image, null);
            return null;
        }

        /// <summary>
        /// Gets the resource id map.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The Id map. Format is unknown to <see cref="ConnectionInfoStorage"/>.
        /// It must be converted to real 
        /// <see cref="SharkIdMap"/> by <see cref="SharkIdMapParser"/> to be used.</returns>
        protected virtual object InitIdMap (Item device)
        {
            if (device.TypeId == "controller")
            {
                Interlocked.CompareExchange (
                    ref m_IdMap,
                    CompilationProperties.PersistentVariableIdMapProperty.Get(device),
                    PropertyDefinitionBase.UnsetValue
                );
                // Returns the field rather than the local read, so every caller gets the winning
                // value.
                return m_IdMap;
            }
            else if (device.TypeId == "dataSource")
            {
                InitDataSourceData(device);
                return m_IdMap;
            }

            Interlocked.Exchange (ref m_IdMap, null);
            return null;
        }
    }
}
