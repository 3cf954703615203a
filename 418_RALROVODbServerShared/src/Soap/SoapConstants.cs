/*
 * Holds the fixed strings and XML names used by the SOAP message code of this shared server
 * library. The public members are SOAPAction strings, one per service operation. The internal
 * members are XML namespace URIs, cached XName values and ISO 8601 default field values. The rest
 * are message template strings loaded from embedded resources by ReadResourceTemplate. Everything
 * is static. The XName fields are built from the namespace constants, and by the time any static
 * readonly field is first read, every template has already been loaded.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace RALROVO.Db.Server.Shared.Soap
{
	/// <summary>
	/// Static class with no static constructor. Its const fields are compiled into the code that
	/// reads them, including other assemblies, so changing a SOAPAction string only takes effect in
	/// callers that are rebuilt. The static readonly XNames and templates are read at run time
	/// instead.
	/// </summary>
	public static class SoapConstants
	{
		/// <summary>
		/// Each action string is one shared prefix followed by the operation name. That last
		/// segment matches the local name of the request XName below, e.g. SOAPAction_SaveData ends
		/// in SaveData, the local name of XName_SaveData. ServerAlive and GetServerVersion have
		/// actions and templates here but no XNames.
		/// </summary>
		public const string SOAPAction_GetAllVariables = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetAllVariables";
        public const string SOAPAction_GetData = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetData";
        public const string SOAPAction_GetDataAsync = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetDataAsync";
        public const string SOAPAction_GetVariables = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetVariables";
        public const string SOAPAction_SaveData = "http://dev.historydb.example/esgdb/HistoryDbAccess/SaveData";
        public const string SOAPAction_DeleteData = "http://dev.historydb.example/esgdb/HistoryDbAccess/DeleteData";
        public const string SOAPAction_DeleteVariables = "http://dev.historydb.example/esgdb/HistoryDbAccess/DeleteVariables";
        public const string SOAPAction_ReplaceData = "http://dev.historydb.example/esgdb/HistoryDbAccess/ReplaceData";
        public const string SOAPAction_EnsureVariables = "http://dev.historydb.example/esgdb/HistoryDbAccess/EnsureVariables";
        public const string SOAPAction_GetParticularData = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetParticularData";
        public const string SOAPAction_GetParticularDataAsync = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetParticularDataAsync";
        public const string SOAPAction_GetTransformedData = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetTransformedData";
        public const string SOAPAction_GetTransformedDataAsync = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetTransformedDataAsync";
        public const string SOAPAction_CheckCredentials = "http://dev.historydb.example/esgdb/HistoryDbAccess/CheckCredentials";
        public const string SOAPAction_ServerAlive = "http://dev.historydb.example/esgdb/HistoryDbAccess/ServerAlive";
        public const string SOAPAction_GetServerVersion = "http://dev.historydb.example/esgdb/HistoryDbAccess/GetServerVersion";

		#region XmlNamespaces

		/// <summary>
		/// Service namespace for operation elements, their Response/Result wrappers and their
		/// parameters. Operation names are PascalCase (GetData) and parameter names are lowercase
		/// (offset, utcFrom), and XName matching is case-sensitive.
		/// </summary>
		internal const string XmlNamespace_RalrovoDb = "http://dev.historydb.example/esgdb";
		/// <summary>
		/// Namespace in the default form that DataContractSerializer derives from the CLR namespace
		/// RALROVO.Db.Server.Shared. Credentials members, variable descriptions, value records,
		/// aggregation names and key/value pairs below are all built on it rather than on the
		/// service namespace.
		/// </summary>
		internal const string XmlNamespace_RalrovoDb_Shared = "http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared";
		/// <summary>
		/// SOAP 1.1 envelope namespace; XName_Header and XName_Body are built on it.
		/// </summary>
		internal const string XmlNamespace_SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";
		/// <summary>
		/// SOAP 1.2 envelope namespace, despite the field name. Only Header and mustUnderstand are
		/// built on it, so XName_Header_GZip and XName_Header never match the same element.
		/// </summary>
		internal const string XmlNamespace_SoapEnvelope_GZip = "http://www.w3.org/2003/05/soap-envelope";
		/// <summary>
		/// WS-Addressing 1.0 namespace, the one the Action and To header element names below belong
		/// to.
		/// </summary>
		internal const string XmlNamespace_Addressing = "http://www.w3.org/2005/08/addressing";
		/// <summary>
		/// Namespace DataContractSerializer uses for the items of serialized primitive arrays;
		/// XName_string uses it for string items.
		/// </summary>
		internal const string XmlNamespace_SeriaizationArrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

		#endregion XmlNamespaces

		#region XNames

        /// <summary>
        /// XName instances are atomized, so the same namespace and local name always give the same
        /// object, and equality is a reference check. Caching them in static fields avoids
        /// rebuilding each name for every message.
        /// </summary>
        internal static readonly XName XName_Header_GZip = (XNamespace)XmlNamespace_SoapEnvelope_GZip + "Header";
        internal static readonly XName XName_mustUnderstand_GZip = (XNamespace)XmlNamespace_SoapEnvelope_GZip + "mustUnderstand";
		internal static readonly XName XName_Action_Addressing = (XNamespace)XmlNamespace_Addressing + "Action";
		internal static readonly XName XName_To_Addressing = (XNamespace)XmlNamespace_Addressing + "To";

		internal static readonly XName XName_SaveData = (XNamespace)XmlNamespace_RalrovoDb + "SaveData";

		internal static readonly XName XName_DeleteDataResponse = (XNamespace)XmlNamespace_RalrovoDb + "DeleteDataResponse";
		internal static readonly XName XName_DeleteDataResult = (XNamespace)XmlNamespace_RalrovoDb + "DeleteDataResult";
		/// <summary>
		/// Same namespace and local name as XName_ReturnCode, so the two fields are the same XName
		/// and match the same elements.
		/// </summary>
		internal static readonly XName XName_DeleteDataCode = (XNamespace)XmlNamespace_RalrovoDb + "returnCode";

		internal static readonly XName XName_EnsureVariables = (XNamespace)XmlNamespace_RalrovoDb + "EnsureVariables";

		internal static readonly XName XName_DeleteVariablesResponse = (XNamespace)XmlNamespace_RalrovoDb + "DeleteVariablesResponse";
		internal static readonly XName XName_DeleteVariablesResult = (XNamespace)XmlNamespace_RalrovoDb + "DeleteVariablesResult";
		internal static readonly XName XName_DeleteData = (XNamespace)XmlNamespace_RalrovoDb + "DeleteData";
		internal static readonly XName XName_DeleteVariables = (XNamespace)XmlNamespace_RalrovoDb + "DeleteVariables";
		internal static readonly XName XName_SaveDataResponse = (XNamespace)XmlNamespace_RalrovoDb + "SaveDataResponse";
		internal static readonly XName XName_SaveDataResult = (XNamespace)XmlNamespace_RalrovoDb + "SaveDataResult";

		internal static readonly XName XName_ReplaceData = (XNamespace)XmlNamespace_RalrovoDb + "ReplaceData";
		internal static readonly XName XName_ReplaceDataResponse = (XNamespace)XmlNamespace_RalrovoDb + "ReplaceDataResponse";
		internal static readonly XName XName_ReplaceDataResult = (XNamespace)XmlNamespace_RalrovoDb + "ReplaceDataResult";

		internal static readonly XName XName_CheckCredentials = (XNamespace)XmlNamespace_RalrovoDb + "CheckCredentials";
		internal static readonly XName XName_CheckCredentialsResponse = (XNamespace)XmlNamespace_RalrovoDb + "CheckCredentialsResponse";
		internal static readonly XName XName_CheckCredentialsResult = (XNamespace)XmlNamespace_RalrovoDb + "CheckCredentialsResult";

		internal static readonly XName XName_GetData = (XNamespace)XmlNamespace_RalrovoDb + "GetData";
		internal static readonly XName XName_GetDataResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetDataResponse";
		internal static readonly XName XName_GetDataResult = (XNamespace)XmlNamespace_RalrovoDb + "GetDataResult";

		internal static readonly XName XName_GetDataAsync = (XNamespace)XmlNamespace_RalrovoDb + "GetDataAsync";
		internal static readonly XName XName_GetDataAsyncResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetDataAsyncResponse";
		internal static readonly XName XName_GetDataAsyncResult = (XNamespace)XmlNamespace_RalrovoDb + "GetDataAsyncResult";

		internal static readonly XName XName_GetAllVariables = (XNamespace)XmlNamespace_RalrovoDb + "GetAllVariables";
		internal static readonly XName XName_GetAllVariablesResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetAllVariablesResponse";
		internal static readonly XName XName_GetAllVariablesResult = (XNamespace)XmlNamespace_RalrovoDb + "GetAllVariablesResult";

		internal static readonly XName XName_GetVariables = (XNamespace)XmlNamespace_RalrovoDb + "GetVariables";
		internal static readonly XName XName_GetVariablesResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetVariablesResponse";
		internal static readonly XName XName_GetVariablesResult = (XNamespace)XmlNamespace_RalrovoDb + "GetVariablesResult";

		internal static readonly XName XName_GetParticularData = (XNamespace)XmlNamespace_RalrovoDb + "GetParticularData";
		internal static readonly XName XName_GetParticularDataResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetParticularDataResponse";
		internal static readonly XName XName_GetParticularDataResult = (XNamespace)XmlNamespace_RalrovoDb + "GetParticularDataResult";

		internal static readonly XName XName_GetParticularDataAsync = (XNamespace)XmlNamespace_RalrovoDb + "GetParticularDataAsync";
		internal static readonly XName XName_GetParticularDataAsyncResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetParticularDataAsyncResponse";
		internal static readonly XName XName_GetParticularDataAsyncResult = (XNamespace)XmlNamespace_RalrovoDb + "GetParticularDataAsyncResult";

		internal static readonly XName XName_GetTransformedData = (XNamespace)XmlNamespace_RalrovoDb + "GetTransformedData";
		internal static readonly XName XName_GetTransformedDataResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetTransformedDataResponse";
		internal static readonly XName XName_GetTransformedDataResult = (XNamespace)XmlNamespace_RalrovoDb + "GetTransformedDataResult";

		internal static readonly XName XName_GetTransformedDataAsync = (XNamespace)XmlNamespace_RalrovoDb + "GetTransformedDataAsync";
		internal static readonly XName XName_GetTransformedDataAsyncResponse = (XNamespace)XmlNamespace_RalrovoDb + "GetTransformedDataAsyncResponse";
		internal static readonly XName XName_GetTransformedDataAsyncResult = (XNamespace)XmlNamespace_RalrovoDb + "GetTransformedDataAsyncResult";

		/// <summary>
		/// Unlike the operation names around it, this collection name is in the shared
		/// data-contract namespace, not the service namespace.
		/// </summary>
		internal static readonly XName XName_ArrayOfKeyValuePair = (XNamespace)XmlNamespace_RalrovoDb_Shared + "ArrayOfKeyValuePair";

		/// <summary>
		/// Paging names in the service namespace. There is one next-offset name each for variables,
		/// values and intervals, plus a plain nextOffset, using the same prefixes as the
		/// offset/count request names further down.
		/// </summary>
		internal static readonly XName XName_MoreDataAvailable = (XNamespace)XmlNamespace_RalrovoDb + "moreDataAvailable";
		internal static readonly XName XName_NextVariableOffset = (XNamespace)XmlNamespace_RalrovoDb + "nextVariableOffset";
		internal static readonly XName XName_NextValueOffset = (XNamespace)XmlNamespace_RalrovoDb + "nextValueOffset";
		internal static readonly XName XName_nextIntervalOffset = (XNamespace)XmlNamespace_RalrovoDb + "nextIntervalOffset";
		internal static readonly XName XName_nextOffset = (XNamespace)XmlNamespace_RalrovoDb + "nextOffset";

		internal static readonly XName XName_ReturnCode = (XNamespace)XmlNamespace_RalrovoDb + "returnCode";

		/// <summary>
		/// Parameter element names in the service namespace. variablesKey and variableKeys differ
		/// only in word order, so they are separate XNames and are not interchangeable.
		/// </summary>
		internal static readonly XName XName_records = (XNamespace)XmlNamespace_RalrovoDb + "records";
		internal static readonly XName XName_credentials = (XNamespace)XmlNamespace_RalrovoDb + "credentials";
		internal static readonly XName XName_variables = (XNamespace)XmlNamespace_RalrovoDb + "variables";
		internal static readonly XName XName_variablesKey = (XNamespace)XmlNamespace_RalrovoDb + "variablesKey";
		internal static readonly XName XName_variableKeys = (XNamespace)XmlNamespace_RalrovoDb + "variableKeys";
		internal static readonly XName XName_request = (XNamespace)XmlNamespace_RalrovoDb + "request";

		/// <summary>
		/// utcFrom/utcTo and from/to are four distinct names in the same namespace; which pair an
		/// element uses decides which field finds it.
		/// </summary>
		internal static readonly XName XName_utcFrom = (XNamespace)XmlNamespace_RalrovoDb + "utcFrom";
		internal static readonly XName XName_utcTo = (XNamespace)XmlNamespace_RalrovoDb + "utcTo";

		internal static readonly XName XName_from = (XNamespace)XmlNamespace_RalrovoDb + "from";
		internal static readonly XName XName_to = (XNamespace)XmlNamespace_RalrovoDb + "to";

		/// <summary>
		/// Offset/count pairs come in four forms: plain, variable, value and interval. Each pair
		/// shares its prefix with the matching next-offset name above.
		/// </summary>
		internal static readonly XName XName_offset = (XNamespace)XmlNamespace_RalrovoDb + "offset";
		internal static readonly XName XName_count = (XNamespace)XmlNamespace_RalrovoDb + "count";

		internal static readonly XName XName_variableOffset = (XNamespace)XmlNamespace_RalrovoDb + "variableOffset";
		internal static readonly XName XName_variableCount = (XNamespace)XmlNamespace_RalrovoDb + "variableCount";

		internal static readonly XName XName_valueOffset = (XNamespace)XmlNamespace_RalrovoDb + "valueOffset";
		internal static readonly XName XName_valueCount = (XNamespace)XmlNamespace_RalrovoDb + "valueCount";

		internal static readonly XName XName_intervalOffset = (XNamespace)XmlNamespace_RalrovoDb + "intervalOffset";
		internal static readonly XName XName_intervalCount = (XNamespace)XmlNamespace_RalrovoDb + "intervalCount";

		internal static readonly XName XName_referenceTime = (XNamespace)XmlNamespace_RalrovoDb + "referenceTime";

		internal static readonly XName XName_dataSpecification = (XNamespace)XmlNamespace_RalrovoDb + "dataSpecification";

		/// <summary>
		/// Name and Password are in the shared namespace, while XName_credentials is in the service
		/// namespace. A lookup by bare local name, such as Element("Name") with no namespace,
		/// therefore matches neither of them.
		/// </summary>
		internal static readonly XName XName_Name = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Name";
		internal static readonly XName XName_Password = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Password";

		/// <summary>
		/// SOAP 1.1 envelope parts, distinct from XName_Header_GZip because the namespaces differ.
		/// </summary>
		internal static readonly XName XName_Header = (XNamespace)XmlNamespace_SoapEnvelope + "Header";
		internal static readonly XName XName_Body = (XNamespace)XmlNamespace_SoapEnvelope + "Body";
		/// <summary>
		/// Variable description and value record names share the data-contract namespace with the
		/// typed value names that follow, one per value kind: double, blob, boolean, date-time,
		/// string and 64-bit integer.
		/// </summary>
		internal static readonly XName XName_VariableDescription = (XNamespace)XmlNamespace_RalrovoDb_Shared + "VariableDescription";

		internal static readonly XName XName_ValueRecord = (XNamespace)XmlNamespace_RalrovoDb_Shared + "ValueRecord";
		internal static readonly XName XName_DoubleValue = (XNamespace)XmlNamespace_RalrovoDb_Shared + "DoubleValue";
		internal static readonly XName XName_BlobValue = (XNamespace)XmlNamespace_RalrovoDb_Shared + "BlobValue";
		internal static readonly XName XName_BooleanValue = (XNamespace)XmlNamespace_RalrovoDb_Shared + "BooleanValue";
		internal static readonly XName XName_DateTimeValue = (XNamespace)XmlNamespace_RalrovoDb_Shared + "DateTimeValue";
		internal static readonly XName XName_StringValue = (XNamespace)XmlNamespace_RalrovoDb_Shared + "StringValue";
		internal static readonly XName XName_Int64Value = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Int64Value";

		internal static readonly XName XName_DefaultValue = (XNamespace)XmlNamespace_RalrovoDb_Shared + "DefaultValue";

		/// <summary>
		/// XName_From and XName_To are capitalized names in the shared namespace. XName_from and
		/// XName_to (service namespace) and XName_To_Addressing (addressing namespace) are further
		/// distinct XNames, because both the namespace and the letter case take part in equality.
		/// </summary>
		internal static readonly XName XName_From = (XNamespace)XmlNamespace_RalrovoDb_Shared + "From";
		internal static readonly XName XName_Interpolation = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Interpolation";
		internal static readonly XName XName_IsoPattern = (XNamespace)XmlNamespace_RalrovoDb_Shared + "IsoPattern";
		internal static readonly XName XName_MaxNeighborDistance = (XNamespace)XmlNamespace_RalrovoDb_Shared + "MaxNeighborDistance";
		internal static readonly XName XName_TimeZone = (XNamespace)XmlNamespace_RalrovoDb_Shared + "TimeZone";
		internal static readonly XName XName_To = (XNamespace)XmlNamespace_RalrovoDb_Shared + "To";
		internal static readonly XName XName_Types = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Types";
		/// <summary>
		/// The field name is plural but its local name is the singular AggregationType; the local
		/// name is what gets matched.
		/// </summary>
		internal static readonly XName XName_AggregationTypes = (XNamespace)XmlNamespace_RalrovoDb_Shared + "AggregationType";

		/// <summary>
		/// Local name DataContractSerializer gives each item of a serialized string array,
		/// qualified with the arrays namespace above.
		/// </summary>
		internal static readonly XName XName_string = (XNamespace)XmlNamespace_SeriaizationArrays + "string";

		internal static readonly XName XName_ForceSave = (XNamespace)XmlNamespace_RalrovoDb_Shared + "ForceSave";

		/// <summary>
		/// UtcTimeStamp and GoodThrough are shared-namespace member names; when a value is absent,
		/// the DefaultDateTime text below is the date-time form this class provides.
		/// </summary>
		internal static readonly XName XName_UtcTimeStamp = (XNamespace)XmlNamespace_RalrovoDb_Shared + "UtcTimeStamp";
		internal static readonly XName XName_GoodThrough = (XNamespace)XmlNamespace_RalrovoDb_Shared + "GoodThrough";

		internal static readonly XName XName_HistoryValueType = (XNamespace)XmlNamespace_RalrovoDb_Shared + "HistoryValueType";

		internal static readonly XName XName_Interval = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Interval";
		internal static readonly XName XName_Keys = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Keys";
		internal static readonly XName XName_Mvr = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Mvr";
		internal static readonly XName XName_Vals = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Vals";

		internal static readonly XName XName_I = (XNamespace)XmlNamespace_RalrovoDb_Shared + "I";
		internal static readonly XName XName_VAg = (XNamespace)XmlNamespace_RalrovoDb_Shared + "VAg";

		internal static readonly XName XName_Data = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Data";
		internal static readonly XName XName_B = (XNamespace)XmlNamespace_RalrovoDb_Shared + "B";
		internal static readonly XName XName_E = (XNamespace)XmlNamespace_RalrovoDb_Shared + "E";
		internal static readonly XName XName_F = (XNamespace)XmlNamespace_RalrovoDb_Shared + "F";
		internal static readonly XName XName_Q = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Q";

		internal static readonly XName XName_Min = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Min";
		internal static readonly XName XName_Max = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Max";
		internal static readonly XName XName_Integral = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Integral";
		internal static readonly XName XName_WeightedAvg = (XNamespace)XmlNamespace_RalrovoDb_Shared + "WeightedAvg";
		internal static readonly XName XName_Med = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Med";
		internal static readonly XName XName_First = (XNamespace)XmlNamespace_RalrovoDb_Shared + "First";
		internal static readonly XName XName_Last = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Last";

		internal static readonly XName XName_O = (XNamespace)XmlNamespace_RalrovoDb_Shared + "O";
		internal static readonly XName XName_S = (XNamespace)XmlNamespace_RalrovoDb_Shared + "S";
		internal static readonly XName XName_V = (XNamespace)XmlNamespace_RalrovoDb_Shared + "V";

		internal static readonly XName XName_Dv = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Dv";
		internal static readonly XName XName_Gt = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Gt";
		internal static readonly XName XName_Hvt = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Hvt";
		internal static readonly XName XName_Ivl = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Ivl";
		internal static readonly XName XName_Ts = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Ts";
		internal static readonly XName XName_Bv = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Bv";
		internal static readonly XName XName_Iv = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Iv";
		internal static readonly XName XName_Sv = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Sv";
		internal static readonly XName XName_BinV = (XNamespace)XmlNamespace_RalrovoDb_Shared + "BinV";
		internal static readonly XName XName_Dtv = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Dtv";

		/// <summary>
		/// Key/value pair names in the shared namespace, matching the element type of
		/// XName_ArrayOfKeyValuePair above.
		/// </summary>
		internal static readonly XName XName_KeyValuePair = (XNamespace)XmlNamespace_RalrovoDb_Shared + "KeyValuePair";
		internal static readonly XName XName_IsKey = (XNamespace)XmlNamespace_RalrovoDb_Shared + "IsKey";
		internal static readonly XName XName_Key = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Key";
		internal static readonly XName XName_Value = (XNamespace)XmlNamespace_RalrovoDb_Shared + "Value";

		#endregion XNames

		#region Constants for field values

		/// <summary>
		/// ISO 8601 UTC text: the trailing Z marks UTC. It is the first day of year 1 at 12:00, not
		/// at midnight, so it is not the same text as DateTime.MinValue written in round-trip form.
		/// </summary>
		internal const string DefaultDateTime = "0001-01-01T12:00:00Z";
		/// <summary>
		/// ISO 8601 zero-length duration, the lexical form xsd:duration uses, e.g. what
		/// XmlConvert.ToString(TimeSpan.Zero) produces.
		/// </summary>
		internal const string DefaultTimeSpan = "PT0S";
		#endregion Constants for field values

		#region Soap Envelope Template

		/// <summary>
		/// Returns the full text of an embedded template by building its manifest resource name
		/// from a fixed prefix plus the given file name. E.g. "SaveDataRequestTemplate.xml" is
		/// looked up as RALROVO.Db.Server.Shared.Soap.Templates.SaveDataRequestTemplate.xml. If no
		/// resource has that name, GetManifestResourceStream returns null and the StreamReader
		/// constructor throws ArgumentNullException.
		/// </summary>
		internal static string ReadResourceTemplate(string templateName)
		{
			// Looks in the assembly that defines SoapConstants, not in the caller's assembly.
			// Disposing the reader at the end of the using block also closes the resource stream.
			using (StreamReader s = new StreamReader(typeof(SoapConstants).GetTypeInfo().Assembly.GetManifestResourceStream($"RALROVO.Db.Server.Shared.Soap.Templates.{templateName}")))
			{
				// StreamReader defaults to UTF-8 and detects a byte order mark, so a template
				// saved with a BOM does not carry it into the returned string.
				return s.ReadToEnd();
			}
		}

		#region CheckCredentials
		/// <summary>
		/// Template fields are static readonly and initialized in textual order during type
		/// initialization. If any template resource cannot be read, the exception surfaces as
		/// TypeInitializationException, and every later read of this class's static readonly fields
		/// fails the same way.
		/// </summary>
		internal static readonly string CheckCredentialsRequestTemplate = ReadResourceTemplate("CheckCredentialsRequestTemplate.xml");

		internal static readonly string CheckCredentialsResponseTemplate = ReadResourceTemplate("CheckCredentialsResponseTemplate.xml");
		#endregion

		#region SaveData
		/// <summary>
		/// Each operation has a request and a response template, each loaded once and shared by all
		/// callers as one immutable string.
		/// </summary>
		internal static readonly string SaveDataRequestTemplate = ReadResourceTemplate("SaveDataRequestTemplate.xml");

		internal static readonly string SaveDataResponseTemplate = ReadResourceTemplate("SaveDataResponseTemplate.xml");
		#endregion

		#region EnsureVariables
		internal static readonly string EnsureVariablesRequestTemplate = ReadResourceTemplate("EnsureVariablesRequestTemplate.xml");

		internal static readonly string EnsureVariablesResponseTemplate = ReadResourceTemplate("EnsureVariablesResponseTemplate.xml");
		#endregion

		#region DeleteData
		internal static readonly string DeleteDataRequestTemplate = ReadResourceTemplate("DeleteDataRequestTemplate.xml");

		internal static readonly string DeleteDataResponseTemplate = ReadResourceTemplate("DeleteDataResponseTemplate.xml");
		#endregion

		#region DeleteVariables
		internal static readonly string DeleteVariablesRequestTemplate = ReadResourceTemplate("DeleteVariablesRequestTemplate.xml");

		internal static readonly string DeleteVariablesResponseTemplate = ReadResourceTemplate("DeleteVariablesResponseTemplate.xml");
		#endregion

		#region ReplaceData
		internal static readonly string ReplaceDataRequestTemplate = ReadResourceTemplate("ReplaceDataRequestTemplate.xml");

		internal static readonly string ReplaceDataResponseTemplate = ReadResourceTemplate("ReplaceDataResponseTemplate.xml");
		#endregion

		#region GetAllVariables
		internal static readonly string GetAllVariablesRequestTemplate = ReadResourceTemplate("GetAllVariablesRequestTemplate.xml");

		internal static readonly string GetAllVariablesResponseTemplate = ReadResourceTemplate("GetAllVariablesResponseTemplate.xml");
		#endregion

		#region GetData
		/// <summary>
		/// GetData, GetParticularData and GetTransformedData load three templates each: a request,
		/// a response and an Async response.
		/// </summary>
		internal static readonly string GetDataRequestTemplate = ReadResourceTemplate("GetDataRequestTemplate.xml");

		internal static readonly string GetDataResponseTemplate = ReadResourceTemplate("GetDataResponseTemplate.xml");

		/// <summary>
		/// The Async variant has its own response template, but this class loads no request
		/// template under an Async name.
		/// </summary>
		internal static readonly string GetDataAsyncResponseTemplate = ReadResourceTemplate("GetDataAsyncResponseTemplate.xml");
		#endregion

		#region GetParticularData
		internal static readonly string GetParticularDataRequestTemplate = ReadResourceTemplate("GetParticularDataRequestTemplate.xml");

		internal static readonly string GetParticularDataResponseTemplate = ReadResourceTemplate("GetParticularDataResponseTemplate.xml");

		internal static readonly string GetParticularDataAsyncResponseTemplate = ReadResourceTemplate("GetParticularDataAsyncResponseTemplate.xml");
		#endregion

		#region GetVariables
		internal static readonly string GetVariablesRequestTemplate = ReadResourceTemplate("GetVariablesRequestTemplate.xml");

		internal static readonly string GetVariablesResponseTemplate = ReadResourceTemplate("GetVariablesResponseTemplate.xml");
		#endregion

		#region GetTransformedData
		internal static readonly string GetTransformedDataRequestTemplate = ReadResourceTemplate("GetTransformedDataRequestTemplate.xml");

		internal static readonly string GetTransformedDataResponseTemplate = ReadResourceTemplate("GetTransformedDataResponseTemplate.xml");

		internal static readonly string GetTransformedDataAsyncResponseTemplate = ReadResourceTemplate("GetTransformedDataAsyncResponseTemplate.xml");
		#endregion

		#region ServerAlive
		/// <summary>
		/// ServerAlive has templates and a SOAPAction here, but this class defines no XNames for
		/// its elements.
		/// </summary>
		internal static readonly string ServerAliveRequestTemplate = ReadResourceTemplate("ServerAliveRequestTemplate.xml");

		internal static readonly string ServerAliveResponseTemplate = ReadResourceTemplate("ServerAliveResponseTemplate.xml");
		#endregion

		#region GetServerVersion
		/// <summary>
		/// Last template pair. It is loaded in the same type initialization as all the others, so
		/// every template must exist as an embedded resource for any of them to be usable.
		/// </summary>
		internal static readonly string GetServerVersionRequestTemplate = ReadResourceTemplate("GetServerVersionRequestTemplate.xml");

		internal static readonly string GetServerVersionResponseTemplate = ReadResourceTemplate("GetServerVersionResponseTemplate.xml");
		#endregion // GetServerVersionResponseTemplate

		#endregion Soap Envelope Template
	}
}
