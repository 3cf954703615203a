/*
 * Provides a ResourcePlatform whose name and device key are fixed values passed to the
 * constructor. It always reports itself as valid with Release status, and its visibility hides it
 * from platform lists and from detection.
 */
using System.ComponentModel.Composition;
using System.Reflection;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public class TransitionalResourcePlatform : ResourcePlatform
    {
        #region Public properties

        private readonly string m_Name;
        public override string Name { get { return m_Name; } }

        private readonly string m_NameWithoutRevision;
        public override string NameWithoutRevision { get { return m_NameWithoutRevision; } }

        private readonly string m_UniqueDeviceKey;
        public override string UniqueDeviceKey { get { return m_UniqueDeviceKey; } }

        public override bool Valid { get { return true; } }

        public override LibraryElementStatus Status { get { return LibraryElementStatus.Release; } }

        public override PlatformVisibility Visibility { get { return PlatformVisibility.HideFromListAndDetection; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Passes an empty string to the base for the argument between the runtime name and the
        /// version name. The same name is stored for both Name and NameWithoutRevision, so those
        /// two properties never differ for this type.
        /// </summary>
        public TransitionalResourcePlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId, string resourceRuntimeName, string resourceVersionName, Assembly sourceAssembly, string name, string uniqueDeviceKey)
            : base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, string.Empty, resourceVersionName, sourceAssembly)
        {
            m_Name = name;
            m_NameWithoutRevision = name;
            m_UniqueDeviceKey = uniqueDeviceKey;
        }

        #endregion
    }
}
