using System;
using System.Collections.Concurrent;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using StType = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    /// <summary>
    /// Written from its callers (283's variable browser rules, global variable dialog and instance
    /// initial value; 369's FBD fields) and from 419's metadata of the names it gives them: the value of a
    /// variable model as one controller reads it ("Temporary.Value.Debug." and the controller's id, which the
    /// metadata's display name reads back; set, it is the runtime info's value to write), and a value edited as
    /// ST initializer text ("Temporary.Value.ST", through the caller's delegates); both made by the type's
    /// descriptor, one per type and controller or key. The rules generators give each such property the
    /// descriptor's rules (in the grid, or in a dialog).
    /// </summary>
    public static partial class PropertyGridHelpers
    {
        private const string DebugValuePrefix = "Temporary.Value.Debug";
        private const string StValueName = "Temporary.Value.ST";

        private static readonly ConcurrentDictionary<Tuple<StType, ItemReference>, PropertyDefinitionBase> m_ControllerValueProperties = new ConcurrentDictionary<Tuple<StType, ItemReference>, PropertyDefinitionBase>();
        private static readonly ConcurrentDictionary<Tuple<string, StType>, PropertyDefinitionBase> m_StValueProperties = new ConcurrentDictionary<Tuple<string, StType>, PropertyDefinitionBase>();
        private static readonly ConcurrentDictionary<PropertyDefinitionBase, StType> m_PropertyTypes = new ConcurrentDictionary<PropertyDefinitionBase, StType>();

        public static readonly SimplePropertyGridRulesGenerator ValueRulesGenerator = new ValueRules(false);
        public static readonly SimplePropertyGridRulesGenerator DialogValueRulesGenerator = new ValueRules(true);

        public static bool IsValueProperty(PropertyDefinitionBase prop) => prop != null && prop.Name.StartsWith(DebugValuePrefix);

        public static PropertyDefinitionBase GetCreateValueProperty(StType type, ItemReference controller)
        {
            return m_ControllerValueProperties.GetOrAdd(Tuple.Create(type, controller), key => Remember(type,
                GetDescriptor(type)?.CreateValueProperty<VariableModel>(DebugValuePrefix + "." + controller.ItemId, type,
                    model => RuntimeInfoManager.Current.Get(controller, model).Value,
                    (model, data, pack) =>
                    {
                        var info = RuntimeInfoManager.Current.Get(controller, model);
                        info.ValueToWrite = pack(data, info.Value);
                    })));
        }

        public static PropertyDefinitionBase GetCreateSTValueProperty<T>(string key, StType type, Func<T, string> getter, Action<T, string> setter)
            where T : class
        {
            return m_StValueProperties.GetOrAdd(Tuple.Create(key, type), k => Remember(type,
                GetDescriptor(type)?.CreateValueProperty<T>(StValueName, type, getter, setter)));
        }

        /// <summary>The same of a variable model (283's instance initial value).</summary>
        public static PropertyDefinitionBase GetCreateSTValueProperty(string key, StType type, Func<VariableModel, string> getter, Action<VariableModel, string> setter)
            => GetCreateSTValueProperty<VariableModel>(key, type, getter, setter);

        private static IStTypePropertyGridDescriptor GetDescriptor(StType type)
            => type == null ? null : StTypeDescriptorManager.Current.GetDescriptor<IStTypePropertyGridDescriptor>(type);

        private static PropertyDefinitionBase Remember(StType type, PropertyDefinitionBase property)
        {
            if (property != null)
                m_PropertyTypes[property] = type;
            return property;
        }

        private sealed class ValueRules : SimplePropertyGridRulesGenerator
        {
            private readonly bool m_Dialog;

            public ValueRules(bool dialog)
            {
                m_Dialog = dialog;
            }

            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (!m_PropertyTypes.TryGetValue(prop, out var type))
                    return EmptyRules<T>();
                var descriptor = GetDescriptor(type);
                var value = IsValueProperty(prop);
                return (m_Dialog
                    ? (value ? descriptor.CreateDialogRules(type, prop) : descriptor.CreateDialogStRules(type, prop))
                    : (value ? descriptor.CreateRules(type, prop) : descriptor.CreateStRules(type, prop))) ?? EmptyRules<T>();
            }
        }
    }
}
