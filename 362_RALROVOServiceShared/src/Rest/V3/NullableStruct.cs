/*
 * Holds a value of type T together with a flag that records whether a value was given at all, so a
 * present null can be told apart from an absent value. A default-constructed instance, like
 * NoValue, is hollow. An implicit conversion from T always gives a present value, even for null.
 * Equality, hashing and ordering treat hollow instances as equal to each other and order them
 * before present ones. ToString and ToStringEx render absent, present null and present value
 * differently, and Reduce and HasAnySubValue defer to the value when it implements IReducible<T>.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.Service.Shared.Rest.V3
{
    [DebuggerDisplay("{DebuggerDisplay(),nq}")]
    [Serializable]
    public struct NullableStruct<T> : IComparable<NullableStruct<T>>,
                                      RALROVO.Core.Ntp.Interfaces.IToStringEx
    {
        // Variablen

        private readonly Boolean m_HasValue;

        private readonly T       m_Value;



        // statische Eigenschaften

        public static NullableStruct<T> NoValue      = new NullableStruct<T>(false);                // with no value, instance is "hollow" (but assigned)

        public static NullableStruct<T> DefaultValue = new NullableStruct<T>(true);                 // with value,    instance is "hollow" (but assigned)



        // Konstruktoren

        public NullableStruct (Boolean isDefined) : this(isDefined, default(T))
        {
        }

        public NullableStruct (Boolean isDefined, T value)
        {
            m_HasValue = isDefined;

            // A value passed with isDefined false is dropped, so a hollow instance never keeps
            // stale data.
            m_Value    = isDefined ? value : default(T);
        }



        // Eigenschaften

        public Boolean HasValue                                                                     // can be 'true', even if       'Value==null'
        {
            get 
            {
                return m_HasValue;
            }
        }

        public Boolean HasNotNullValue                                                              // is 'true' only if value is not null
        {
            get 
            {
                return m_HasValue && m_Value != null;
            }
        }


        public T Value                                                                              // can be 'null', but not if 'HasValue==false'
        {
            get 
            {
                // Reading Value on a hollow instance throws instead of returning default(T), so
                // callers check HasValue first or use ValueOrDefault or ValueOr.
                if (!m_HasValue)
                {
                    throw new InvalidOperationException("No value");
                }

                return m_Value;
            }
        }

        public T ValueOrDefault                                                                     // can be 'null'
        {
            get 
            {
                return m_HasValue ? m_Value : default(T);
            }
        }

        /// <summary>
        /// The fallback is used only when no value was given; a present null comes back as null and
        /// is not replaced.
        /// </summary>
        public T ValueOr(T defaultValue)                                                            // can be 'null'
        {
            return m_HasValue ? m_Value : defaultValue;
        }

        /// <summary>
        /// A present value counts (a present null too); a reducible object counts only when one of
        /// its slots does.
        /// </summary>
        public Boolean HasAnySubValue
        {
            get
            {
                return m_HasValue && (!(m_Value is IReducible<T> reducible) || reducible.HasAnySubValue);
            }
        }

        /// <summary>
        /// Drops the empty and null subtrees of a reducible value; any other value stays as it is.
        /// </summary>
        public NullableStruct<T> Reduce()
        {
            // A hollow instance returns the shared NoValue without looking at the stored value.
            if (!m_HasValue)
                return NoValue;
            return m_Value is IReducible<T> reducible ? reducible.Reduce() : this;
        }



        // Vergleiche

        public override Boolean Equals (Object other)
        {
            // Equality uses the default equality comparer, so two hollow instances are equal, and a
            // hollow instance differs from a present default.
            return other is NullableStruct<T> && EqualsCore((NullableStruct<T>)other);
        }

        private Boolean EqualsCore (NullableStruct<T> other)
        {
            if (m_HasValue != other.m_HasValue)
            {
                return false;
            }

            // Reached only when both flags match. Two hollow instances are equal without looking
            // at their values; otherwise the default comparer decides, so two present nulls are
            // equal too.
            return !m_HasValue || EqualityComparer<T>.Default.Equals(m_Value, other.m_Value);
        }

        public override Int32 GetHashCode()
        {
            // Hollow instances and present nulls both hash to 0, which agrees with EqualsCore
            // because equal instances always share both state and value.
            return m_HasValue && m_Value != null ? m_Value.GetHashCode() : 0;
        }



        // con/de/versions

        public static implicit operator NullableStruct<T> (T value)
        {
            // Assigning a T, even null, gives a present value, so a property set to null reads
            // back with HasValue true.
            return new NullableStruct<T>(true, value);
        }

        public static explicit operator T (NullableStruct<T> value)
        {
            // Goes through Value, so converting a hollow instance throws
            // InvalidOperationException.
            return value.Value;
        }



        // ToString, ToStringEx
                
        public override String ToString()
        {
            // Gives 'none' when hollow, 'null' for a present null and the value in single quotes
            // otherwise, so 5 becomes '5'.
            if (!m_HasValue)
            {
                return "none";
            }

            if (m_Value == null)
            {
                return "null";
            }

            return String.Format("'{0}'", m_Value);
        }

        public String DebuggerDisplay()
        {
            // Turns on every flag, so the debugger shows quotes, null and absent states, and type
            // details.
            return ToStringEx(true, true, true, true);
        }

        public String ToStringEx(Boolean withQuotes, Boolean showNull, Boolean showNone, Boolean showUnknownTypes)
        {
            if (!m_HasValue)
            {
                return showNone ? "no value" : "";
            }


            var type = typeof(T);

            var isGenericType  = type.IsGenericType;
            // Nullable<X> is itself a value type, so a T such as int? passes both this check and
            // type_IsValueType.
            var isNullable     = isGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);

            var type_IsValueType             = type.IsValueType;
            var type_IsValueType_OrIsNullable= type_IsValueType || isNullable;

            var type_isString  = type == typeof(string);
            var type_IsArray   = type.IsArray;

            var type_IsEnum    = type.IsEnum;

            var type_IsBool    = type == typeof(bool);


            // Only reference types and Nullable<> can hold null, so for them a null value is
            // reported here before any formatting.
            if (isNullable || !type_IsValueType_OrIsNullable)   // is a reference type or has configured nullable type
            {
                if (m_Value == null)
                {
                    return showNull ? "null value" : "";
                }
            }



            if (type_IsValueType_OrIsNullable)                  // is a value type, or nullable (struct or enum)
            {
                // The check compares typeof(T) itself. With withQuotes set, an int 5 prints as 5,
                // while a DateTime, a Guid or an int? holding 5 is wrapped in double quotes.
                var quotesNeeded = !type_IsEnum && 
                                   !type_IsBool && 
                                   type != typeof(int)  && type != typeof(uint)  &&
                                   type != typeof(long) && type != typeof(ulong) &&
                                   type != typeof(float) && type != typeof(double) &&
                                   type != typeof(byte) && type != typeof(sbyte) &&
                                   type != typeof(short) && type != typeof(ushort) &&
                                   type != typeof(decimal);                             

                return withQuotes && quotesNeeded ? String.Format("\"{0}\"", m_Value) 
                                                  : String.Format("{0}"    , m_Value);
            }



            // A generic reference type prints 'unknown' unless showUnknownTypes is set. List<> and
            // Dictionary<,> values then show their Count, read dynamically; any other generic type
            // gives an empty string.
            if (isGenericType)
            {
                if (!showUnknownTypes)
                {
                    return "unknown";
                }

                var genericType = type.GetGenericTypeDefinition();

                if (genericType == typeof(Nullable<>))
                {
                }
                else if (genericType == typeof(List<>))
                {
                    return String.Format("// type: List<>, count: {0}", ((dynamic)m_Value)!.Count);
                }
                else if (genericType == typeof (Dictionary<,>))
                {
                    return String.Format("// type: Dictionary<>, count: {0}", ((dynamic)m_Value)!.Count);
                }
                else
                {
                    return String.Empty;
                }
            }
            else if (type_isString)     // strings are also arrays (array of char)
            {
                // A string is the only reference type printed as its own text, in double quotes
                // when withQuotes is set.
                return withQuotes ? String.Format("\"{0}\"", m_Value)
                                  : String.Format("{0}"    , m_Value);
            }
            else if (type_IsArray && showUnknownTypes)
            {
                // https://learn.microsoft.com/en-us/dotnet/csharp/language-reference/builtin-types/value-types
                return String.Format("// type: {0}, length: {1}", type.Name, ((dynamic)m_Value)!.Length);
            }
            else
            {
                // Arrays reach this branch only when showUnknownTypes is false, so they print
                // 'unknown' too; with it set, an int[] of three items gives '// type: Int32[],
                // length: 3'.
                if (!showUnknownTypes)
                {
                    return "unknown";
                }

                // Any other reference type prints only its short type name, so a Uri value gives
                // '// type: Uri'.
                return "// type: " + type.Name;
            }

            return String.Empty;
        }



        // Operatoren

        public Int32 CompareTo (NullableStruct<T> other)
        {
            // Hollow instances sort before every present one and equal each other, so NoValue < 0
            // for int. Only two present values reach the default comparer, where null sorts
            // lowest.
            if (!m_HasValue)
            {
                return other.m_HasValue ? -1 : 0;
            }

            if (!other.m_HasValue)
            {
                return 1;
            }

            return Comparer<T>.Default.Compare(m_Value, other.m_Value);
        }

        public static Boolean operator == (NullableStruct<T> value1, NullableStruct<T> value2)
        {
            // == and != share EqualsCore, so they agree with Equals, including for two hollow
            // instances.
            return value1.EqualsCore(value2);
        }

        public static Boolean operator != (NullableStruct<T> value1, NullableStruct<T> value2)
        {
            return !value1.EqualsCore(value2);
        }

        public static Boolean operator > (NullableStruct<T> value1, NullableStruct<T> value2)
        {
            return value1.CompareTo(value2) >  0;
        }

        public static Boolean operator >= (NullableStruct<T> value1, NullableStruct<T> value2)
        {
            return value1.CompareTo(value2) >= 0;
        }

        public static Boolean operator < (NullableStruct<T> value1, NullableStruct<T> value2)
        {
            return value1.CompareTo(value2) <  0;
        }

        public static Boolean operator <= (NullableStruct<T> value1, NullableStruct<T> value2)
        {
            return value1.CompareTo(value2) <= 0;
        }
    }
}
