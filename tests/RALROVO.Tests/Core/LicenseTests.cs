/*
 * Checks three ways a licence is refused: no licence file in the directory, a file whose signature
 * does not verify against the public key, and a licence whose expiration has passed. xUnit makes a
 * new instance for each test, so each test gets its own temp directory, created in the constructor
 * and deleted in Dispose. LicenseXml produces the licence body by serializing a default
 * ProductLicense with the product's serializer, letting the caller edit the XML root, and
 * returning the result as UTF-8 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Xml;
using Xunit;

namespace RALROVO.Tests.Core
{
    // Only refusals: no licence file or key is made here. The key is the DB server's public key
    // from its own code (289 ServerImplementation).
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// Public key that signatures are verified against, held in the XML key-value form that the
        /// ProductLicense methods take.
        /// </summary>
        private const string DbServerPublicKey = "<DSAKeyValue><P>10ygZ68HqDiuKyz8tMIn5h3MuCNfMz9bf8snye93DXvh4Ef8bYOGpDkKrc/i9NjvSpAyUQSAATNOJGg4pHEEHwgz8itsGDlvcZpMeT1Ud3rIZSzqNyULY0RbmDfw5VzQ849PVGUqM9FmeSpLN3ISv6FXyqIhEpLo54x+UGg/daE=</P><Q>twaejfLSyG6SGs7ChHTz3rAJ4M8=</Q><G>eBlj3CBhZHk7z/4xdGW/F4BPwRjI4BUzB7ZpELXBH1IM6Y9Ib/JrvI3Pqn6l+Id3UHwk6ztMq8G7b6hPUnsw6IXy5lRniKqoItCux5/EyO0OdFWP+RlRHX/66vFcZPBLi8gT2eaALuImXjVvKcYaC7uox31QnFV72qOutrzi8cE=</G><Y>FVH5XPsaQu3fmwywQKBOsS28L76DbnrNq7lmnSq7x1biWPzdi2blwV1DW4STxR8gAiMyX9GGFEu++hp3Q+ZBhc5uUM/s6ZIeyTMSBhIxJTCxcsI+kPXca5SaWMbuKyIJdv2QncOkVpKj14o9bxsggx2fo2byQGk+7QYKzjnGrp0=</Y><J>AAAAAS0kJdVYT6xHE13nTEwQYmtmVnDpkVIYui+JlulCcDVnu2sZW0RnefcVlYpFMSSeMf9xPzZolzXya7OXNisvlqh0eDKffh1/PhrQLObPqR9dDmuAkuQtMNkNk4jxNHD4/eqVdgT//uPk9XxYYA==</J><Seed>RUxDRZY471JxsX/laHcoOSc5UWs=</Seed><PgenCounter>pQ==</PgenCounter></DSAKeyValue>";
        /// <summary>
        /// A Guid in the name keeps each test's directory separate from the others.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "ralrovo-lic-" + Guid.NewGuid().ToString("N"));

        public LicenseTests() => Directory.CreateDirectory(m_Dir);
        public void Dispose() => Directory.Delete(m_Dir, true);

        private static byte[] LicenseXml(Action<XElement> change)
        {
            var stream = new MemoryStream();
            new RalrovoXmlSerializer(stream, null).WriteRoot(Licenses.LicenseNamespace, "license", new ProductLicense());
            // The decoded text can begin with a byte order mark character. It is trimmed so that
            // XDocument.Parse sees the XML declaration first.
            var doc = XDocument.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
            change(doc.Root);
            return System.Text.Encoding.UTF8.GetBytes(doc.ToString());
        }

        [Fact]
        public void No_licence_file_is_refused()
        {
            Assert.Null(ProductLicense.FindLicenseOnDiskAndCheckIt(m_Dir, null, DbServerPublicKey));
            // When there is no licence, the first flag chooses the outcome: with true the check
            // throws, and with false it returns false.
            Assert.Throws<UnauthorizedAccessException>(() => ProductLicense.CheckModuleLicense(null, true, true));
            Assert.False(ProductLicense.CheckModuleLicense(null, false, true));
        }

        [Fact]
        public void Licence_whose_signature_does_not_verify_is_refused()
        {
            // Attributes are found by local name, so the edit works whatever namespace prefix the
            // serializer used.
            var data = LicenseXml(root => root.SetAttributeValue(root.Attributes().First(a => a.Name.LocalName == "productId").Name, "JalmeDor DB"));
            var path = Path.Combine(m_Dir, "forged.lic");
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                // File layout as written here: the Int32 byte count of the XML, the XML bytes,
                // then 40 zero bytes in the signature's place, which cannot verify.
                bw.Write(data.Length);
                bw.Write(data);
                bw.Write(new byte[40]);
            }
            // Loading the file directly throws. The directory search over the same file returns
            // null instead, so the search does not pass that exception to its caller.
            Assert.Throws<CryptographicException>(() => ProductLicense.LoadSigned(path, DbServerPublicKey));
            Assert.Null(ProductLicense.FindLicenseOnDiskAndCheckIt(m_Dir, null, DbServerPublicKey));
        }

        [Fact]
        public void Expired_licence_is_refused()
        {
            var data = LicenseXml(root =>
            {
                var expiration = root.Attributes().First(a => a.Name.LocalName == "expiration");
                // The value is written in the XML UTC form so that reading it back gives the same
                // instant. The date lies long in the past.
                expiration.Value = XmlConvert.ToString(new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc), XmlDateTimeSerializationMode.Utc);
            });
            // The licence is read back through the same serializer, so CheckIt runs on a
            // deserialized object and not on a file. The exception message must mention expiry.
            var license = new RalrovoXmlSerializer(new MemoryStream(data), null).ReadRoot<ProductLicense>(Licenses.LicenseNamespace, "license");
            Assert.Equal(new DateTime(2001, 1, 1), license.Expiration.Date);
            var e = Assert.Throws<UnauthorizedAccessException>(() => license.CheckIt());
            Assert.Contains("expired", e.Message);
        }
    }
}
