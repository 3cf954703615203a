using System;
using System.Reflection;

namespace RALROVO.SCADA.Shared.Plugins
{
    /// <summary>
    /// PluginAssemblyInfo. Holds a plugin type and the assembly that implements it.
    /// </summary>
    public class PluginAssemblyInfo
    {
        public Assembly ImplementingAssembly;
        public Type ImplementingType;
    }
}
