/*
 * Binds the generic device to the RcLink read group, read element and write element types.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink {
    [SerializationGuidAttribute("166A55C8-D8D9-44AD-8E41-E3D965BF3F1A")]
    public class RcLinkDevice : Device<RcLinkReadGroup, RcLinkReadElement, RcLinkWriteElement> {

    }
}
