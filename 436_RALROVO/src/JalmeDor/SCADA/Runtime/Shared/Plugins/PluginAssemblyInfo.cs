using System;
using System.Reflection;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins {

    public class PluginAssemblyInfo {
        public Assembly ImplementingAssembly ;
        public Type ImplementingType;
    }
}
