/*
 * Builds a hash fingerprint from a sequence of typed values. Each AddData overload turns its value
 * into bytes and hands them to AddData(byte[]). That method feeds the hash a running field index,
 * the byte length and then the bytes, so both field order and field boundaries change the result.
 * Finish closes the hash once. Only then can the result be read as raw bytes, as Base64 or as an
 * int hash code; the last two are computed once and cached.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.Core.Persistence.Fingerprint
{
    
    
    /// <summary>
    /// Returns itself from Finish as the IFingerprintResult view of the completed hash.
    /// </summary>
    public class FingerprintGenerator : IFingerprintResult, IDisposable
    {
        #region Fields

        /// <summary>
        /// Shared zero-length array used for null input, for AddNull and as the final block.
        /// </summary>
        private byte[] m_Empty = new byte[0];
       
        #endregion

        /// <summary>
        /// Without an argument, an internal MD5 is created and owned here. A supplied algorithm
        /// must report CanTransformMultipleBlocks or an ArgumentException is thrown, and it is left
        /// undisposed by Dispose.
        /// </summary>
        public FingerprintGenerator(HashAlgorithm customHashAlg = null)
        {
            m_ByCustomHash = (customHashAlg != null);
            if (!m_ByCustomHash)
            {
                m_HashAlg = MD5.Create();
            }
            else
            {
                if (!customHashAlg.CanTransformMultipleBlocks)
                {
                    throw new ArgumentException($"Given HashAlgorithm '{customHashAlg.GetType().Name}' does not support TransformMultipleBlocks.", "customHashAlg");
                }

                m_HashAlg = customHashAlg;
            }
        }

        public void Dispose()
        {
            // only internal MD5 object should be dispose here.
            if (!m_ByCustomHash)
            {
                m_HashAlg?.Dispose();
            }
        }
        
        #region Properties

        private bool m_Finished = false;

        private HashAlgorithm m_HashAlg
        {
            get;
            set;
        }
        private bool m_ByCustomHash;
        /// <summary>
        /// 1-based counter of added fields, incremented before each field is hashed.
        /// </summary>
        private int m_Index = 0;

        private string m_ResultAsBase64Hash;

        private int? m_ResultAsHashCode;

        public byte[] ResultAsBinaryHash
        {
            get
            {
                CheckFinished();
                return m_HashAlg.Hash;
            }
        }

        public string ResultAsBase64Hash
        {
            get
            {
                CheckFinished();
                if (m_ResultAsBase64Hash == null)
                {
                    m_ResultAsBase64Hash = System.Convert.ToBase64String(m_HashAlg.Hash);
                }
                return m_ResultAsBase64Hash;
            }
        }

        /// <summary>
        /// Folds the hash bytes from last to first: start at length + 1, then for each byte
        /// multiply by 257 and XOR the byte. With MD5's 16 bytes the start is 17, and the first
        /// step gives 17 * 257 = 4369 XOR hash[15].
        /// </summary>
        public int ResultAsHashCode
        {
            get
            {
                CheckFinished();
                if (!m_ResultAsHashCode.HasValue)
                {
                    var maxIndex = m_HashAlg.Hash.Length;
                    var i = maxIndex;
                    m_ResultAsHashCode = maxIndex + 1;
                    while (--i >= 0)
                    {
                        m_ResultAsHashCode = m_ResultAsHashCode * 257;
                        m_ResultAsHashCode = m_ResultAsHashCode ^ m_HashAlg.Hash[i];
                    }
                }
                return m_ResultAsHashCode.Value;
            }
        }

        public bool IsFinished
        {
            get { return m_Finished; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Guards every result property, so reading a result before Finish throws
        /// ArgumentException.
        /// </summary>
        private void CheckFinished()
        {
            if (!m_Finished)
                throw new System.ArgumentException("Finish method must be called first before obtain Fingerprint result.");
        }

        /// <summary>
        /// A second call throws. The empty final block completes the hash so that the result
        /// properties can read it.
        /// </summary>
        public IFingerprintResult Finish()
        {
            if (m_Finished)
                throw new System.Exception("FingerprintGenerator is already finished.");

            m_HashAlg.TransformFinalBlock(m_Empty, 0, 0);
            m_Finished = true;
            return this;
        }

        #region Internal methods

        public void AddData(byte[] bytes)
        {
            if (m_Finished)
                throw new System.Exception("Cannot add data into already finished FingerprintGenerator.");

            // Null is hashed as an empty field, so null input of any overload, AddNull and an
            // empty array all add the same bytes.
            if (bytes == null)
            {
                bytes = m_Empty;
            }
            // Write data to hash
            byte[] id = BitConverter.GetBytes (++m_Index);
            // Prefixing each field with its index and length keeps "ab","c" distinct from
            // "a","bc", since the hashed lengths are 2 then 1 versus 1 then 2.
            m_HashAlg.TransformBlock (id, 0, id.Length, id, 0);
            byte[] length = BitConverter.GetBytes(bytes.Length);
            m_HashAlg.TransformBlock(length, 0, length.Length, length, 0);
            m_HashAlg.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
        }

        #endregion

        public void AddNull()
        {
            AddData(m_Empty);
        }

        public void AddData(string value)
        {
            AddData(value == null ? null : System.Text.Encoding.UTF8.GetBytes(value));
        }

        public void AddData(bool? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(byte? value)
        {
            AddData(value == null ? null : new byte[] { value.Value });
        }

        public void AddData(char? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(short? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(ushort? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(int? value)
        {
            // BitConverter writes the platform's byte order, so fingerprints of numeric fields
            // follow that order.
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(uint? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(long? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(ulong? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(float? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        public void AddData(double? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value));
        }

        /// <summary>
        /// A non-null decimal adds four fields, one per int from GetBits, and so advances the index
        /// by four; a null adds a single empty field.
        /// </summary>
        public void AddData(decimal? value)
        {
            if (value == null)
            {
                AddData((byte[])null);
            }
            else
            {
                var bits = System.Decimal.GetBits(value.Value);
                for (int i = 0; i < bits.Length; i++)
                {
                    AddData(bits[i]);
                }
            }
        }

        public void AddData(System.DateTime? value)
        {
            // ToBinary keeps the DateTime Kind, so equal ticks with different Kind hash
            // differently.
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value.ToBinary()));
        }

        public void AddData(System.TimeSpan? value)
        {
            AddData(value == null ? null : System.BitConverter.GetBytes(value.Value.Ticks));
        }

        public void AddData(System.Guid? value)
        {
            AddData(value == null ? null : value.Value.ToByteArray());
        }

        #endregion
    }
}
