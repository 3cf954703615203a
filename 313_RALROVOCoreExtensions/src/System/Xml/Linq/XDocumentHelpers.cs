/*
 * Offers try-style loading for each XDocument.Load input kind: every overload resets the out
 * document, attempts the load, and turns any exception into false instead of throwing.
 */
using System.IO;

namespace System.Xml.Linq
{
	public static class XDocumentHelpers
	{
		public static bool TryLoad(Stream stream, out XDocument document, LoadOptions loadOptions = LoadOptions.None)
		{
			// Set before the try so the out parameter stays null when loading throws.
			document = default;
			try
			{
				// Malformed XML or a read error throws here and ends in the catch below.
				document = XDocument.Load(stream, loadOptions);
				return document != default;
			}
			catch { return false; }
		}

		public static bool TryLoad(string uri, out XDocument document, LoadOptions loadOptions = LoadOptions.None)
		{
			document = default;
			try
			{
				document = XDocument.Load(uri, loadOptions);
				return document != default;
			}
			catch { return false; }
		}

		public static bool TryLoad(TextReader textReader, out XDocument document, LoadOptions loadOptions = LoadOptions.None)
		{
			document = default;
			try
			{
				document = XDocument.Load(textReader, loadOptions);
				return document != default;
			}
			catch { return false; }
		}

		public static bool TryLoad(XmlReader xmlReader, out XDocument document, LoadOptions loadOptions = LoadOptions.None)
		{
			document = default;
			try
			{
				document = XDocument.Load(xmlReader, loadOptions);
				return document != default;
			}
			catch { return false; }
		}
	}
}
