/*
 * Describes a Piranha slave module type by its name and two byte lists, In and Out, both created
 * empty.
 */
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class SlaveModuleType
    {
        public string Name;
        public List<byte> In = new List<byte>();
        public List<byte> Out = new List<byte>();        
    }
}
