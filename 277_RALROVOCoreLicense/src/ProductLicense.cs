using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using RALROVO.Core.License.Feature;
using RALROVO.Core.License.HwInfo;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.Core.License
{
	public static class Licenses
	{
		/// <summary>
		/// XML namespace of every licence element (licence, features, limits, licence requests).
		/// </summary>
		public const string LicenseNamespace = "http://dev.vendor.example/license";
	}

	/// <summary>
	/// A product licence: the product id, its validity and update limits, product features, HW
	/// bindings and module limits. On disk (*.lic) it is signed with the vendor's DSA key: an Int32
	/// length N, N bytes of the licence XML, then the DSA signature of those N bytes. Only the
	/// public key is known here, so licences can be checked but not made.
	/// </summary>
	[SerializationGuid("5B0D7A36-2C4F-4B61-9D1E-7F3A2E8C4D90")]
	public class ProductLicense : IRalrovoSerializable
	{
		public const string LicenseFilePattern = "*.lic";

		/// <summary>
		/// The vendor key for the checks that name no key (FindLicenseOnDiskAndCheckIt(),
		/// CheckModuleLicense): it did not come with the source, so those checks find no valid licence.
		/// </summary>
		internal static string DefaultDsaPublicKeyXml = null;

		private List<ProductFeature> m_Features = new List<ProductFeature>();
		private List<HwInfoLicenseFeature> m_HwFeatures = new List<HwInfoLicenseFeature>();
		private List<ModuleLimits> m_ModuleLimits = new List<ModuleLimits>();

		public string ProductId { get; private set; } = String.Empty;
		public string LicenseNumber { get; private set; } = String.Empty;
		/// <summary>Until when the product may run (callers decide what happens after it).</summary>
		public DateTime ValidityLimit { get; private set; } = DateTime.MinValue;
		/// <summary>Builds dated after this are not covered (see RetrieveDateFromAssemblyVersion).</summary>
		public DateTime UpdateLimit { get; private set; } = DateTime.MinValue;
		/// <summary>After this the licence itself is void.</summary>
		public DateTime Expiration { get; private set; } = DateTime.MaxValue;
		/// <summary>A licence locked by the vendor is void.</summary>
		public bool Locked { get; private set; }

		public IList<ProductFeature> Features => m_Features.AsReadOnly();
		public IList<ModuleLimits> ModuleLimits => m_ModuleLimits.AsReadOnly();

		public string GetProductFeature(string key)
			=> m_Features.FirstOrDefault(f => String.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase))?.Value;

		/// <summary>
		/// A missing or non-numeric feature gives 0, so a limit not granted allows nothing.
		/// </summary>
		public int GetProductFeatureAsInt32(string key)
			=> Int32.TryParse(GetProductFeature(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

		/// <summary>
		/// Reads a signed licence file. Throws when the file is missing or malformed, when no public
		/// key is given, or when the signature does not verify.
		/// </summary>
		public static ProductLicense LoadSigned(string path, string dsaPublicKeyXml)
		{
			if (String.IsNullOrEmpty(dsaPublicKeyXml))
				throw new UnauthorizedAccessException("No public key to verify the licence with.");

			byte[] data, signature;
			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				int length = reader.ReadInt32();
				if (length <= 0 || length > reader.BaseStream.Length - 4)
					throw new InvalidDataException("The licence file is malformed.");
				data = reader.ReadBytes(length);
				signature = reader.ReadBytes((int)(reader.BaseStream.Length - 4 - length));
			}

			using (var dsa = new DSACryptoServiceProvider())
			{
				dsa.FromXmlString(dsaPublicKeyXml);
				if (signature.Length == 0 || !dsa.VerifyData(data, signature))
					throw new CryptographicException("The licence signature does not verify.");
			}

			using (var stream = new MemoryStream(data))
				return new RalrovoXmlSerializer(stream, null).ReadRoot<ProductLicense>(Licenses.LicenseNamespace, "license");
		}

		/// <summary>
		/// Throws UnauthorizedAccessException when the licence is locked, expired or bound to other
		/// hardware.
		/// </summary>
		public void CheckIt()
		{
			if (Locked)
				throw new UnauthorizedAccessException("The licence is locked.");
			if (DateTime.UtcNow > Expiration)
				throw new UnauthorizedAccessException("The licence has expired.");
			if (m_HwFeatures.Count > 0)
			{
				var hwInfo = new HwInformation();
				hwInfo.Fill();
				foreach (var feature in m_HwFeatures)
					feature.CheckAgainst(hwInfo);
			}
		}

		public static ProductLicense FindLicenseOnDiskAndCheckIt()
			=> FindLicenseOnDiskAndCheckIt(AppDomain.CurrentDomain.BaseDirectory, null, DefaultDsaPublicKeyXml);

		/// <summary>
		/// The first licence file in directory that verifies and passes CheckIt, or null.
		/// </summary>
		public static ProductLicense FindLicenseOnDiskAndCheckIt(string directory, RalrovoTraceSource traceSource, string dsaPublicKeyXml)
			=> Find(directory, new UniLogger(traceSource), dsaPublicKeyXml);

		private static ProductLicense Find(string directory, UniLogger logger, string dsaPublicKeyXml)
		{
			if (!Directory.Exists(directory))
			{
				logger.Log(LogLevel.Error, "Licence directory {0} does not exist.", directory);
				return null;
			}
			foreach (var file in Directory.GetFiles(directory, LicenseFilePattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
			{
				try
				{
					var license = LoadSigned(file, dsaPublicKeyXml);
					license.CheckIt();
					return license;
				}
				catch (Exception e)
				{
					logger.Log(LogLevel.Error, "Licence file {0} refused: {1}", file, e.Message);
				}
			}
			logger.Log(LogLevel.Error, "No valid licence found in {0}.", directory);
			return null;
		}

		/// <summary>
		/// The build date of an assembly versioned "major.minor.*": the build number counts days from
		/// 2000-01-01 and the revision two-second steps from midnight. defaultValue when the version
		/// carries no date.
		/// </summary>
		public static DateTime RetrieveDateFromAssemblyVersion(Assembly assembly, DateTime defaultValue)
		{
			var version = assembly?.GetName().Version;
			if (version == null || version.Build <= 0)
				return defaultValue;
			return new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(2.0 * Math.Max(0, version.Revision));
		}

		public static bool CheckModuleLicense()
			=> Check(new UniLogger((RalrovoTraceSource)null), Assembly.GetCallingAssembly(), true, true);

		public static bool CheckModuleLicense(RalrovoTraceSource traceSource, bool throwingException, bool performIndirectControl)
			=> Check(new UniLogger(traceSource), Assembly.GetCallingAssembly(), throwingException, performIndirectControl);

		/// <param name="module">The module checked; the calling assembly when null.</param>
		public static bool CheckModuleLicense(ILoggerFactory loggerFactory, bool throwingException, bool performIndirectControl, Assembly module = null)
			=> Check(new UniLogger(loggerFactory), module ?? Assembly.GetCallingAssembly(), throwingException, performIndirectControl);

		/// <summary>
		/// A module may run with a valid licence on disk. With performIndirectControl the licence's
		/// limits for the module apply too: its build date and today must be within them.
		/// </summary>
		private static bool Check(UniLogger logger, Assembly module, bool throwingException, bool performIndirectControl)
		{
			string refusal = null;
			var license = Find(AppDomain.CurrentDomain.BaseDirectory, logger, DefaultDsaPublicKeyXml);
			if (license == null)
			{
				refusal = "The product is not correctly licensed.";
			}
			else if (performIndirectControl)
			{
				var name = module.GetName().Name;
				foreach (var limits in license.m_ModuleLimits.Where(l => String.Equals(l.ModuleName, name, StringComparison.OrdinalIgnoreCase)))
				{
					if (RetrieveDateFromAssemblyVersion(module, DateTime.MinValue) > limits.ModuleVersionLimit)
						refusal = $"The licence does not cover this version of {name}.";
					else if (DateTime.UtcNow > limits.ModuleValidityLimit)
						refusal = $"The licence of {name} has expired.";
				}
			}
			if (refusal == null)
				return true;
			logger.Log(LogLevel.Error, refusal);
			if (throwingException)
				throw new UnauthorizedAccessException(refusal);
			return false;
		}

		#region IRalrovoSerializable Members

		public string DefaultName => "license";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "productId", ProductId);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "licNr", LicenseNumber);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "validityLimit", ValidityLimit);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "updateLimit", UpdateLimit);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "expiration", Expiration);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "locked", Locked);
			writer.WriteListOfObjects(Licenses.LicenseNamespace, "features", "f", m_Features);
			writer.WriteListOfObjects(Licenses.LicenseNamespace, "hwFeatures", "h", m_HwFeatures);
			writer.WriteListOfObjects(Licenses.LicenseNamespace, "limits", "l", m_ModuleLimits);
		}

		public void ReadFrom(IReader reader)
		{
			ProductId = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "productId", String.Empty);
			LicenseNumber = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "licNr", String.Empty);
			ValidityLimit = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "validityLimit", DateTime.MinValue);
			UpdateLimit = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "updateLimit", DateTime.MinValue);
			Expiration = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "expiration", DateTime.MaxValue);
			Locked = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "locked", false);
			m_Features = new List<ProductFeature>(reader.ReadListOfObjects<ProductFeature>(Licenses.LicenseNamespace, "features", "f") ?? new ProductFeature[0]);
			m_HwFeatures = new List<HwInfoLicenseFeature>(reader.ReadListOfObjects<HwInfoLicenseFeature>(Licenses.LicenseNamespace, "hwFeatures", "h") ?? new HwInfoLicenseFeature[0]);
			m_ModuleLimits = new List<ModuleLimits>(reader.ReadListOfObjects<ModuleLimits>(Licenses.LicenseNamespace, "limits", "l") ?? new ModuleLimits[0]);
		}

		#endregion
	}
}
