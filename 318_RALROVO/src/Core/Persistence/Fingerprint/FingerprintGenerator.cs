using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.Core.Persistence.Fingerprint {
    /// <summary>
    /// Helper represents Fingerprint, which is:
    /// "A computerized alphanumeric string deterministically generated from supplied data."
    ///
    /// Generated Fingerprint is order-aware, length-defined and null-aware when extending data.
    /// </summary>
    public class FingerprintGenerator: IFingerprintResult, IDisposable {
        /// <summary>
        /// Indicates whether fingerprint operation is finished, i.e. whether the result is valid and current fingerprint object cannot be extended anymore.
        ///
        /// Returned value is true if current fingerprint object is finished (final), therefore all added data are already transformed and fingerprint result was already correctly determined. Current object cannot be extended anymore.
        ///
        /// Returned value is false, if current fingerprint object is in progress. Final fingerprint result is not determined yet and another data can be added into current object.
        /// </summary>
        public Boolean IsFinished {
            get {
                return m_Finished;
            }
        }

        private Boolean m_Finished;

        private Int32 m_Index;

        /// <summary>
        /// Returns result/actual hash/fingerprint as Base64 encoded string.
        /// Calling of method Finish() before calling ResultIn...()/...As..() method is required.
        /// </summary>
        /// <returns>Result hash/fingerprint</returns>
        public string ResultAsBase64Hash {
            get {
                CheckFinished();
                // The Base64 text is cached after the first read.
                if (m_ResultAsBase64Hash == null) {
                    m_ResultAsBase64Hash = Convert.ToBase64String(m_HashAlg.Hash);
                }
                return m_ResultAsBase64Hash;
            }
        }

        private string m_ResultAsBase64Hash;

        /// <summary>
        /// Returns result/actual hash/fingerprint as byte array.
        /// Calling of method Finish() before calling ResultIn...()/...As..() method is required.
        /// </summary>
        /// <returns>Result hash/fingerprint</returns>
        public byte[] ResultAsBinaryHash {
            get {
                CheckFinished();

                return m_HashAlg.Hash;
            }
        }

        /// <summary>
        /// Returns result/actual hash/fingerprint as Int-32 alternative.
        /// Calling of method Finish() before calling ResultIn...()/...As..() method is required.
        /// Hash-code hashing mechanism is a custom one and it was specifically chosen for Int-32 target.
        /// </summary>
        /// <returns>Result hash/fingerprint as Int-32 (hash-code hash alternative)</returns>
        public Int32 ResultAsHashCode {
            get {
                CheckFinished();

                // Computed once and cached; the value starts at 1 + hash length (17 for MD5), then
                // bytes are folded from last to first by multiplying by 257 and XOR-ing, with
                // unchecked Int32 wraparound.
                if (!m_ResultAsHashCode.HasValue) {
                    var hashAsBytes = m_HashAlg.Hash;
                    m_ResultAsHashCode = (1 + hashAsBytes.Length);
                    for (var i = (hashAsBytes.Length - 1); i >= 0; i--) {
                        m_ResultAsHashCode = m_ResultAsHashCode * 257;
                        m_ResultAsHashCode = m_ResultAsHashCode ^ hashAsBytes[i];
                    }
                }
                return m_ResultAsHashCode.Value;
            }
        }

        private Int32? m_ResultAsHashCode;


        private HashAlgorithm m_HashAlg { get; set; }

        private Boolean m_ByCustomHash;

        private Byte[] m_Empty = new Byte[0];

        /// <summary>
        /// MD5 is created and owned here when no algorithm is given; a custom algorithm must
        /// support multi-block transforms because every AddData call feeds several separate blocks.
        /// </summary>
        public FingerprintGenerator(HashAlgorithm customHashAlg = null) {
            m_ByCustomHash = (customHashAlg != null);

            if (!m_ByCustomHash) {
                m_HashAlg = MD5.Create();
            } else {
                if (!customHashAlg.CanTransformMultipleBlocks) {
                    throw new ArgumentException($"Given HashAlgorithm '{customHashAlg.GetType().Name}' does not support TransformMultipleBlocks.", nameof(customHashAlg));
                }
                m_HashAlg = customHashAlg;
            }
        }

        /// <summary>
        /// Only the internally created MD5 is disposed; a caller-supplied algorithm stays owned by
        /// the caller.
        /// </summary>
        public void Dispose() {
            if (!m_ByCustomHash) {
                m_HashAlg?.Dispose();
            }
        }

        private void CheckFinished() {
            if (!m_Finished) {
                throw new ArgumentException($"Finish method must be called first before obtain Fingerprint result.");
            }
        }

        /// <summary>
        /// Finish may run only once; the empty final block completes the hash so that Hash becomes
        /// readable, and after that no data can be added.
        /// </summary>
        public IFingerprintResult Finish() {
            if (m_Finished) {
                throw new Exception("FingerprintGenerator is already finished.");
            }
            m_HashAlg.TransformFinalBlock(m_Empty, 0, 0);
            m_Finished = true;
            return this;
        }

        /// <summary>
        /// Each value is framed as a running index, then its byte length, then its bytes, so the
        /// fingerprint depends on order and boundaries: "ab"+"c" and "a"+"bc" give different
        /// results.
        /// </summary>
        public void AddData(byte[] bytes) {
            if (m_Finished) {
                throw new Exception("Cannot add data into already finished FingerprintGenerator.");
            }

            // Null is hashed the same as an empty array (length 0), so AddNull, a null string and
            // an empty string all produce identical frames.
            if (bytes == null) {
                bytes = m_Empty;
            }

            {
                // The index is pre-incremented, so the first item is framed as 1.
                var arrIndex = BitConverter.GetBytes(++m_Index);
                m_HashAlg.TransformBlock(arrIndex, 0, arrIndex.Length, arrIndex, 0);
            }

            {
                var len = BitConverter.GetBytes(bytes.Length);
                m_HashAlg.TransformBlock(len, 0, len.Length, len, 0);
            }

            m_HashAlg.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
        }

        public void AddNull() {
            AddData(m_Empty);
        }

        public void AddData(String value) {
            AddData(value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        public void AddData(Boolean? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(Byte? value) {
            AddData(value == null ? null : new Byte[] { value.Value });
        }

        public void AddData(Char? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(Int16? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(UInt16? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(Int32? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(UInt32? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(Int64? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(UInt64? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(Single? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        public void AddData(Double? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value));
        }

        /// <summary>
        /// A decimal is added as its four GetBits integers, each framed as a separate item, so it
        /// advances the index by four while null advances it by one.
        /// </summary>
        public void AddData(Decimal? value) {
            if (value == null) {
                AddData((Byte[])null);
            } else {
                var arr = Decimal.GetBits(value.Value);
                for (int i = 0; i < arr.Length; ++i) {
                    AddData(arr[i]);
                }
            }
        }

        /// <summary>
        /// ToBinary keeps the DateTime Kind, so equal ticks with a different Kind give a different
        /// fingerprint.
        /// </summary>
        public void AddData(DateTime? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value.ToBinary()));
        }

        public void AddData(TimeSpan? value) {
            AddData(value == null ? null : BitConverter.GetBytes(value.Value.Ticks));
        }

        public void AddData(Guid? value) {
            AddData(value == null ? null : value.Value.ToByteArray());
        }
    }
}
