/*
 * Reads text as strict UTF-8. The first time decoding meets bytes that are not valid UTF-8, it
 * switches for good to a code-page encoding given by name. A private Encoding wrapper holds both
 * encodings and swaps the active one inside its decode calls, retrying the failing call once; a
 * second failure after the switch is rethrown. The reader hands the wrapper to StreamReader with
 * byte-order-mark detection on. CurrentEncoding unwraps the wrapper so callers see whichever
 * encoding is active.
 */
using System.IO;
using System.Text;

namespace RALROVO.Core.Ntp.IO
{
	public class FileStreamReaderWithAutoDetectEncoding : StreamReader
	{
		private class EncodingProvider : System.Text.Encoding
		{
			private System.Text.Encoding m_internalEncoding;
			private System.Text.Encoding m_internalEncodingANSI;
			private bool m_UseANSI;

			public EncodingProvider(string defaultANSIEncoding)
			{
				// The second argument makes invalid bytes throw DecoderFallbackException instead
				// of being replaced, and that exception is what triggers the fallback.
				m_internalEncoding = new UTF8Encoding(true, true);
				// CodePagesEncodingProvider supplies legacy code pages such as the ISO-8859-2
				// default, which .NET Core does not include on its own.
				m_internalEncodingANSI = CodePagesEncodingProvider.Instance.GetEncoding(defaultANSIEncoding);
			}

			public override int GetByteCount(char[] chars, int index, int count)
			{
				return m_internalEncoding.GetByteCount(chars, index, count);
			}

			public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
			{
				return m_internalEncoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
			}

			public override int GetCharCount(byte[] bytes, int index, int count)
			{
				try
				{
					return m_internalEncoding.GetCharCount(bytes, index, count);
				}
				catch (DecoderFallbackException)
				{
					if (m_UseANSI)
					{
						throw;
					}

					// The switch is permanent for this reader. For example, a lone byte 0xB1 is
					// not valid UTF-8, so the first buffer that contains it flips the encoding and
					// is decoded again. Text already returned before the switch keeps its UTF-8
					// decoding.
					m_UseANSI = true;
					m_internalEncoding = m_internalEncodingANSI;
					return m_internalEncoding.GetCharCount(bytes, index, count);
				}
			}

			public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
			{
				try
				{
					return m_internalEncoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
				}
				catch (DecoderFallbackException)
				{
					if (m_UseANSI)
					{
						throw;
					}

					// This mirrors GetCharCount, so whichever decode call fails first performs the
					// switch.
					m_UseANSI = true;
					m_internalEncoding = m_internalEncodingANSI;
					return m_internalEncoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
				}
			}

			public override int GetMaxByteCount(int charCount)
			{
				try
				{
					return m_internalEncoding.GetMaxByteCount(charCount);
				}
				catch (DecoderFallbackException)
				{
					if (m_UseANSI)
					{
						throw;
					}

					m_UseANSI = true;
					m_internalEncoding = m_internalEncodingANSI;
					return m_internalEncoding.GetMaxByteCount(charCount);
				}
			}

			public override int GetMaxCharCount(int byteCount)
			{
				try
				{
					return m_internalEncoding.GetMaxCharCount(byteCount);
				}
				catch (DecoderFallbackException)
				{
					if (m_UseANSI)
					{
						throw;
					}

					m_UseANSI = true;
					m_internalEncoding = m_internalEncodingANSI;
					return m_internalEncoding.GetMaxCharCount(byteCount);
				}
			}

			public System.Text.Encoding InternalEncoding
			{
				get
				{
					return m_internalEncoding;
				}
			}
		}

		/// <summary>
		/// The boolean turns on byte-order-mark detection. A mark in the data takes precedence over
		/// the wrapper.
		/// </summary>
		public FileStreamReaderWithAutoDetectEncoding(Stream stream, string defaultANSIEncoding = "ISO-8859-2")
			: base(stream, new EncodingProvider(defaultANSIEncoding), true)
		{ }

		public FileStreamReaderWithAutoDetectEncoding(string path, string defaultANSIEncoding = "ISO-8859-2")
			: base(path, new EncodingProvider(defaultANSIEncoding), true)
		{ }

		public override Encoding CurrentEncoding
		{
			get
			{
				// When StreamReader finds a byte order mark, it replaces the wrapper with the
				// detected encoding. The cast then yields null and the base value is returned.
				EncodingProvider? ep = base.CurrentEncoding as EncodingProvider;
				if (ep != null)
				{
					return ep.InternalEncoding;
				}
				else
				{
					return base.CurrentEncoding;
				}
			}
		}
	}
}
