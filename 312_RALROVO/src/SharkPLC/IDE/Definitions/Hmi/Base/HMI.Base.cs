// 284 (terminal definitions) is referenced under an alias: its View.PropertyGridRules repeats 419's name
extern alias Terminal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Text;
#if !HIGGS
using System.Net.Sockets;
using System.ComponentModel.Composition.Hosting;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.IDE.Definitions.DataSource;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Terminal::RALROVO.SharkPLC.IDE.Definitions.Terminal;
using SscpTerminalAssignedDeviceParameters = Terminal::RALROVO.SharkPLC.IDE.Definitions.SscpTerminalAssignedDeviceParameters;
using RALROVO.SharkPLC.IDE.SimpleMode;
using MovableItem = RALROVO.ApplicationModel.Infrastructure.Document.Item;
#endif
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace
// ReSharper disable ClassNeverInstantiated.Global

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
	#region Metadata

	/// <summary>
	/// A <see cref="Shared"/> metadata attribute class for <see cref="HmiTemplateExporter"/>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	[MetadataAttribute]
	public class HmiTemplateExporterMetadataAttribute : Attribute
	{
		/// <summary>
		/// Creates a metadata instance.
		/// </summary>
		/// <param name="exportKey">An <see cref="ExportAttribute.ContractName"/> for <see cref="HmiTemplateExporter"/></param>
		public HmiTemplateExporterMetadataAttribute(string exportKey)
		{
			ExportKeys = exportKey;
		}

		/// <summary>
		/// Gets the export key of the exporter.
		/// </summary>
		/// <seealso cref="ExportAttribute.ContractName"/>
		public string ExportKeys { get; private set; }
	}

	/// <summary>
	/// A <see cref="Shared"/> metadata attribute class for <see cref="HmiTemplateExporterParts"/>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	[MetadataAttribute]
	public class HmiTemplateExporterPartMetadataAttribute : Attribute
	{
		/// <summary>
		/// Creates a metadata instance.
		/// </summary>
		/// <param name="exportKey">An <see cref="ExportAttribute.ContractName"/> for <see cref="HmiTemplateExporter"/></param>
		/// <param name="partKey">An permantable key for sub-part, which it identifies an part, which instantiated this <seealso cref="HmiTemplateExporterParts"/> </param>
		public HmiTemplateExporterPartMetadataAttribute(string exportKey, object partKey)
		{
			ExportKey = exportKey;
			PartKey = partKey;
		}

		/// <summary>
		/// Gets a build key of a compiler for which this part is implemented.
		/// </summary>
		/// <seealso cref="ExportAttribute.ContractName"/>
		public string ExportKey { get; private set; }

		/// <summary>
		/// Gets a partKey, a import/export key, which this exporter part is permanentely declared to sastisfy.
		/// </summary>
		/// <seealso cref="ImportAttribute.ContractName"/>
		public object PartKey { get; private set; }
	}

	#endregion Metadata

	/// <summary>
	/// Static class containing helpers and extenstion methods for HMI Template Exporters
	/// </summary>
	[SuppressMessage("Microsoft.StyleCop.CSharp.LayoutRules", "SA1519:CurlyBracketsMustNotBeOmittedFromMultiLineChildStatement")]
	public static class HmiTemplateExportHelpers
	{
		const string OneHashSymbol = "#";
		const string PercentSymbol = "%";
		const string DoublePercentSymbol = "%%";

		/// <summary>
		/// Merges a given <paramref name="displayName"/> with <paramref name="formattingString"/> and <paramref name="unit"/> symbols, 
		/// adding white spaces between <paramref name="displayName"/> and <paramref name="formattingString"/>,
		/// and then between <paramref name="unit"/>, if a respective arguments are not <c>null</c> and no <paramref name="automatedSpaces"/> are <c>true</c> 
		/// (is set by default). 
		/// Both <paramref name="displayName"/> and <paramref name="unit"/> are treated as normal texts, all percent symbols are properly doubled for text substitue.
		/// </summary>
		/// <param name="displayName">A displayed name (for labels). If is <c>null</c> or empty, it is ignored.</param>
		/// <param name="formattingString">The formatting parameter, which is used between <paramref name="displayName"/> and <paramref name="unit"/> as is formatting/design symbol.</param>
		/// <param name="unit">A unit symbols/characters. If is <c>null</c> or empty, it is ignored.</param>
		/// <param name="automatedSpaces">Adds whitespaces automaticaly between <paramref name="displayName"/> and <paramref name="formattingString"/> and the <paramref name="unit"/> 
		///		if none of them are <c>null</c> or empty, i.e "Value" and "00.0" will result into "Value 00.0" HMI text or
		///		"00.0" and "Â°C" will result into "00.0 Â°C"</param>
		/// <returns></returns>
		public static string CombineFormattingString(string displayName, string formattingString, string unit, bool automatedSpaces)
		{
			displayName = displayName ?? string.Empty;
			formattingString = formattingString ?? string.Empty;
			unit = unit ?? string.Empty;

			// double every percent symbol so HMI text will not try to substitute it
			displayName = displayName.Replace(PercentSymbol, DoublePercentSymbol);
			unit = unit.Replace(PercentSymbol, DoublePercentSymbol);

			// just space between formatting string and display name, 
			// both has appropriate space from the controler ValueCultureInfo
			if (automatedSpaces && !string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(formattingString))
				displayName += " ";

			formattingString = displayName + formattingString;

			if (!string.IsNullOrEmpty(unit))
			{
				// just space between formatting string and display name, 
				// both has appropriate space from the controler ValueCultureInfo
				if (automatedSpaces && !string.IsNullOrEmpty(formattingString))
					formattingString += " ";
				formattingString += unit;
			}

			return formattingString;
		}

		/// <summary>
		/// Creates a formatting string by substituing a sequence of  <see cref="OneHashSymbol"/> '#' characters in <paramref name="formattingString"/>
		/// with appropriate C formatting sequence. 
		/// </summary>
		/// <param name="formattingString">Formatting symbols where <see cref="OneHashSymbol"/>characters represents a formatting characters
		///		<example>"Value is: #####".</example>
		///	Concecutive <see cref="OneHashSymbol"/> must be continuous, otherwise it will result into wrong formatting. 
		///	First <see cref="OneHashSymbol"/> is replaced by '%', so if first character is '#' because of no display name, the string is prefixed
		///	with '0'.
		///	The <paramref name="formattingString"/> has also allowed one "." or ',' symbol which will apply to float precission formatting output.
		///	</param>
		/// <param name="length">Length part of formatting strign</param>
		/// <param name="precision">Precision part of formatting string</param>
		/// <returns>A string formatting string in C printf syntax, i.e Value is: #### will become "Value %3.0fs"
		///	In addition <paramref name="length"/> and <paramref name="precision"/> returns a length and precission part of formatting string. </returns>
		public static string CreateCFormattingString(string formattingString, out int length, out int precision)
		{
			length = 0;
			precision = 0;

			if (!string.IsNullOrEmpty(formattingString) &&
				formattingString.Contains(OneHashSymbol))
			{
				// searching for consecutive hashes ##
				int hashCount = 0;

				int hashStart = -1; // -1 means not started
				int hashEnd = -1; // -1 means not started

				char? precissionSymbol = null;
				int? precissionSymbolPosition = null;

				int currentPos = 0;
				foreach (var character in formattingString)
				{
					if (character == '#')
					{
						if (hashStart == -1)
							hashStart = currentPos;

						hashEnd = currentPos;
						hashCount++;
					}
					else if (hashStart != -1)
					{
						if ((character == '.' || character == ',') &&
							!precissionSymbol.HasValue)
						{
							precissionSymbol = character;
							precissionSymbolPosition = currentPos;
						}
						else
							break;
					}
					currentPos++;
				}

				if (hashCount > 0)
				{
					// precission symbols at the begininng of float substitution is useless, ignore it.
					if (precissionSymbolPosition.HasValue &&
						precissionSymbolPosition.Value > hashEnd)
					{
						precissionSymbol = null;
						precissionSymbolPosition = null;
					}

					// there is no precission specified; remove casual precission symbols, whcih are in fact now only length specifieres
					if (!precissionSymbol.HasValue)
					{
						length = hashCount;
						formattingString =
							formattingString.Substring(0, hashStart) +
							string.Format(
								"{0}{1}{2}{3}",
								PercentSymbol, length, ".0", "f") +
							formattingString.Substring(Math.Min(hashEnd + 1, formattingString.Length));
					}
					else // there is specified precission symbol ., ','
					{
						// see the legth part of formatting string; it must be at the beginning of float substituion
						length = hashCount + 1;
						var lengthStr =
							string.Format(
								"{0}{1}{2}",
								PercentSymbol, length, precissionSymbol ?? '.');

						if (precissionSymbolPosition.HasValue)
						{
							precision = hashEnd - precissionSymbolPosition.Value;
						}

						formattingString =
							string.Concat(
								formattingString.Substring(0, hashStart),
								lengthStr,
								precision,
								'f',
								formattingString.Substring(Math.Min(hashEnd + 1, formattingString.Length)));
					}
				}
			}
			return formattingString;
		}

		/// <summary>
		/// Creates a formatting string by substituing a sequence of  <see cref="OneHashSymbol"/> '#' characters in <paramref name="formattingString"/>
		/// with appropriate C formatting sequence. 
		/// </summary>
		/// <param name="formattingString">Formatting symbols where <see cref="OneHashSymbol"/>characters represents a formatting characters
		///		<example>"Value is: #####".</example>
		///	Concecutive <see cref="OneHashSymbol"/> must be continuous, otherwise it will result into wrong formatting. 
		///	First <see cref="OneHashSymbol"/> is replaced by '%', so if first character is '#' because of no display name, the string is prefixed
		///	with '0'.
		///	The <paramref name="formattingString"/> has also allowed one "." or ',' symbol which will apply to float precission formatting output.
		///	</param>
		/// <returns>A string formatting string in C printf syntax, i.e Value is: #### will become "Value %3.0fs"</returns>
		public static string CreateCFormattingString(string formattingString)
		{
			int length, precision;
			return CreateCFormattingString(formattingString, out length, out precision);
		}

		public static string GetLanguagedText(string possiblyLanguagedString, string language)
		{
			// check if other HMI rows are not languaged
			var languageTexts = LanguageTextsParser.ParseLanguageTextsString(possiblyLanguagedString);

			foreach (var languageText in languageTexts)
			{
				if (string.Equals(languageText.Language, language, StringComparison.InvariantCultureIgnoreCase))
					return languageText.Text;
			}
			return languageTexts.Select(t => t.Text).FirstOrDefault() ?? string.Empty;
		}
	}

	#region Generator text normalization

	/// <summary>
	/// The HmiTextNormalizer class encapsulate the hmi text normalization routines / algorithms
	/// to translate C# (UTF-16), runtime internal bytes (XBin UTF-16bLE for text strings on the wire) and EDT (XText UTF-8) 
	/// into encoding supported text format.
	/// This architecture can support any encoding as long as it's supported by .NET GetEncoding / GetString / GetBytes API.
	/// The architecture also supports unconvertible characters removeal, which is done by one of  following ways:
	/// <example><para>Exact Match by character id</para></example>
	/// <example><para>Replacement by alternative Id</para></example>
	/// <example><para>Encoding Fallback to '?'</para></example>
	/// </summary>
	public class HmiTextNormalizer
	{
		/// <summary>
		/// Question character byte value.
		/// </summary>
		private const byte Questionmark = 63;

		/// <summary>
		/// The custom encoding scheme. It is used to translate C# (UTF-16), runtime internal bytes
		/// and EDT (UTF-8) text formats.
		/// </summary>
		protected Encoding m_Encoding;

		/// <summary>
		/// The replacement characters. It is used in fields with StringType.FixedString, when unicode character cannot be encoded.
		/// </summary>
		protected Dictionary<int, int> m_ReplacementCharacters;

		/// <summary>
		/// Initializes a new instance of the HmiTextNormalizer class.
		/// </summary>
		/// <param name="encoding">The encoding.</param>
		/// <param name="replacementCharacters">The replacement characters.</param>
		/// <param name="ignoredCharacters">The characters kept as they are.</param>
		public HmiTextNormalizer(
			string encoding,
			IEnumerable<Tuple<int, int>> replacementCharacters,
			IEnumerable<int> ignoredCharacters)
		{
			m_Encoding = Encoding.GetEncoding(
				encoding,
				FastEncoderFallback.Instance,
				DecoderFallback.ExceptionFallback);

			m_ReplacementCharacters = new Dictionary<int, int>();
			foreach (var replacementCharacter in replacementCharacters)
				m_ReplacementCharacters.Add(replacementCharacter.Item1, replacementCharacter.Item2);

			foreach (var ignoredCharacter in ignoredCharacters)
				m_ReplacementCharacters[ignoredCharacter] = ignoredCharacter;

			if (m_ReplacementCharacters.Count == 0)
				m_ReplacementCharacters = m_EmptyDictionary;
		}

		/// <summary>
		/// Initializes a new instance of the HmiTextNormalizer class from controller hw capabilities key
		/// </summary>
		/// <param name="capabilities">The controller hw capabilities.</param>
		/// <param name="capsKey"></param>
		public HmiTextNormalizer(ControllerHwCapabilities capabilities, string capsKey)
		{
			const string supportedencodings = ".supportedencodings.encoding.id";
			const string replacementchars = ".replacementchars.entry.id";
			List<string> encodings = capabilities.TryGetValue(capsKey + supportedencodings, (List<string>)null) ?? new List<string>();
			List<int> ignoredCharacters = new List<int>(2);

			int? separatorStart = capabilities.TryGetValue(capsKey + ".formatstringseparatorchar.start", -1);
			int? separatorStop = capabilities.TryGetValue(capsKey + ".formatstringseparatorchar.stop", -1);

			if (separatorStart != -1)
				ignoredCharacters.Add(separatorStart.Value);

			if (separatorStop != -1)
				ignoredCharacters.Add(separatorStop.Value);

			if (encodings != null)
			{
				foreach (string enc in encodings)
				{
					Encoding encoding = null;
					try
					{
						encoding = Encoding.GetEncoding(
							enc,
							FastEncoderFallback.Instance,
							DecoderFallback.ExceptionFallback);

						IList<int> characters = capabilities.TryGetValue(capsKey + supportedencodings + "=" + enc + replacementchars, (IList<int>)null);
						if (characters == null)
						{
							m_ReplacementCharacters = m_EmptyDictionary;
						}
						else
						{
							var replacementCharacters = new Dictionary<int, int>();
							foreach (int character in characters)
							{
								int target = capabilities.TryGetValue(capsKey + supportedencodings + "=" + enc + replacementchars + "=" + character + ".value", -1);
								if (target != -1)
									replacementCharacters.Add(character, target);
							}

							if (replacementCharacters.Count > 0)
							{
								m_ReplacementCharacters = replacementCharacters;
							}
							else
							{
								m_ReplacementCharacters = m_EmptyDictionary;
							}
						}
					}
					catch (Exception)
					{
						encoding = null;
					}

					if (encoding != null)
					{
						m_Encoding = encoding;
						break;
					}
				}

				if (m_Encoding == null)
				{
					m_Encoding = Encoding.GetEncoding(
						"ASCII",
						FastEncoderFallback.Instance,
						DecoderFallback.ExceptionFallback);

					m_ReplacementCharacters = m_EmptyDictionary;
				}
			}

			if (ignoredCharacters.Count > 0)
			{
				if (m_ReplacementCharacters == m_EmptyDictionary)
					m_ReplacementCharacters = new Dictionary<int, int>(ignoredCharacters.Count);

				foreach (int character in ignoredCharacters)
					m_ReplacementCharacters[character] = character;
			}
		}

		/// <summary>
		/// Gets the ISO_8859-8 encoding.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		protected static readonly Encoding ISO_8859_8 = Encoding.GetEncoding("ISO-8859-8");

		/// <summary>
		/// Normalizes a UTF-16 (C# and EDT) string into controller encoding and back into UTF-16.
		/// This way also presentation layer, application has all needed information about language, 
		/// which is on the hmi part removed.
		/// </summary>
		/// <param name="input">String to translate.</param>
		/// <param name="warning">If set to <c>true</c> substitute character determined by the fallback was used.</param>
		/// <returns>Normalized UTF-16 string.</returns>
		public virtual string Normalize(string input, out bool warning)
		{
			warning = false;
			if (string.IsNullOrEmpty(input))
				return null;

			StringBuilder translatedStr = new StringBuilder(input.Length);

			byte[] inputToEncode = new byte[8]; // used to accommodate inputToEncode, currently the longest UTF-8 character = 6

			for (int i = 0; i < input.Length; i++)
			{
				int replacement;
				if (m_ReplacementCharacters.TryGetValue(input[i], out replacement))
				{
					translatedStr.Append((char)replacement);
				}
				else
				{
					int bwc = -1;
					FastEncoderFallback.IsFallback = false;
					bwc = m_Encoding.GetBytes(input, i, 1, inputToEncode, 0);
					if (FastEncoderFallback.IsFallback)
					{
						bwc = ISO_8859_8.GetBytes(input, i, 1, inputToEncode, 0);
						if (bwc == 1 && inputToEncode[0] == Questionmark)
						{
							warning = true;
						}
					}

					// encoder succeded
					if (bwc > 0)
					{
						try
						{
							var decoded = m_Encoding.GetString(inputToEncode, 0, bwc);
							if (decoded.Length > 1)
								warning = true;

							translatedStr.Append(decoded[0]);
						}
						catch (DecoderFallbackException)
						{
							warning = true;
							translatedStr.Append('?');
						}
					}
				}
			}

			return translatedStr.ToString();
		}

		/// <summary>
		/// The empty dictionary
		/// </summary>
		protected static readonly Dictionary<int, int> m_EmptyDictionary = new Dictionary<int, int>(0);

		/// <summary>
		/// Encoders fallback buffer
		/// </summary>
		public class FastEncoderFallback : EncoderFallback
		{
			/// <summary>
			/// Gets the instance.
			/// </summary>
			public static readonly FastEncoderFallback Instance = new FastEncoderFallback();

			/// <summary>
			/// We use it to represent IsFallback attribute, because that property is not available on CF.
			/// This attribute has to be thread safe, as it's shared between all synchronous threads or threads wich
			/// are synchronized by locks.
			/// </summary>
			[ThreadStatic]
			public static bool IsFallback;

			/// <summary>
			/// Gets the max char count.
			/// </summary>
			public override int MaxCharCount
			{
				get { return 0; }
			}

			/// <summary>
			/// Creates the fallback buffer.
			/// </summary>
			/// <returns>The shared fallback buffer.</returns>
			public override EncoderFallbackBuffer CreateFallbackBuffer()
			{
				return FastFallbackBuffer.Instance;
			}

			/// <summary>
			/// Fast fallback buffer implementation.
			/// </summary>
			public class FastFallbackBuffer : EncoderFallbackBuffer
			{
				/// <summary>
				/// Gets the instance.
				/// </summary>
				public static readonly FastFallbackBuffer Instance = new FastFallbackBuffer();

				/// <summary>
				/// Gets the remaining count.
				/// </summary>
				public override int Remaining
				{
					get { return 0; }
				}

				/// <summary>
				/// Exact fallback mechanism
				/// </summary>
				/// <param name="charUnknown">Unknown character.</param>
				/// <param name="index">Input string zero based character index.</param>
				/// <returns><c>true</c> if fallback succeeded</returns>
				public override bool Fallback(char charUnknown, int index)
				{
					IsFallback = true;
					return true;
				}

				/// <summary>
				/// Exact fallback mechanism
				/// </summary>
				/// <param name="charUnknownHigh">Unknown character - high surrogate.</param>
				/// <param name="charUnknownLow">Unknown character - low surrogate.</param>
				/// <param name="index">Input string zero based character index.</param>
				/// <returns><c>true</c> if fallback succeeded</returns>
				public override bool Fallback(char charUnknownHigh, char charUnknownLow, int index)
				{
					IsFallback = true;
					return true;
				}

				/// <summary>
				/// Not used, as the fast encoder uses only the 63 character for unsupported fallback.
				/// </summary>
				/// <returns>Always the null character.</returns>
				public override char GetNextChar()
				{
					return '\0';
				}

				/// <summary>
				/// Not used, but needed to suppress internal cataclysms.
				/// </summary>
				/// <returns>Always <c>false</c>.</returns>
				public override bool MovePrevious()
				{
					return false;
				}
			}
		}
	} // class HmiTextNormalizer

	#endregion Generator text normalization

	#region Hmi Import/Export/File Support Classes

	/// <summary>
	/// A HMI terminal template as <see cref="Item"/>s of various derived type.
	/// Represents any nesting of HMI terminal components
	/// </summary>
	[SerializationGuid("B61E4729-F81F-4C74-B450-2BD3FADFC5FF")]
	// ReSharper disable once InconsistentNaming
	public class HmiTemplateInfo : IRalrovoSerializable
	{
		private const string SharkIdeNamespace = "http://dev.jalmedor.eu/shark-ide-2";

		/// <summary>
		/// Gets the a type of implementation.
		/// </summary>
		public Guid TemplateGuid { get; set; }

		/// <summary>
		/// Gets or sets the template name.
		/// </summary>
		public string TemplateName { get; set; }

		/// <summary>
		/// Gets or sets the template data.
		/// </summary>
		public IRalrovoSerializable Data { get; set; }

		/// <summary>
		/// Gets or sets the template item.
		/// </summary>
		public MovableItem TemplateItem { get; set; }

		/// <summary>
		/// Gets the default name for the item instance.
		/// </summary>
		public string DefaultName => GetType().Name;


		/// <summary>
		/// Gets a type of implementation.
		/// </summary>
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		/// <summary>
		/// Reads the content of the current instance from the specified reader.
		/// </summary>
		/// <param name="reader">The reader to read the content from.</param>
		public void ReadFrom(IReader reader)
		{
			TemplateGuid = reader.ReadValueAsAttribute<Guid>(SharkIdeNamespace, "TemplateGuid", Guid.Empty);
			TemplateName = reader.ReadValueAsAttribute<string>(SharkIdeNamespace, "TemplateName", (string)null);
			TemplateItem = reader.ReadObject<MovableItem>(SharkIdeNamespace, "TemplateItem");
			Data = reader.ReadAbstractObject(SharkIdeNamespace, "Data");
		}

		/// <summary>
		/// Writes the content of the current instance to the specified writer.
		/// </summary>
		/// <param name="writer">The writer to write the content of the current instance with.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(SharkIdeNamespace, "TemplateGuid", TemplateGuid);
			if (TemplateName != null)
				writer.WriteValueAsAttribute(SharkIdeNamespace, "TemplateName", TemplateName);
			if (TemplateItem != null)
				writer.WriteObject(SharkIdeNamespace, "TemplateItem", TemplateItem);
			if (Data != null)
				writer.WriteAbstractObject(SharkIdeNamespace, "Data", Data);
		}
	}
	#endregion Hmi Import/Export/File Support Classes

