/*
 * Holds a typed piece of image data: a type, a boxed scalar or an array of sub-values, and an
 * offset. Values are built through Create, which defers to the settable Factory when one is
 * installed, and they are formatted, encoded to bytes or cloned through their type. Equality
 * compares data by value, type by reference, offset, and sub-values element by element. A single
 * shared slot lets CreateRecycled reuse the one instance that Recycle handed back.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using RALROVO.Core.Nt.Boxing;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.ImageParser
{
    [DebuggerDisplay("data = {Data}, type = {Type}")]
    public class Value : IEquatable<Value>
    {
        public const Value None = null;

        /// <summary>
        /// Hash contributions for a null type, null data and a zero offset; they come from fresh
        /// objects rather than fixed numbers.
        /// </summary>
        private static int m_NullTypeHash = new object().GetHashCode();
        private static int m_NullDataHash = new object().GetHashCode();
        private static int m_EmptyOffsetHash = new object().GetHashCode();

        /// <summary>
        /// The one spare instance used by CreateRecycled, or null when the slot is empty.
        /// </summary>
        private static Value m_DummyValue;

        /// <summary>
        /// Initialized while Factory is still null, since Factory comes later in textual order, so
        /// this is always a plain Value with no type or data.
        /// </summary>
        public static readonly Value InvalidValue = Create(null, null, null);
        /// <summary>
        /// When set, Create builds every value through this delegate instead of the constructor.
        /// </summary>
        public static Func<Value[], ITypeDefinition, object, int, Value> Factory = null;

        public ITypeDefinition Type { get; private set; }
        public object Data { get; private set; }
        public Value[] SubData { get; private set; }

        public int Offset { get; private set; }

        public Value(Value[] subdata, ITypeDefinition type, object data, int offset = 0)
        {
            SubData = subdata;
            Type = type;
            Data = data;

            Offset = offset;
        }

        protected Value()
        {
        }

        public string Format()
        {
            // Prevent constructing a StringBuilder when formatting primitive types, for better performance
            if (Type is IPrimitiveType)
            {
                return Type.FormatData(this);
            }
            var sb = new StringBuilder();
            this.Type.FormatDataToBuffer(sb, this);
            return sb.ToString();
        }

        /// <summary>
        /// Allocates exactly Type.Size bytes and has the type encode this value in the requested
        /// byte order.
        /// </summary>
        public byte[] GenerateData(RALROVO.Core.Platforms.Endianness kind)
        {
            var buf = new byte[Type.Size];
            Type.EncodeData(kind, buf, this);

            return buf;
        }

        /// <summary>
        /// Only leaf values can be cloned; when SubData is set this throws NotSupportedException.
        /// The clone keeps Type and Offset and goes through Create, so an installed Factory
        /// applies.
        /// </summary>
        public Value CloneWithNewData(object data)
        {
            if (this.SubData != null)
                ThrowCloningUnsupported();
            return Create(this.SubData, this.Type, data, this.Offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Value CloneWithNewData<T>(T data) where T : unmanaged, IEquatable<T>
        {
            var boxedData = BoxingCache.GetBoxed(data);
            return CloneWithNewData(boxedData);
        }

        private void ThrowCloningUnsupported()
        {
            throw new NotSupportedException("CloneWithNewData is only supported for primitive values without SubData");
        }

        public static Value Create(Value[] subdata, ITypeDefinition type, object data, int offset = 0)
        {
            if (Factory != null)
                return Factory(subdata, type, data, offset);
            return new Value(subdata, type, data, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Value Create<T>(Value[] subdata, ITypeDefinition type, T data, int offset = 0) where T : unmanaged, IEquatable<T>
        {
            var boxedData = BoxingCache.GetBoxed(data);
            return Create(subdata, type, boxedData, offset);
        }

        /// <summary>
        /// Mixes the data hash with the type hash, multiplies by 1327, then mixes in the offset. A
        /// zero offset uses m_EmptyOffsetHash because XOR with 0's hash, which is 0, would leave
        /// the hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = GetDataHash(Data, SubData);
            if (Type != null)
            {
                hash ^= Type.GetHashCode();
            }
            else
            {
                hash ^= m_NullTypeHash;
            }

            hash *= 1327;

            if (Offset != 0)
            {
                hash ^= Offset.GetHashCode();
            }
            else
            {
                hash ^= m_EmptyOffsetHash;
            }

            return hash;
        }

        /// <summary>
        /// Non-null data alone decides the hash. Otherwise sub-values are folded in: start from
        /// length times 75431, XOR each element's data hash and multiply by 83, so two elements
        /// give ((150862 ^ h0) * 83 ^ h1) * 83. Element types and offsets are not included.
        /// </summary>
        private static int GetDataHash(object data, Value[] subData)
        {
            if (data != null)
                return data.GetHashCode() * 1395263;
            if (subData != null)
            {
                var hash = subData.Length * 75431;
                for (int i = 0; i < subData.Length; i++)
                {
                    var inner_val = subData[i];
                    hash ^= GetDataHash(inner_val.Data, inner_val.SubData);
                    hash *= 83;
                }

                return hash;
            }
            return m_NullDataHash;
        }

        public override bool Equals(object obj)
        {
            return obj is Value other && this.Equals(other);
        }

        /// <summary>
        /// Types must be the same instance, so two distinct type objects never compare equal even
        /// if they describe the same type. SubData matches when both are the same array, both null,
        /// or equal in length with equal elements; one null and one not is unequal.
        /// </summary>
        public bool Equals(Value other)
        {
            if (ReferenceEquals(other, this))
                return true;

            if (other is null)
                return false;

            if (!object.Equals(other.Data, this.Data))
                return false;

            if (!ReferenceEquals(other.Type, this.Type))
                return false;

            if (other.Offset != this.Offset)
                return false;

            var lsub = this.SubData;
            var rsub = other.SubData;
            if (ReferenceEquals(lsub, rsub))
                return true;

            if (lsub != null && rsub != null && lsub.Length == rsub.Length)
            {
                for (int i = 0; i < lsub.Length; i++)
                {
                    if (!lsub[i].Equals(rsub[i]))
                        return false;
                }

                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Value CreateRecycled(Value[] subData, ITypeDefinition type, object data, int offset)
        {
            var recycle = Interlocked.Exchange(ref m_DummyValue, null) ?? new Value();

            recycle.SubData = subData;
            recycle.Data = data;
            recycle.Type = type;
            recycle.Offset = offset;

            return recycle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Recycle(Value dummy)
        {
            dummy.Data = null;
            dummy.SubData = null;
            m_DummyValue = dummy;
        }
    }
}
