using System;
using System.Collections.Concurrent;
using System.Reflection;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using ElementaryType = RALROVO.SharkPLC.Compiler.STLib.ElementaryType;
using StType = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    /// <summary>
    /// Written from its caller (371's manual mode switches a function block instance through its
    /// enable member, written as a value): the value of a variable's runtime info as a property, typed by the
    /// elementary type's CLR value (other types: object). Reading gives the value read; setting it asks for the
    /// value to be written (the runtime info's ValueToWrite). One property per type.
    /// </summary>
    public static partial class PropertyGridHelpers
    {
        private static readonly ConcurrentDictionary<StType, PropertyDefinitionBase> m_ValueProperties = new ConcurrentDictionary<StType, PropertyDefinitionBase>();

        public static PropertyDefinitionBase GetCreateValueProperty(StType type)
        {
            return m_ValueProperties.GetOrAdd(type, t => (PropertyDefinitionBase)typeof(PropertyGridHelpers)
                .GetMethod(nameof(CreateValueProperty), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(GetClrType(t)).Invoke(null, new object[] { t }));
        }

        private static PropertyDefinitionBase<T> CreateValueProperty<T>(StType type)
        {
            return new GetSetPropertyDefinition<T, VariableRuntimeInfo>("VariableRuntimeInfo.Value." + type,
                info => info.Value?.Data == null ? default(T) : typeof(T) == typeof(object) ? (T)info.Value.Data : (T)Convert.ChangeType(info.Value.Data, typeof(T)),
                (info, value) =>
                {
                    object data = info.Type is IPrimitiveType primitive ? Convert.ChangeType(value, primitive.ClrType) : value;
                    info.ValueToWrite = info.Value != null ? info.Value.CloneWithNewData(data) : Value.Create(null, info.Type, data);
                },
                PropertyFlags.Local);
        }

        private static Type GetClrType(StType type)
        {
            switch ((type as ElementaryType)?.Type)
            {
                case ElementaryType.Kind.BOOL: return typeof(bool);
                case ElementaryType.Kind.SINT: return typeof(sbyte);
                case ElementaryType.Kind.INT: return typeof(short);
                case ElementaryType.Kind.DINT: return typeof(int);
                case ElementaryType.Kind.LINT: return typeof(long);
                case ElementaryType.Kind.USINT: case ElementaryType.Kind.BYTE: return typeof(byte);
                case ElementaryType.Kind.UINT: case ElementaryType.Kind.WORD: return typeof(ushort);
                case ElementaryType.Kind.UDINT: case ElementaryType.Kind.DWORD: return typeof(uint);
                case ElementaryType.Kind.ULINT: case ElementaryType.Kind.LWORD: return typeof(ulong);
                case ElementaryType.Kind.REAL: return typeof(float);
                case ElementaryType.Kind.LREAL: return typeof(double);
                default: return typeof(object);
            }
        }
    }
}
