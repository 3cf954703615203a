/*
 * Maps one raw variable value to a named state, identified by a numeric value, by an AND/NOP
 * bit-mask pair or by a text, and turns such a mapping into a string state id. StateMapping holds
 * the fields. Its Equals, GetHashCode and WriteTo share one rule per MappingType: a field that
 * does not identify the current kind, or that IsUnknownValue masks out, is not compared, hashed or
 * written. StateMappingHelper builds state ids from a mapping plus an ST elementary type or an
 * ITypeDefinition. It returns a fixed id for unknown values and the true/false literals for
 * boolean types.
 */
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Globalization;
using CompilerUtils = RALROVO.SharkPLC.Compiler.Utilities;
using CompilerBackend = RALROVO.SharkPLC.Compiler.Backend;
using STLib = RALROVO.SharkPLC.Compiler.STLib;
using Message = System.String;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// SerializationGuidAttribute.GetTypeGuid reads this GUID to produce
    /// IRalrovoSerializable.TypeId, so it identifies the type in serialized data.
    /// </summary>
    [SerializationGuidAttribute("2BB7EAEF-BBC7-4839-AE74-3C3C3FA57E47")]
    public class StateMapping : IStateMapping, IRalrovoSerializable, ICloneable, IEquatable<StateMapping>
    {
        #region Private data members

        /// <summary>
        /// Every attribute in ReadFrom and WriteTo uses this namespace, so reading and writing must
        /// agree on it.
        /// </summary>
        private const String XmlNamespace = "http://dev.vendor.example/shark-ide-2";

        /// <summary>
        /// Chooses whether Value, the two masks or Text identifies the state. Equals, GetHashCode,
        /// WriteTo and both GetStateId helpers branch on it.
        /// </summary>
        private StateMappingType m_MappingType;
        private decimal m_Value;
        private ulong m_AndMask;
        private ulong m_NopMask;
        private String m_Text;
        /// <summary>
        /// When set, equality, hashing and writing ignore the identifying field of the current kind
        /// (Text, the masks or Value), and GetStateId returns UnknownValueStateId.
        /// </summary>
        private bool m_IsUnknownValue;
        private bool m_IsDefaultState;

        #endregion

        #region Constructors

        public StateMapping() { }
        /// <summary>
        /// Copies every IStateMapping member through the setters. A null source throws
        /// NullReferenceException on the first member access.
        /// </summary>
        public StateMapping(IStateMapping stateMapping)
        {
            MappingType = stateMapping.MappingType;
            IsUnknownValue = stateMapping.IsUnknownValue;
            AndMask = stateMapping.AndMask;
            NopMask = stateMapping.NopMask;
            Value = stateMapping.Value;
            Text = stateMapping.Text;
            IsDefaultState = stateMapping.IsDefaultState;
        }

        #endregion

        #region Public properties

        /// <inheritdoc/>
        public StateMappingType MappingType { get { return m_MappingType; } set { m_MappingType = value; } }

        /// <inheritdoc/>
        public decimal Value { get { return m_Value; } set { m_Value = value; } }

        /// <inheritdoc/>
        public ulong AndMask { get { return m_AndMask; } set { m_AndMask = value; } }

        /// <inheritdoc/>
        public ulong NopMask { get { return m_NopMask; } set { m_NopMask = value; } }

        /// <inheritdoc/>
        public String Text { get { return m_Text; } set { m_Text = value; } }

        /// <inheritdoc/>
        public bool IsUnknownValue { get { return m_IsUnknownValue; } set { m_IsUnknownValue = value; } }

        /// <inheritdoc/>
        public bool IsDefaultState { get { return m_IsDefaultState; } set { m_IsDefaultState = value; } }

        #endregion

        /// <summary>
        /// Sets only Value and Text. MappingType, both masks and both flags keep their current
        /// values, so callers must set those separately.
        /// </summary>
        public virtual void Initialize(decimal value, String text)
        {
            m_Value = value;
            m_Text = text;
        }

        /// <summary>
        /// Mirrors Equals so that equal mappings hash alike: a field that Equals skips for the
        /// current MappingType, or because IsUnknownValue is set, is skipped here too. Null text is
        /// hashed as empty, which is allowed because equal hashes need not mean equal objects.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(MappingType);
            hashCode.Add(IsUnknownValue);
            switch (MappingType)
            {
                case StateMappingType.TextMapping:
                    if (!IsUnknownValue)
                        hashCode.Add(Text ?? string.Empty);
                    // Value is hashed even for an unknown text mapping, matching Equals, which
                    // always compares it for this kind.
                    hashCode.Add(Value);
                    break;
                case StateMappingType.Mask:
                    if (!IsUnknownValue)
                        {
                        hashCode.Add(AndMask);
                        hashCode.Add(NopMask);
                        }
                    hashCode.Add(Text ?? string.Empty);
                    break;
                case StateMappingType.Value:
                default:
                    if (!IsUnknownValue)
                        hashCode.Add(Value);
                    hashCode.Add(Text ?? string.Empty);
                    break;
            }
            hashCode.Add(IsDefaultState);
            return hashCode.ToHashCode();
        }

        public override bool Equals(object obj)
        {
            // The type test rejects null and any non-StateMapping before the typed overload runs.
            return obj is StateMapping && Equals(obj as StateMapping);
        }

        public bool Equals(StateMapping other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // Requires the exact runtime type, so a derived instance never equals a plain
            // StateMapping with the same fields. This keeps Equals symmetric.
            if (other.GetType() != GetType())
                return false;

            // Both instances must agree on kind and unknown flag first, because the switch below
            // reads only this instance's MappingType.
            if (other.IsUnknownValue != IsUnknownValue || other.MappingType != MappingType)
                return false;

            switch (MappingType)
            {
                case StateMappingType.TextMapping:
                    if (!IsUnknownValue && !Equals(other.Text, Text))
                        return false;
                    if (other.Value != Value)
                        return false;
                    break;
                case StateMappingType.Mask:
                    if (!IsUnknownValue && (!Equals(other.AndMask, AndMask) || !Equals(other.NopMask, NopMask)))
                        return false;
                    if (!Equals(other.Text, Text))
                        return false;
                    break;
                case StateMappingType.Value:
                default:
                    if (!IsUnknownValue && !decimal.Equals(other.Value, Value))
                        return false;
                    if (!Equals(other.Text, Text))
                        return false;
                    break;
            }
            return other.IsDefaultState == IsDefaultState;
        }

        /// <summary>
        /// Makes a shallow copy. Every field declared here is a value type or an immutable string,
        /// so the clone shares no mutable state with the source.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        #region IRalrovoSerializable Members

        /// <inheritdoc/>
        string IRalrovoSerializable.DefaultName => GetType().Name;

        /// <inheritdoc/>
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <inheritdoc/>
        public virtual void ReadFrom(IReader reader)
        {
            // Every attribute is read whatever the kind, with a default when it is absent, so
            // fields that WriteTo skipped come back as these defaults. MappingType is not read
            // here.
            IsUnknownValue = reader.ReadValueAsAttribute(XmlNamespace, "isUnknownValue", false);
            AndMask = reader.ReadValueAsAttribute(XmlNamespace, "andMask", 0UL);
            NopMask = reader.ReadValueAsAttribute(XmlNamespace, "nopMask", 0UL);
            Value = reader.ReadValueAsAttribute(XmlNamespace, "value", decimal.Zero);
            Text = reader.ReadValueAsAttribute(XmlNamespace, "text", StateMappingHelper.GetTextStateId(""));
            IsDefaultState = reader.ReadValueAsAttribute(XmlNamespace, "isDefaultState", false);
        }

        /// <inheritdoc/>
        public virtual void WriteTo(IWriter writer)
        {
            // Writes only the fields that Equals compares for the current MappingType, plus the
            // two flags.
            writer.WriteValueAsAttribute(XmlNamespace, "isUnknownValue", IsUnknownValue, false);
            switch (MappingType)
            {
                case StateMappingType.TextMapping:
                    if (!IsUnknownValue)
                        writer.WriteValueAsAttribute(XmlNamespace, "text", Text);
                    writer.WriteValueAsAttribute(XmlNamespace, "value", Value);
                    break;
                case StateMappingType.Mask:
                    if (!IsUnknownValue)
                    {
                        writer.WriteValueAsAttribute(XmlNamespace, "andMask", AndMask);
                        writer.WriteValueAsAttribute(XmlNamespace, "nopMask", NopMask);
                    }
                    writer.WriteValueAsAttribute(XmlNamespace, "text", Text);
                    break;
                case StateMappingType.Value:
                default:
                    if (!IsUnknownValue)
                        writer.WriteValueAsAttribute(XmlNamespace, "value", Value);
                    writer.WriteValueAsAttribute(XmlNamespace, "text", Text);
                    break;
            }
            writer.WriteValueAsAttribute(XmlNamespace, "isDefaultState", IsDefaultState, false);
        }

        #endregion

        public override string ToString()
        {
            // The cast selects the ElementaryType overload. A null type sends value mappings to
            // the invariant-culture branch, so Value 1 shows as "1" rather than "true".
            return SH.Format("{0} → '{1}'", this.GetStateId((STLib.ElementaryType)null), Text);
        }
    }

    public static class StateMappingHelper
    {
        public const String UnknownValueStateId = "(UNKNOWN_VALUE)";

        public const String TrueLiteral = "true";
        public const String FalseLiteral = "false";

        public static String GetMaskStateId(ulong andMask, ulong nopMask)
        {
            return SH.Format("({0},{1})", andMask, nopMask);
        }
        /// <summary>
        /// A text id is the text itself, with null turned into an empty string.
        /// </summary>
        public static String GetTextStateId(String text)
        {
            return text ?? string.Empty;
        }


        /// <summary>
        /// An unknown value wins over everything else. For value mappings the id depends on the
        /// type. For BOOL, 0 gives "false", 1 gives "true", and out-of-range values such as 2 give
        /// "2". Types whose generic type is AnyInt are formatted with "F0", so 42 gives "42". A
        /// null or any other type uses the invariant culture, so 1.5 gives "1.5". Unlisted kinds
        /// throw NotImplementedException.
        /// </summary>
        public static String GetStateId(StateMappingType mappingType, ulong andMask, ulong nopMask, decimal value, String text, bool isUnknownValue, SharkPLC.Compiler.STLib.ElementaryType valueType)
        {
            if (isUnknownValue)
                return UnknownValueStateId;
            switch (mappingType)
            {
                case StateMappingType.Mask:
                    return GetMaskStateId(andMask, nopMask);
                case StateMappingType.Value:
                    if (valueType != null && STLib.ElementaryType.Bool.Equals(valueType))
                    {
                        if (value < decimal.Zero || value > decimal.One)
                            return value.ToString(CultureInfo.InvariantCulture); // Invalid value!
                        return value == decimal.Zero ? FalseLiteral : TrueLiteral;
                    }
                    else if ((valueType != null) && (BackendHelpers.GetTypeGenericType(valueType) == STLib.GenericType.AnyInt))  // an integer value
                    {
                        return value.ToString("F0");
                    }
                    else
                        return value.ToString(CultureInfo.InvariantCulture);
                case StateMappingType.TextMapping:
                    return GetTextStateId(text);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns null for a null mapping. With clearNopMask set, NopMask is replaced by 0, so two
        /// mask mappings that differ only in their NOP bits produce the same id.
        /// </summary>
        public static String GetStateId(this IStateMapping stateMapping, SharkPLC.Compiler.STLib.ElementaryType valueType, bool clearNopMask = false)
        {
            return stateMapping == null
                ? null
                : GetStateId(stateMapping.MappingType, stateMapping.AndMask,
                    clearNopMask ? 0UL : stateMapping.NopMask, stateMapping.Value,
                    stateMapping.Text, stateMapping.IsUnknownValue, valueType);
        }

        /// <summary>
        /// A type that is not an INumericType arrives as null in the overload below.
        /// </summary>
        public static String GetStateId(this IStateMapping mapping, ITypeDefinition type)
        {
            return mapping.GetStateId(type as INumericType);
        }
        /// <summary>
        /// Follows the raw-field rules, but judges the type through ITypeDefinition. A boolean kind
        /// maps 0 to "false" and 1 to "true". Any other boolean value, such as 2, falls through to
        /// the invariant string "2". Integer types use "F0", and unhandled kinds throw via
        /// Exceptions.UnhandledEnumValue.
        /// </summary>
        public static String GetStateId(this IStateMapping mapping, INumericType numericType)
        {
            if (mapping == null)
                return null;
            if (mapping.IsUnknownValue)
                return StateMappingHelper.UnknownValueStateId;

            switch (mapping.MappingType)
            {
                case StateMappingType.Mask:
                    return GetMaskStateId(mapping.AndMask, mapping.NopMask);
                case StateMappingType.Value:
                    if (IsBooleanKind(numericType))
                    {
                        if (mapping.Value == decimal.Zero)
                            return StateMappingHelper.FalseLiteral;
                        else if (mapping.Value == decimal.One)
                            return StateMappingHelper.TrueLiteral;
                    }
                    else if (numericType.IsInteger)
                    {
                        return mapping.Value.ToString("F0");
                    }
                    return mapping.Value.ToString(CultureInfo.InvariantCulture);
                case StateMappingType.TextMapping:
                    return mapping.Text ?? string.Empty;
                default:
                    throw Exceptions.UnhandledEnumValue("MappingType", mapping.MappingType);
            }
        }





        /// <summary>
        /// A type counts as boolean when it is a DataTypeSection whose elementary kind resolves to
        /// a bool kind, or when it is CommunicationModel.BoolType. Anything else, including null,
        /// is not boolean.
        /// </summary>
        static bool IsBooleanKind(this ITypeDefinition type)
        {
            if (type is DataTypeSection dts && dts.TryGetElementaryTypeKind(out STLib.ElementaryType.Kind kind) && kind.IsBoolKind())
                return true;

            if (type is CommunicationModel.BoolType)
                return true;

            return false;
        }

    }
}
