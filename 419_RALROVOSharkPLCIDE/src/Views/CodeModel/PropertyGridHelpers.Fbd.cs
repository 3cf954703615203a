using System;
using System.Collections.Concurrent;
using System.Reflection;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using StType = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    public static partial class PropertyGridHelpers
    {
        private static readonly ConcurrentDictionary<Tuple<StType, MethodInfo>, PropertyDefinitionBase> m_TargetValueProperties = new ConcurrentDictionary<Tuple<StType, MethodInfo>, PropertyDefinitionBase>();

        /// <summary>
        /// (369's FBD value rows while debugging): the value of the runtime info the delegate finds for
        /// each target (a node's variable in its graph's debug scope; none gives no value); set, it is that runtime
        /// info's value to write. Made by the type's descriptor, one per type and delegate.
        /// </summary>
        public static PropertyDefinitionBase GetCreateValueProperty(StType type, Func<object, VariableRuntimeInfo> runtimeInfo)
        {
            return m_TargetValueProperties.GetOrAdd(Tuple.Create(type, runtimeInfo.Method), key => Remember(type,
                GetDescriptor(type)?.CreateValueProperty<object>(DebugValuePrefix + ".Scope", type,
                    target => runtimeInfo(target)?.Value,
                    (target, data, pack) =>
                    {
                        var info = runtimeInfo(target);
                        if (info != null)
                            info.ValueToWrite = pack(data, info.Value);
                    })));
        }
    }
}