#if !HIGGS
	/// <summary>
	/// HMI connection data object
	/// </summary>
	public class HmiConnectionData
	{
		private HmiConnectionData()
		{ }

		/// <summary>
		/// Initiates a new instance of <see cref="HmiConnectionData"/>
		/// </summary>
		/// <param name="targetDevice">Target hw device which is configured to run with assigned device</param>
		/// <param name="terminalAssignedDevice">Item that represents a configured hw device for selected HMI terminal</param>
		public HmiConnectionData(MovableItem targetDevice, MovableItem terminalAssignedDevice)
		{
			Source = terminalAssignedDevice;
			if (terminalAssignedDevice.TypeId == "terminalAssignedDevice")
			{
				ConnectionName = TerminalAssignedDeviceProperties.ConnectionNameProperty.Get(terminalAssignedDevice);

				SscpDeviceEndPoint endPointType;

				var protocolParams = TerminalAssignedDeviceProperties.CommunicationProtocolParameters.Get(terminalAssignedDevice);
				var deviceReference = TerminalAssignedDeviceProperties.DeviceReference.Get(terminalAssignedDevice);

				MovableItem assignedDevice = null;
				if (deviceReference != null && deviceReference.IsResolved)
				{
					assignedDevice = deviceReference.Element;
				}

				DateTimeParameters dateTimeParams;

				if (protocolParams is SscpTerminalAssignedDeviceParameters)
				{
					const string triggerSourceForControllerProperties = "controller";
					string hostOrIp = null;

					endPointType = SscpTerminalAssignedDeviceParameters.EndPointProperty.Get(protocolParams);
					ProxyID = string.Empty;
					Ssl = false;

					switch (endPointType)
					{
						case SscpDeviceEndPoint.Link: // The names as 284 pairs them (the link parameters shown for Link; a data source's own connection under HwConfiguration or Proxy)
							{
								var linkProtocolParams = TerminalAssignedDeviceProperties.LinkProtocolParameters.Get(terminalAssignedDevice);

								if (linkProtocolParams is DeviceTcpLinkParameters)
								{
									hostOrIp = DeviceTcpLinkParameters.DeviceIpAddressProperty.Get(linkProtocolParams);
									this.Port = (int)DeviceTcpLinkParameters.DevicePortProperty.Get(linkProtocolParams);
									this.Ssl = DeviceTcpLinkParameters.UseSslProperty.Get(linkProtocolParams);
									this.ValidateCertificate = DeviceTcpLinkParameters.ValidateCertificateProperty.Get(linkProtocolParams);
								}
								else
								{
									throw new ArgumentException(GT._("Invalid endpoint type for selected device"));
								}
								break;
							}
						case SscpDeviceEndPoint.HwConfiguration:
						case SscpDeviceEndPoint.Proxy:
							{
								bool success = false;
								if (assignedDevice != null)
								{
									if (assignedDevice.IsItem(triggerSourceForControllerProperties))
									{
										var connectionGroup = ControllerProperties.ConnectionParamsGroup.Get(assignedDevice);
										var connParams = ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionGroup);

										if (connParams.TypeId == "Proxy")
										{
											if (ConnectionParametersGroup.TryParseProxyConnectionString(ConnectionProperties.ProxyUri.Get(connParams), out TcpConnectionParameters connString))
											{
												hostOrIp = connString.Host;
												this.Port = connString.Port;
												this.ProxyID = ConnectionProperties.ProxyId.Get(connParams);
												this.Ssl = connString.SslEnabled;
												this.ValidateCertificate = connString.CertificateValidation;
												success = true;
											}
											else
											{
												throw new ArgumentException("Invalid URI specification (tcp://host:port or tcps://host:port)");
											}
										}
										else if (connParams.TypeId == "Tcp")
										{
											hostOrIp = ConnectionProperties.Host.Get(connParams);
											this.Port = ConnectionProperties.TcpPort.Get(connParams);
											this.Ssl = ConnectionProperties.SslEnabled.Get(connParams);
											this.ValidateCertificate = ConnectionProperties.CertificateValidation.Get(connParams);
											success = true;
										}
									}
									else if (assignedDevice.IsItem("dataSource"))
									{
										var dataSourceParams = DataSourceProperties.ConnectionParameters.Get(assignedDevice);
										var connParamsDefinition = DataSourceConnectionParameters.ConnectionParametersDefinition.Get(dataSourceParams);

										hostOrIp = SscpTcpDataSourceParameters.Host.Get(connParamsDefinition);
										this.Port = SscpTcpDataSourceParameters.TcpPort.Get(connParamsDefinition);
										this.Ssl = SscpTcpDataSourceParameters.UseSsl.Get(connParamsDefinition);
										this.ValidateCertificate = SscpTcpDataSourceParameters.ValidateCertificate.Get(connParamsDefinition);
										success = true;
									}
								}

								if (!success)
								{
									throw new ArgumentException(GT._("Invalid endpoint type for selected device"));
								}

								break;
							}
						case SscpDeviceEndPoint.Direct:
							{
								bool success = false;
								if (assignedDevice != null)
								{
									if (assignedDevice.IsItem(triggerSourceForControllerProperties))
									{
										var controllerConfiguration = ControllerProperties_Configuration.Configuration.Get(assignedDevice);
										var routerConfiguration = ControllerConfigurationProperties.RuntimeProperty.Get(controllerConfiguration);

										var ssxpConfiruation = RuntimePartParameters.SscpProperty.Get(routerConfiguration);
										var proxyConfiguration = RuntimePartParameters.ProxyProperty.Get(routerConfiguration);

										hostOrIp = NetworkServiceParameters.IpAddressProperty.Get(routerConfiguration);
										this.Port = SscpParameters.TcpPortProperty.Get(ssxpConfiruation);

										success = true;
									}
								}

								if (!success)
								{
									throw new ArgumentException(GT._("Invalid endpoint type for selected device"));
								}

								break;
							}
						default:
							break;
					}

					this.ProcessIpString(targetDevice, hostOrIp, endPointType);
					this.UserName = SscpTerminalAssignedDeviceParameters.UsernameProperty.Get(protocolParams);
					this.Password = SscpTerminalAssignedDeviceParameters.PasswordProperty.Get(protocolParams);
					this.SSCPAddress = SscpTerminalAssignedDeviceParameters.DeviceAddressProperty.Get(protocolParams);
					var capabilities = TerminalProperties.HwCapabilities.Get(targetDevice);
					if (Ssl && capabilities.TryGetValue("capabilities.communication.supportsssl", 0) == 0)
						IpValidity = new Exception(GT._("Target terminal doesn't support SSL."));
					if (String.IsNullOrEmpty(ProxyID))
					{
						this.ProxyID = SscpTerminalAssignedDeviceParameters.ProxyIdProperty.Get(protocolParams);
					}
				}

				dateTimeParams = ControllerConfigurationProperties.DateTimeProperty.Get(targetDevice);
				TimeZone = DateTimeParameters.TimeZoneProperty.Get(dateTimeParams);

			}
			else if (terminalAssignedDevice.TypeId == "controller")
			{
				ConnectionName = "DefaultConnection";

				var controllerConfiguration = ControllerProperties_Configuration.Configuration.Get(terminalAssignedDevice);
				var runtimePartParameters = ControllerConfigurationProperties.RuntimeProperty.Get(controllerConfiguration);

				this.HostnameOrIp = "127.0.0.1";
				var proxyConfiguration = RuntimePartParameters.ProxyProperty.Get(runtimePartParameters);
				ProxyID = proxyConfiguration.ProxyId;

				var ssxpConfiruation = RuntimePartParameters.SscpProperty.Get(runtimePartParameters);
				SSCPAddress = ssxpConfiruation.SlaveAddress;
				this.Port = ssxpConfiruation.TcpPort;
				var users = SscpParameters.UsersProperty.Get(ssxpConfiruation);
				this.UserName = users.EngineeringUsername;
				this.Password = users.EngineeringPass;

				var dateTimeParams = ControllerConfigurationProperties.DateTimeProperty.Get(targetDevice);
				TimeZone = DateTimeParameters.TimeZoneProperty.Get(dateTimeParams);
			}
			else
			{
				throw new ArgumentOutOfRangeException(String.Format("Invalid typeId {0}", terminalAssignedDevice.TypeId));
			}
		}

		/// <summary>
		/// A data source that is the export's variable source itself (no terminal, no TAD): its own SSCP
		/// connection parameters under the given connection name; <paramref name="index"/> is its position among the
		/// export's sources, which the name already carries. A data source names no user (empty).
		/// </summary>
		public HmiConnectionData(ItemReference dataSource, int index, string connectionName)
		{
			Source = dataSource.Element;
			ConnectionName = connectionName;
			var parameters = DataSourceConnectionParameters.ConnectionParametersDefinition.Get(DataSourceProperties.ConnectionParameters.Get(Source));
			HostnameOrIp = SscpTcpDataSourceParameters.Host.Get(parameters);
			Port = SscpTcpDataSourceParameters.TcpPort.Get(parameters);
			Ssl = SscpTcpDataSourceParameters.UseSsl.Get(parameters);
			ValidateCertificate = SscpTcpDataSourceParameters.ValidateCertificate.Get(parameters);
			SSCPAddress = SscpTcpDataSourceParameters.SlaveAddress.Get(parameters);
			ProxyID = SscpTcpDataSourceParameters.ProxyId.Get(parameters);
			UserName = string.Empty;
			Password = string.Empty;
		}

		private void ProcessIpString(MovableItem targetDevice, string ipString, SscpDeviceEndPoint endpointType)
		{
			if (targetDevice != null) // When this is proper TAD with terminal
			{
				var capabilities = TerminalProperties.HwCapabilities.Get(targetDevice);
				if (capabilities.TryGetValue("capabilities.communication.supportsdns", 0) == 1)
				{
					HostnameOrIp = ipString;
				}
				else
				{
					if (ipString.ToLowerInvariant() == "localhost")
					{
						HostnameOrIp = "127.0.0.1";
						return;
					}

					IPAddress address;
					if (!IPAddress.TryParse(ipString, out address))
					{
						try
						{
							IPHostEntry entry = System.Net.Dns.GetHostEntry(ipString);
							if (entry.AddressList.Length > 0)
							{
								address = entry.AddressList[0];
								IpValidity = new WarningException(SH.Format(
									GT._("{0} IP address '{0}' resolved to {1} for '{2}' endpoint."),
									ipString,
									address.ToString(),
									endpointType));
							}
							else
							{
								address = IPAddress.None;
								IpValidity = new Exception(SH.Format(
									GT._("No available IP address for hostname {0} for '{1}' endpoint."),
									ipString,
									endpointType));
							}
						}
						catch
						{
							address = IPAddress.None;
							IpValidity = new Exception(SH.Format(
									GT._("Failed to resolve hostname {0} for '{1}' endpoint."),
									ipString,
									endpointType));
						}
					}

					HostnameOrIp = address.ToString();
				}
			}
			else // This is just a temporary hack for backward compatibility with HMI projects that don't have TAD structure
			{
				HostnameOrIp = ipString;
			}
		}

		/// <summary>Empty TAD - use as a default</summary>
		public static HmiConnectionData Empty { get; } = CreateEmptyConnectionData();

		private static HmiConnectionData CreateEmptyConnectionData() => new HmiConnectionData()
		{
			ConnectionName = "Empty"
			, HostnameOrIp = "127.0.0.1"
			, IpValidity = null
			, UserName = "admin"
			, Password = "rw"
			, Port = 12346
			, ProxyID = null
			, Source = null
			, SSCPAddress = 1
			, Ssl = false
			, ValidateCertificate = false
		};

		/// <summary>
		/// Gets hostname or IP address of target device
		/// </summary>
		public string HostnameOrIp { get; private set; }
		/// <summary>
		/// Gets the TCP port number
		/// </summary>
		public Int32 Port { get; private set; }
		/// <summary>
		/// Gets the SSL flag
		/// </summary>
		public Boolean Ssl { get; private set; }
		/// <summary>
		/// Gets the certificate validation flag
		/// </summary>
		public Boolean ValidateCertificate { get; private set; }
		/// <summary>
		/// Gets username
		/// </summary>
		public String UserName { get; private set; }
		/// <summary>
		/// Gets password
		/// </summary>
		public String Password { get; private set; }
		/// <summary>
		/// Gets time zone
		/// </summary>
		public String TimeZone { get; private set; }
		/// <summary>
		/// Gets device address
		/// </summary>
		public byte SSCPAddress { get; private set; }
		/// <summary>
		/// Gets proxy identifier
		/// </summary>
		public String ProxyID { get; private set; }
		/// <summary>
		/// Gets the IP string validation info
		/// </summary>
		public Exception IpValidity { get; private set; }
		/// <summary>
		/// Gets connection name
		/// </summary>
		public string ConnectionName { get; private set; }
		/// <summary>
		/// Gets the reference to a TerminalAssignedDevice item the HMI Connection Data was created from
		/// </summary>
		public MovableItem Source { get; private set; }
	}
#endif
}
