/*
 * Groups certificate-store identifiers, a key asset that holds raw bytes for later encoding, and a
 * name-based issuer check for X.509 certificates. Identifiers exposes the six constants as one
 * fixed collection for callers that iterate them.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;

namespace RALROVO.SharkPLC.IDE.Definitions.Certificates
{
	public static class CertStoreIdentifiers
	{
		public const string Default = "def_ca";
		public const string User = "usr_ca";
		public const string ServerCertificate = "srv_cert";
		public const string ServerPrivateKey = "srv_key";
		public const string WebServerCertificate = "web";
		public const string WebServerKey = "web_key";

		public static IReadOnlyCollection<string> Identifiers { get; } = new[]
			{
				Default, User, ServerCertificate, ServerPrivateKey, WebServerCertificate, WebServerKey
			};
	}

	public sealed class Key : IX509Asset
	{
		public ReadOnlyMemory<byte> RawData { get; }
		public X509AssetOrigin Origin { get; }
		public X509AssetType Type { get; }

		public Key(byte[] rawData, X509AssetOrigin origin, X509AssetType type = X509AssetType.PrivateKey)
		{
			// The ReadOnlyMemory wraps the caller's array without copying, so later changes to
			// that array show through RawData.
			this.RawData = new ReadOnlyMemory<byte>(rawData);
			this.Origin = origin;
			this.Type = type;
		}

		public string Encode(IEncodingStrategy strategy) => strategy.Encode(this.RawData);
	}

	public static class X509Certificate2Extensions
	{
		public static bool HasPotentialIssuer(
			this X509Certificate2 subject,
			X509Certificate2 issuer)
		{
			// Only the distinguished-name strings are compared, so a match means a possible
			// issuer, not a verified signature.
			return subject.Issuer == issuer.Subject;
		}
	}
}
