using RALROVO.SharkPLC.ExecutableImage.Net;

namespace RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix
{
    /// <summary>
    /// The SollaRix client driver specialized part.
    /// </summary>
    public class ZendetorSection : IntegrationDriverSection
    {
        #region Constructors
        /// <summary>
        /// Constructs this instance.
        /// Forwards the passed arguments to the IntegrationDriverSection to be initialized and passes the marker. 
        /// </summary>
        /// <param name="parent">The parent part to be initialized with a non empty allowed parent type array.</param>
        /// <param name="sectionCustomDataLikeVersion">The section (not specialized yet) custom data.</param>
        public ZendetorSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion) :
            base(parent, FqNameAndOffset.Empty, FqNameAndOffset.Empty, sectionCustomDataLikeVersion, Constants.Marker_Net_SollaRix)
        { }

        #endregion

        #region ImagePartBase overrides

        /// <summary>
        /// Factory method to create a device address.
        /// This method is called by the base IntegrationDriverSection during first time construction.
        /// It's virtual which means that could be overriden by the real driver in order to provide a real driver dependent device address implementation.
        /// </summary>
        /// <returns>A new instance of ZendetorDeviceAddress.</returns>
        public override DeviceAddress CreateDeviceAddress()
        {
            // Default device address with no driver, empty strings, false and zero values; these
            // stay in place for fields a version 1 section does not carry.
            return new ZendetorDeviceAddress(null, string.Empty, string.Empty, string.Empty, false, string.Empty, 0, 0, string.Empty, string.Empty, 0, string.Empty, 0, string.Empty);
        }
        /// <summary>
        /// Factory method to create a group address.
        /// This method is called by the base IntegrationDriverSection during first time construction.
        /// It's virtual which means that could be overriden by the real driver in order to provide a real driver dependent group address implementation.
        /// </summary>
        /// <returns>A new instance of ZendetorGroupAddress.</returns>
        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            // New groups start with float content and group id 0.
            return new ZendetorGroupAddress(group, string.Empty, GroupContent.FloatValue, 0);
        }

        /// <summary>
        /// Factory method to create a variables.
        /// This method is called by the driver each time the GUI asks to create a new variable within a reference frame group.
        /// It's virtual which means that could be overriden by the real driver in order to provide a real driver dependent variable address implementation.
        /// </summary>
        /// <returns>A new instance of ZendetorVariableAddress.</returns>
        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            // New variables start as float values named "value" with Ccd 0 and no user mapped
            // variables.
            return new ZendetorVariableAddress(group, FqNameAndOffset.Empty, null, StTargetType.Real, ValueType.FloatValue, "value", 0);
        }

        #endregion
    }
}
