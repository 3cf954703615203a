using System;
using System.Reflection;

namespace RALROVO.Core.Plugins
{
    /// <summary>
    /// Informace o pluginu
    /// </summary>
    public struct PluginAssemblyInfo
    {
        /// <summary>
        /// Assembly, kde je definovana pluginova trida
        /// </summary>
        public Assembly ImplementingAssembly;
        /// <summary>
        /// Trida umoznujici vytvorit instanci
        /// </summary>
        public Type ImplementingType;
    }
}
