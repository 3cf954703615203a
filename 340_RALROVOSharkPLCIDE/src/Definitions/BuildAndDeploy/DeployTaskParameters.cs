/*
 * Holds the state of deploying to one controller or terminal: the executable image, the data-point
 * bindings per item, the metadata extensions and a table of OEM parameter keys. Construction reads
 * the controller from the deploy result item and, unless an image is supplied, creates a fresh one
 * from the controller's byte order and id. GetParameterFileId turns an item and a parameter name
 * into a qualified name and hashes it to a 64-bit key. It records the name and data type under
 * that key in OemKeys, so later steps can look up what each key stands for.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Model.ObjectModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Hashes;
using RALROVO.Core.Persistence;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using TagBindings = RALROVO.Core.Persistence.SerializationHelpers.PersistentHashtable<string, bool>;
using DataPointBinding = RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters.DataPointBinding;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy
{
    /// <summary>
    /// Describes one OEM parameter key: its qualified name, its data type and a description that
    /// starts as an empty string.
    /// </summary>
    public class OemKeyMapping
    {
        private string m_Description;
        private string m_KeyName;
        private OemKeyDataType m_DataType;

        public string Description
        {
            get
            {
                return m_Description;
            }

            set
            {
                m_Description = value;
            }
        }

        public string KeyName
        {
            get
            {
                return m_KeyName;
            }

            set
            {
                m_KeyName = value;
            }
        }

        public OemKeyDataType DataType
        {
            get
            {
                return m_DataType;
            }

            set
            {
                m_DataType = value;
            }
        }

        public OemKeyMapping(string keyName, OemKeyDataType dataType)
        {
            m_Description = "";
            m_KeyName = keyName;
            m_DataType = dataType;
        }
    }

    public class DeployTaskParameters : TaskBundleParameters
    {
        /// <summary>
        /// Per-item binding gathered during deploy: the hardware variable in raw, unescaped and
        /// full-name forms, the user variables mapped to it in each direction by name and as
        /// resolved variables, and the transformation with its type pair.
        /// </summary>
        public class DataPointBinding
        {
            public Compiler.STLib.Type EffectiveType { get; set; }
            public string HwVariable { get; set; }
            public string HwVariableUnescaped { get; set; }
            public string HwVariableFullName { get; set; }
            public string[] FwdUserMappedVariableFqNames { get; set; }
            public string[] RevUserMappedVariableFqNames { get; set; }
            public Compiler.STLib.Variable[] FwdUserMappedVariables { get; set; }
            public Compiler.STLib.Variable[] RevUserMappedVariables { get; set; }
            public TransformParameters Transformation { get; set; }
            public Tuple<Compiler.STLib.Type, Compiler.STLib.Type> TransformationTypes { get; set; }
            /// <summary>
            /// Conversion that must be applied after a messasge has been received
            /// </summary>
            public string Conversion { get; set; }

            /// <summary>
            /// Conversion that must be applied before a message is transmitted
            /// </summary>
            public string RevConversion { get; set; }

            /// <summary>
            /// Combinations that associate a mapped variables with a conversion before was received
            /// </summary>
            public Tuple<string, string>[] MappedWithConversion { get; set; }

            /// <summary>
            /// Combinations that associated a mapped variables with a conversion before was sent
            /// </summary>
            public Tuple<string, string>[] RevMappedWithConversion { get; set; }
        }

        /// <summary>
        /// The dictionary is created with the instance and handed out directly, so callers add and
        /// read bindings through this reference.
        /// </summary>
        public Dictionary<Item, DataPointBinding> Bindings
        {
            get
            {
                return m_Bindings;
            }
        }

        public Dictionary<string, VlistExtension> MetadataExtensions { get; internal set; } = new Dictionary<string, VlistExtension>();

        /// <summary>
        /// Latches like the bundle flag: only true is stored, and false never clears an earlier
        /// error.
        /// </summary>
        public bool ContainsError
        {
            get
            {
                return m_ContainsError;
            }

            set
            {
                if (value == true)
                {
                    m_ContainsError = true;
                }
            }
        }

        /// <summary>
        /// Null when no deploy result item was given; otherwise the controller or terminal that the
        /// item names.
        /// </summary>
        public Item Controller
        {
            get
            {
                if (m_DeployPlatforms == null)
                {
                    return null;
                }

                return m_DeployPlatforms.ControllerOrTerminal;
            }
        }

        public DeployResultItem DeployPlatforms
        {
            get
            {
                return m_DeployPlatforms;
            }
        }

        public bool OnlineChanges;
        public bool DisableUploadEvent;
        private Dictionary<Item, DataPointBinding> m_Bindings = new Dictionary<Item, DataPointBinding>();

        /// <summary>
        /// Cleared by the first public assignment to RealHwControllerUniqueId; every assignment
        /// after that is ignored.
        /// </summary>
        private bool m_CanSetRealHwControllerUniqueId = true;
        public Dictionary<ulong, OemKeyMapping> OemKeys { get { return m_OemKeys; } }
        
        readonly Dictionary<ulong, OemKeyMapping> m_OemKeys = new Dictionary<ulong, OemKeyMapping>();

        /// <summary>
        /// Passes a null image, so the full constructor builds a new one.
        /// </summary>
        public DeployTaskParameters(DeployResultItem deployPlatforms, bool onlineChanges, bool disableUploadEvent, CancellationToken token) : this(deployPlatforms, onlineChanges, disableUploadEvent, (SharkExecutableImage)null, token)
        {
        }

        private bool m_ContainsError;
        private DeployResultItem m_DeployPlatforms;
        private string m_RealHwControllerUniqueId  = "";

        /// <summary>
        /// The constructor fills this from the controller id without going through the setter, so
        /// callers still get exactly one chance to replace it.
        /// </summary>
        public string RealHwControllerUniqueId
        {
            get { return m_RealHwControllerUniqueId; }
            set
            {
                if (m_CanSetRealHwControllerUniqueId)
                {
                    m_RealHwControllerUniqueId = value;
                    m_CanSetRealHwControllerUniqueId = false;
                }
            }
        }

        public SharkExecutableImage Image { get; private set; }

        public DeployTaskParameters(DeployResultItem deployPlatforms, bool onlineChanges, bool disableUploadEvent, SharkExecutableImage image, CancellationToken token) : base(token)
        {
            m_DeployPlatforms = deployPlatforms;

            OnlineChanges = onlineChanges;
            DisableUploadEvent = disableUploadEvent;
            var id = ItemProperties.IdProperty.Get(Controller);

            // Whole seconds since the Unix epoch, truncated to uint; for example, 1,700,000,000.9
            // elapsed seconds gives 1700000000. It is used only as the checksum of a newly created
            // image.
            var checksum = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Image = image;
            // An image is built only when none is passed in, with the controller's byte order and
            // id and with both communication sections attached; a supplied image is used as it is.
            if (image == null)
            {
                Image = new SharkExecutableImage(ControllerProperties.ByteOrder.Get(Controller), 12, id, checksum);
                Image.RealTimePartitionCommunications = new RealTimeCommunicationSection(Image, 2UL);
                Image.IntegrationPartitionCommunications = new IntegrationCommunicationSection(Image, 1UL);
            }
            m_RealHwControllerUniqueId = ItemProperties.IdProperty.Get(Controller).ToString();
        }

        /// <summary>
        /// Qualified name examples: a controller gives just the parameter name; an item S with
        /// parameter P gives S&gt;P; a group S under B under A gives A.B.S&gt;P; a device S under
        /// server V gives V.S&gt;P. A group or device that lacks the needed parents throws
        /// ArgumentNullException.
        /// </summary>
        public ulong GetParameterFileId(Item source, string parameterName, OemKeyDataType dataType)
        {
            var varname = source.TypeId == CmxNames.Item.Controller
                ? parameterName
                : source.GetName() + ">" + parameterName;

            if (source.TypeId == "group")
            {

                var parentLayer2 = source.Parent as Item;
                var parentLayer1 = parentLayer2?.Parent as Item;
                if (parentLayer1 != null && parentLayer2 != null)
                {
                    varname = parentLayer1.GetName() + "." + parentLayer2.GetName() + "." + varname;
                }
                else
                {
                    throw new ArgumentNullException("Parent", "Wrong source's parents");
                }
            }

            if (source.TypeId == "device" || source.TypeId == "hw.server.device")
            {
                var server = source.Parent as Item;
                if (server != null)
                {
                    varname = server.GetName() + "." + varname;
                }
                else
                {
                    throw new ArgumentNullException("Parent", "Wrong source's parents");
                }
            }

            // The key is the 64-bit FNV-1 hash of the name's UTF-8 bytes, so the same qualified
            // name yields the same key on every call.
            var res = RALROVO.Core.Hashes.FNV1.String64Bit(varname, System.Text.Encoding.UTF8);

            // Only the first call for a key records a mapping; repeating a name returns the same
            // key and leaves the stored data type unchanged, even when a different one is passed.
            if (!m_OemKeys.ContainsKey(res))
            {
                var keyValue = new OemKeyMapping(varname, dataType);
                m_OemKeys.Add(res, keyValue);
            }

            return res;
        }
    }
}
