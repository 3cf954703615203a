/*
 * Groups RcLink read elements; all scheduling and element handling comes from the ReadGroup base
 * class.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    [SerializationGuid("4A39E92F-CE8A-476D-AA97-0B26B150469B")]
    public class RcLinkReadGroup : ReadGroup<RcLinkReadElement>
    {
        public RcLinkReadGroup()
            : base()
        {
        }
    }
}
