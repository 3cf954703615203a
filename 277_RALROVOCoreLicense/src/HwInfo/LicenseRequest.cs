/*
 * A license request that carries only a license number and is saved as an XML file with root
 * "licenseRequest". Static helpers create and check license numbers. A number is 16 base-36
 * characters, with the last one a checksum of the first fifteen.
 */
using System;
using System.IO;
using System.Text;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.License.HwInfo;

namespace RALROVO.Core.License.HwInfo
{
	[SerializationGuid("A21086C6-71A0-4AB1-8D1A-09CCD0EF77BC")]
	public class LicenseRequest : IRalrovoSerializable
	{
		private string m_LicenseNumber;

		public string LicenseNumber
		{
			get { return m_LicenseNumber; }
		}

		public LicenseRequest()
		{
		}
	
		public LicenseRequest(string licenseNumber)
		{
			m_LicenseNumber = licenseNumber;
		}

		/// <summary>
		/// Draws 16 random bytes and reduces each of the first 15 modulo 36, unless a prefix byte
		/// replaces it. It sums those 15 and stores the sum modulo 36 as the last value. Values 0–9
		/// become '0'–'9' (+48) and 10–35 become 'A'–'Z' (+55). For example, if the 15 values sum
		/// to 40, the last character is '4'. Prefix bytes go in unchanged, so they should lie in
		/// 0–35 to give valid characters.
		/// </summary>
		public static string CreateNewLicenseNumber(byte[] fixedPrefix)
		{
			byte[] nrBytes = new byte[16];
			using (var rand = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				rand.GetBytes(nrBytes);
			}
			int checkSum = 0;

			for (int i = 0; i < nrBytes.Length - 1; i++)
			{
				nrBytes[i] %= 36;

				if (fixedPrefix != null && i < fixedPrefix.Length)
				{
					nrBytes[i] = fixedPrefix[i];
				}

				checkSum += nrBytes[i];
			}

			nrBytes[nrBytes.Length - 1] = (byte)(checkSum % 36);

			StringBuilder result = new StringBuilder();

			for (int i = 0; i < nrBytes.Length; i++)
			{
				if (nrBytes[i] < 10)
				{
					result.Append((char)(nrBytes[i] + 48));
				}
				else
				{
					result.Append((char)(nrBytes[i] + 55));
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Maps each ASCII character back with −55 for 'A' and above and −48 otherwise, then sums
		/// the first 15 values. The last value must equal that sum modulo 36. For example, fourteen
		/// '0's, then '1', then '1' passes, because the sum is 1. Any length other than 16 returns
		/// false.
		/// </summary>
		public static bool CheckLicenseNumber(string licenseNumber)
		{
			byte[] nbs = System.Text.Encoding.ASCII.GetBytes(licenseNumber);

			if (nbs != null && nbs.Length == 16)
			{
				int checkSum = 0;

				for (int i = 0; i < nbs.Length; i++)
				{
					if (nbs[i] >= 'A')
					{
						nbs[i] -= 55;
					}
					else
					{
						nbs[i] -= 48;
					}

					if (i < nbs.Length - 1)
					{
						checkSum += nbs[i];
					}
					else
					{
						return nbs[i] == (checkSum % 36);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// FileMode.Open requires the file to exist already.
		/// </summary>
		public static LicenseRequest LoadFromFile(String fileName)
		{
			using (var mfs = new FileStream(fileName, FileMode.Open))
			{
				var serializer = new RalrovoXmlSerializer(mfs, null);
				return serializer.ReadRoot<LicenseRequest>(Licenses.LicenseNamespace, "licenseRequest");
			}
		}

		public void Save(String fileName)
		{
			// FileMode.Create overwrites an existing file.
			using (var mfs = new FileStream(fileName, FileMode.Create))
			{
				Save(mfs);
			}
		}

		public void Save(Stream stream)
		{
			var serializer = new RalrovoXmlSerializer(stream, null);
			serializer.WriteRoot(Licenses.LicenseNamespace, "licenseRequest", this);
		}

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "licenseRequest"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "licNr", m_LicenseNumber);
		}

		public void ReadFrom(IReader reader)
		{
			// A missing "licNr" attribute gives an empty number, which CheckLicenseNumber rejects.
			m_LicenseNumber = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "licNr", String.Empty);
		}

#endregion

	}
}
