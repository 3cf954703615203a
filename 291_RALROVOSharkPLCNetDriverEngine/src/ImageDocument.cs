/*
 * Wraps an executable image for JSON transport together with a SHA-512 hash of its bytes. The
 * constructor computes the hash. Check recomputes it with the stored algorithm and compares the
 * bytes. It throws when the image or hash is missing, the algorithm is unknown, or the hashes
 * differ.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class ImageDocument
    {
        [JsonPropertyName("image")] public byte[]             Image   { set; get; }
        [JsonPropertyName("hashAlg")] public HashAlgorithm    HashAlg { set; get; }
        [JsonPropertyName("hash")] public byte[]             Hash    { set; get; }

        public ImageDocument(byte[] image)
        {
            Image = image;
            SetupHash();
        }

        /// <summary>
        /// SHA512 is the only member, so any other value read from JSON makes CalculateHash throw.
        /// </summary>
        internal enum HashAlgorithm
        {
            SHA512,
        }

        private byte[] CalculateHash(HashAlgorithm algorithm) 
        {
            byte[] hash;
            // A null image gives a null hash instead of an exception; Check reports that case on
            // its own.
            if (Image != null)
            {
                if (algorithm == HashAlgorithm.SHA512)
                {
                    using (var sha512 = SHA512.Create())
                    {
                        hash = sha512.ComputeHash(Image);
                    }
                }
                else
                {
                    throw new System.ArgumentException($"Invalid hash algorithm: {algorithm}");
                }
            }
            else
            {
                return null;
            }
            return hash;
        }

        private void SetupHash()
        {
            HashAlg = HashAlgorithm.SHA512;
            Hash    = CalculateHash(HashAlg);
        }

        internal void Check()
        {
            if (Image == null)
            {
                throw new System.ArgumentNullException(nameof(Image));
            }
            var hashToCheck = CalculateHash(HashAlg);
            if (Hash == null)
            {
                throw new System.ArgumentNullException(nameof(Hash));
            }
            if (hashToCheck == null)
            {
                throw new System.ArgumentNullException(nameof(hashToCheck));
            }
            // Any difference in length or content fails; a SHA-512 digest is 64 bytes.
            if (!Hash.SequenceEqual(hashToCheck))
            {
                throw new System.ArgumentException("Invalid hash");
            }
        }
    }
}
