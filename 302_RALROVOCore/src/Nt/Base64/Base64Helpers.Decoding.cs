using System;

namespace RALROVO.Core.Nt.Base64
{
	// The two calls GetDecodedBase64 and the callers make, through the Convert internals bound in
	// the static constructor.
	public partial class Base64Helpers
	{
		public static unsafe int GetDecodedBase64Length(ReadOnlySpan<char> base64Chars)
		{
			fixed (char* chars = base64Chars)
				return s_FromBase64ComputeResultLength(chars, base64Chars.Length);
		}

		public static unsafe void DecodeBase64(ReadOnlySpan<char> base64Chars, Span<byte> destination)
		{
			fixed (char* chars = base64Chars)
			fixed (byte* bytes = destination)
				s_FromBase64Decode(chars, base64Chars.Length, bytes, destination.Length);
		}
	}
}
