using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Link of a date-time gadget to the real-time clock of the device the page runs on, instead of
    /// a variable (GadgetProperties.UseTargetDeviceRTCProperty sets it as the gadget's Variable).
    /// It has no state: one shared <see cref="Instance"/>; the export binds it to the device's
    /// system date-time variable, and a page copied to another device keeps pointing at that
    /// device's clock.
    /// </summary>
    [SerializationGuid("3D6C2B1E-8E0A-4B6F-9A57-5C1E2D7F4A93")]
    public sealed class DeviceRTCLink : HmiLinkBase
    {
        public static readonly DeviceRTCLink Instance = new DeviceRTCLink();

        public DeviceRTCLink()
        {
        }

        public override object TargetObject => null;

        public override string PathPreview => GT._("Device clock");

        public override string FullPathPreview => PathPreview;

        public override bool Equals(object obj) => obj is DeviceRTCLink;

        public override int GetHashCode() => typeof(DeviceRTCLink).GetHashCode();

        public override object Clone() => Instance;

        public override void ReadFrom(IReader reader)
        {
        }

        public override void WriteTo(IWriter writer)
        {
        }
    }
}
