/*
 * Declares this driver's serializable device type, binding the shared device base to the SPLC read
 * group, read element and write element types.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    [SerializationGuid("98852B06-322E-40B9-BECD-9B145E01F429")]
    public class SplcDevice : Device<SplcReadGroup, SplcReadElement, SplcWriteElement>
    {
        public SplcDevice()
            :
            base()
        {            
        }
    }
}
