/*
 * Converts between the server's data objects and SOAP XML messages, using LINQ to XML. Incoming
 * requests go through the Parse* methods, which all call ExtractCredentials to find the operation
 * element under the SOAP Body and read its credentials child. They then read each parameter with
 * ExtractChildElementValue, passing fallback text, so a missing optional element becomes a default
 * value rather than an error. Outgoing responses are built by filling a SoapConstants template
 * with string Replace, parsing it, and appending arrays made by the Create*Elements helpers under
 * the result element. The Extract* methods for GetData, GetParticularData and GetTransformedData
 * read such responses back into result objects, and ChangeGZipNamespace swaps the SOAP envelope
 * namespace of a document in place. The class is static and holds no state, so any call order
 * works.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.Db.Server.Shared.Soap;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace RALROVO.Db.Server.Shared.Soap
{
    /// <summary>
    /// Every member works on the XElement or XDocument it is given, or on a new one it builds.
    /// Nothing is cached between calls, so concurrent callers do not interfere as long as they do
    /// not share a document.
    /// </summary>
    public static class SoapUtils
    {
        #region Create Element methods

        /// <summary>
        /// Adds a child element named name with value as content, but only when value is neither
        /// null nor equal to default(T). For value types, false, 0 and the default DateTime produce
        /// no element. For reference types such as string, the default is null, so any non-null
        /// value is written, including an empty string.
        /// </summary>
        private static void AddIfNotDefault<T>(XElement element, XName name, T value)
        {
            // The null check must come first, because calling Equals on a null value would throw
            // NullReferenceException.
            if (value != null)
            {
                T defaultValue = default(T);
                // Example: for a double, 0.0 equals default(double) and is skipped, while 3.5 is
                // written as a child element. For a bool, only true produces an element.
                if (!(value.Equals(defaultValue)))
                {
                    element.Add(new XElement(name, value));
                }
            }
        }

        /// <summary>
        /// Builds one ValueRecord element per record, in list order, so elements[i] always belongs
        /// to records[i]. Typed payload fields go through AddIfNotDefault and disappear when they
        /// hold their default value. The bookkeeping fields are always written. ExtractValueRecords
        /// reads this same shape back and fills omitted fields from its fallback text.
        /// </summary>
        public static XElement[] CreateValueRecordElements(IList<ValueRecord> records)
        {
            XElement[] elements = new XElement[records.Count];

            for (int iRecord = 0; iRecord < records.Count; iRecord++)
            {
                ValueRecord record = records[iRecord];
                XElement element;
                // The chained assignment stores the new element in the result array and keeps a
                // local handle, so the children below are added to the array entry itself.
                element = elements[iRecord] = new XElement(SoapConstants.XName_ValueRecord);

                // The blob bytes are Base64-encoded because XML content must be text. A null blob
                // becomes an empty string, and since a string is only skipped when null, a
                // BlobValue element is written for every record.
                AddIfNotDefault(element, SoapConstants.XName_BlobValue, record.BlobValue != null ? Convert.ToBase64String(record.BlobValue) : "");
                AddIfNotDefault(element, SoapConstants.XName_BooleanValue, record.BooleanValue);
                AddIfNotDefault(element, SoapConstants.XName_DateTimeValue, record.DateTimeValue);
                AddIfNotDefault(element, SoapConstants.XName_DoubleValue, record.DoubleValue);
                // ForceSave, GoodThrough, HistoryValueType, Interval, Keys and UtcTimeStamp are
                // added unconditionally, so the reader always finds them even when they hold
                // default values.
                element.Add(new XElement(SoapConstants.XName_ForceSave, record.ForceSave));
                element.Add(new XElement(SoapConstants.XName_GoodThrough, record.GoodThrough));
                element.Add(new XElement(SoapConstants.XName_HistoryValueType, record.HistoryValueType));
                AddIfNotDefault(element, SoapConstants.XName_Int64Value, record.Int64Value);
                element.Add(new XElement(SoapConstants.XName_Interval, record.Interval));
                // The key/value pairs are wrapped in a single Keys element. This matches
                // ExtractValueRecords, which reads them through recordElement.Element(XName_Keys).
                element.Add(new XElement(SoapConstants.XName_Keys, CreateKeyValuePairElements(record.Keys)));
                AddIfNotDefault(element, SoapConstants.XName_StringValue, record.StringValue);                
                element.Add(new XElement(SoapConstants.XName_UtcTimeStamp, record.UtcTimeStamp));
            }

            return elements;
        }

        /// <summary>
        /// Builds the CheckCredentials reply by substituting the outcome into the template and
        /// parsing the result into a new document.
        /// </summary>
        public static XDocument CreateCheckCredentialsResponse(bool authenticated)
        {
            // XmlConvert.ToString writes the lowercase XML Schema boolean text ("true" or "false")
            // rather than bool.ToString's capitalised form.
            return XDocument.Parse(SoapConstants.CheckCredentialsResponseTemplate.
                Replace("{CHECK_CREDENTIALS_RESULT}", XmlConvert.ToString(authenticated)));
        }

        /// <summary>
        /// The template holds no placeholders. It is parsed again on every call, so each caller
        /// gets its own document and may modify it without affecting other callers.
        /// </summary>
        public static XDocument CreateServerAliveDataResponse()
        {
            return XDocument.Parse(SoapConstants.ServerAliveResponseTemplate);
        }
        
        /// <summary>
        /// Same as the alive response: a fresh parse of a fixed template on every call.
        /// </summary>
        public static XDocument CreateGetServerVersionDataResponse()
        {
            return XDocument.Parse(SoapConstants.GetServerVersionResponseTemplate);
        }

        /// <summary>
        /// Only the credentials are needed here, so the operation element returned by
        /// ExtractCredentials is discarded.
        /// </summary>
        public static void ParseCheckCredentialsRequest(XDocument request, out Credentials credentials)
        {
            ExtractCredentials(request, SoapConstants.XName_CheckCredentials, out credentials);
        }

        #endregion

        #region Parse methods
        /// <summary>
        /// Rewrites a document in place from one SOAP envelope namespace to the other. With request
        /// true it converts SOAP 1.2 to SOAP 1.1; with request false it converts SOAP 1.1 to SOAP
        /// 1.2. Both root-level namespace declarations and the names of elements in that namespace
        /// are changed. Elements in other namespaces and attribute names are left as they are.
        /// </summary>
        public static void ChangeGZipNamespace(XDocument requestDoc, bool request)
        {
            XNamespace fromNs;
            XNamespace toNs;
            // The two branches are mirror images, so calling the method with true and then with
            // false restores the original envelope namespace.
            if (request)
            {
                fromNs = "http://www.w3.org/2003/05/soap-envelope";
                toNs = "http://schemas.xmlsoap.org/soap/envelope/";
            }
            else
            {
                fromNs = "http://schemas.xmlsoap.org/soap/envelope/";
                toNs = "http://www.w3.org/2003/05/soap-envelope";
            }
            // Only the root element's attributes are inspected. Any attribute whose value equals
            // the old namespace URI, which is normally an xmlns declaration, is pointed at the new
            // one. This keeps the existing prefix bound to the new namespace when the document is
            // written.
            foreach (var attribute in requestDoc.Root.Attributes())
            {
                if (attribute.Value == fromNs)
                {
                    // NamespaceName yields the plain URI string, which is what an attribute value
                    // needs.
                    attribute.Value = toNs.NamespaceName;
                }
            }
            // The matching elements are collected into an array before any renaming, so changing
            // Name does not disturb a live enumeration of the tree. The query includes the root
            // itself, which is normally the Envelope.
            XElement[] elems = requestDoc.Root.DescendantsAndSelf().Where(x=> x.Name.Namespace == fromNs).ToArray();
            foreach (var elem in elems)
            {
                // Each element keeps its local name and only its namespace changes. For example,
                // Body in the old namespace becomes Body in the new one.
                elem.Name = toNs + elem.Name.LocalName;
            }
        }
        /// <summary>
        /// Produces one ArrayOfKeyValuePair element per inner array, each holding that array's
        /// KeyValuePair elements. This is the shape ExtractKeyValuePairArray reads when given the
        /// same tag name.
        /// </summary>
        public static XElement[] CreateArrayOfKeyValuePairElements(List<KeyValuePair[]> arrayOfKeys)
        {
            XElement[] elements = new XElement[arrayOfKeys.Count];

            for (int i = 0; i < arrayOfKeys.Count; i++)
            {
                XElement element = new XElement(SoapConstants.XName_ArrayOfKeyValuePair);
                var keyValuePairElements = CreateKeyValuePairElements(arrayOfKeys[i]);
                element.Add(keyValuePairElements);
                elements[i] = element;
            }
            return elements;
        }
        
        /// <summary>
        /// Writes only each variable's keys, as a Keys element containing KeyValuePair children.
        /// ExtractVariableDescriptions reads this back by taking the first Keys child of each
        /// VariableDescription.
        /// </summary>
        private static XElement[] CreateVariableDescriptionElements(List<VariableDescription> variables)
        {
            XElement[] elements = new XElement[variables.Count];

            for (int i = 0; i < variables.Count; i++)
            {
                VariableDescription variable = variables[i];
                XElement element = elements[i] = new XElement(SoapConstants.XName_VariableDescription);
                XName childName;
                Object[] childValue;

                childName = SoapConstants.XName_Keys;
                childValue = CreateKeyValuePairElements(variable.Keys);

                element.Add(new XElement(childName, childValue));
            }
            return elements;
        }

        /// <summary>
        /// Serialises each pair as IsKey, Key and Value children, always in that order and always
        /// all three. The IsId property is written under the IsKey name, and ExtractKeyValuePairs
        /// passes IsKey back as the first constructor argument. An empty array yields an empty
        /// element array, so the parent Keys element stays empty.
        /// </summary>
        public static XElement[] CreateKeyValuePairElements(KeyValuePair[] keys)
        {
            XElement[] elements = new XElement[keys.Length];

            for (int i = 0; i < keys.Length; i++)
            {
                KeyValuePair keyValuePair = keys[i];
                XElement element;
                element = elements[i] = new XElement(SoapConstants.XName_KeyValuePair);

                element.Add(new XElement(SoapConstants.XName_IsKey, keyValuePair.IsId));
                element.Add(new XElement(SoapConstants.XName_Key, keyValuePair.Key));
                element.Add(new XElement(SoapConstants.XName_Value, keyValuePair.Value));
            }
            return elements;
        }

        private static XElement[] CreateValueItemElements(List<ValueItem> values)
        {
            XElement[] elements = new XElement[values.Count];

            for (int i = 0; i < values.Count; i++)
            {
                ValueItem valueItem = values[i];
                XElement element;
                element = elements[i] = new XElement(SoapConstants.XName_I);

                AddIfNotDefault(element, SoapConstants.XName_BinV, valueItem.BlobValue);
                AddIfNotDefault(element, SoapConstants.XName_Bv, valueItem.BooleanValue);
                AddIfNotDefault(element, SoapConstants.XName_Dtv, valueItem.DateTimeValue);
                AddIfNotDefault(element, SoapConstants.XName_Dv, valueItem.DoubleValue);
                // GoodThrough, HistoryValueType, Interval and the timestamp are always written.
                // ExtractValueItems needs Hvt to pick which typed value to read.
                element.Add(new XElement(SoapConstants.XName_Gt, valueItem.GoodThrough));
                element.Add(new XElement(SoapConstants.XName_Hvt, valueItem.HistoryValueType));
                AddIfNotDefault(element, SoapConstants.XName_Iv, valueItem.Int64Value);
                element.Add(new XElement(SoapConstants.XName_Ivl, valueItem.Interval));
                AddIfNotDefault(element, SoapConstants.XName_Sv, valueItem.StringValue);
                element.Add(new XElement(SoapConstants.XName_Ts, valueItem.UtcTimeStamp));
            }
            return elements;
        }

        /// <summary>
        /// Each Mvr element carries the variable's Keys followed by a Vals element holding its
        /// value items. This mirrors the loop in ExtractMultipleValueRecordElements.
        /// </summary>
        private static XElement[] CreateMultipleValueRecordElements(List<MultipleValueRecord> data)
        {
            XElement[] elements = new XElement[data.Count];

            for (int i = 0; i < data.Count; i++)
            {
                MultipleValueRecord record = data[i];
                XElement element;
                element = elements[i] = new XElement(SoapConstants.XName_Mvr);

                element.Add(new XElement(SoapConstants.XName_Keys, CreateKeyValuePairElements(record.Keys)));
                element.Add(new XElement(SoapConstants.XName_Vals, CreateValueItemElements(record.Values)));
            }
            return elements;
        }
        /// <summary>
        /// Fills the offsets and return code into the async template, then appends the aggregate
        /// elements under Body/GetTransformedDataAsyncResponse/GetTransformedDataAsyncResult/Data.
        /// The template must contain that exact path, because Element returns null for a missing
        /// step and the next call would throw.
        /// </summary>
        public static XDocument CreateGetTransformedDataAsyncResponse(GetTransformedDataAsyncResult getTransformedDataAsyncResult)
        {
            // The offsets go through XmlConvert so they are written in invariant XML form.
            // ReturnCode is inserted verbatim, so it must already be valid XML text; characters
            // such as < or & would make XDocument.Parse fail.
            XDocument response = XDocument.Parse(
                    SoapConstants.GetTransformedDataAsyncResponseTemplate.
                        Replace("{NEXT_INT_OFS}", XmlConvert.ToString(getTransformedDataAsyncResult.NextIntervalOffset)).
                        Replace("{NEXT_VAR_OFS}", XmlConvert.ToString(getTransformedDataAsyncResult.NextVariableOffset)).
                        Replace("{RETURN_CODE}", getTransformedDataAsyncResult.ReturnCode));
            // The navigation must happen on the parsed document, because the aggregates are added
            // as XElement objects, not spliced into the template string.
            XElement dataElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetTransformedDataAsyncResponse).Element(SoapConstants.XName_GetTransformedDataAsyncResult).
                Element(SoapConstants.XName_Data);
            Object[] varAggs = CreateAggregateVariableAggregateElements(getTransformedDataAsyncResult.Data);
            dataElement.Add(varAggs);
            return response;
        }
        /// <summary>
        /// Same as the async variant, except that the aggregates are appended directly under
        /// GetTransformedDataResult, one level higher, with no Data wrapper.
        /// </summary>
        public static XDocument CreateGetTransformedDataResponse(GetTransformedDataAsyncResult getTransformedDataAsyncResult)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetTransformedDataResponseTemplate.
                        Replace("{NEXT_INT_OFS}", XmlConvert.ToString(getTransformedDataAsyncResult.NextIntervalOffset)).
                        Replace("{NEXT_VAR_OFS}", XmlConvert.ToString(getTransformedDataAsyncResult.NextVariableOffset)).
                        Replace("{RETURN_CODE}", getTransformedDataAsyncResult.ReturnCode));
            // The template must provide Body/GetTransformedDataResponse/GetTransformedDataResult,
            // otherwise dataElement is null and Add throws.
            XElement dataElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetTransformedDataResponse).Element(SoapConstants.XName_GetTransformedDataResult);
            Object[] varAggs = CreateAggregateVariableAggregateElements(getTransformedDataAsyncResult.Data);
            dataElement.Add(varAggs);
            return response;
        }

        /// <summary>
        /// Converts each VariableAggregate into a VAg element holding its intervals under Data,
        /// followed by its Keys.
        /// </summary>
        private static XElement[] CreateAggregateVariableAggregateElements(List<VariableAggregate> data)
        {
            // A null list yields an empty array. Adding an empty array to the response adds
            // nothing, so the result element simply stays empty.
            if (data == null)
            {
                return new XElement[0];
            }
            XElement[] elements = new XElement[data.Count];

            for (int i = 0; i < data.Count; i++)
            {
                VariableAggregate record = data[i];
                XElement element;
                element = elements[i] = new XElement(SoapConstants.XName_VAg);

                element.Add(new XElement(SoapConstants.XName_Data, CreateIntervalElements(record.Data)));
                element.Add(new XElement(SoapConstants.XName_Keys, CreateKeyValuePairElements(record.Keys)));
            }
            return elements;
        }
        /// <summary>
        /// Serialises one interval with a fixed child order: B, E, F, then the First and Integral
        /// points, Last, Max, Med, Min, Q and WeightedAvg. Time points that are null are left out
        /// entirely, so only the statistics actually present appear.
        /// </summary>
        private static XElement CreateIntervalElement(Interval interval)
        {
            XElement element = new XElement(SoapConstants.XName_Interval);
            // Begin and End are written with XmlDateTimeSerializationMode.Unspecified.
            // ExtractVariableAggregateData parses B and E with Utc mode.
            element.Add(new XElement(SoapConstants.XName_B, XmlConvert.ToString(interval.Begin, XmlDateTimeSerializationMode.Unspecified)));
            element.Add(new XElement(SoapConstants.XName_E, XmlConvert.ToString(interval.End, XmlDateTimeSerializationMode.Unspecified)));
            // Flag and DataQuality are written through XmlConvert, so they use invariant XML
            // number formatting regardless of the server's culture.
            element.Add(new XElement(SoapConstants.XName_F, XmlConvert.ToString(interval.Flag)));
            // AddTimePoint performs the null check, so each optional statistic costs a single line
            // here.
            AddTimePoint(element, SoapConstants.XName_First, interval.First);
            AddTimePoint(element, SoapConstants.XName_Integral, interval.Integral);
            AddTimePoint(element, SoapConstants.XName_Last, interval.Last);
            AddTimePoint(element, SoapConstants.XName_Max, interval.Max);
            AddTimePoint(element, SoapConstants.XName_Med, interval.Median);
            AddTimePoint(element, SoapConstants.XName_Min, interval.Min);
            element.Add(new XElement(SoapConstants.XName_Q, XmlConvert.ToString(interval.DataQuality)));
            AddTimePoint(element, SoapConstants.XName_WeightedAvg, interval.WeightedAvg);
            return element;
        }
        /// <summary>
        /// Writes O, then S if a stamp exists, then V. The origin char is written as its numeric
        /// code; for example, the char 'N' becomes "78". ExtractChildElementValueAsAsciiChar turns
        /// that code back into the same char.
        /// </summary>
        private static XElement CreateTimePointElement(XName name, TimePoint tp)
        {
            XElement element = new XElement(name);
            element.Add(new XElement(SoapConstants.XName_O, XmlConvert.ToString((int)tp.Origin)));
            // A point without a stamp gets no S element. The reader then leaves Stamp null instead
            // of inventing a time.
            if (tp.Stamp.HasValue)
            {
                element.Add(new XElement(SoapConstants.XName_S, XmlConvert.ToString(tp.Stamp.Value, XmlDateTimeSerializationMode.Unspecified)));
            }
            // The value is handed to XElement as content, so LINQ to XML converts it to text
            // itself.
            element.Add(new XElement(SoapConstants.XName_V, tp.Value));
            return element;
        }
        /// <summary>
        /// Skips absent statistics so that an interval only contains the time points that were
        /// computed.
        /// </summary>
        private static void AddTimePoint(XElement element, XName name, TimePoint tp)
        {
            if (tp != null)
            {
                element.Add(CreateTimePointElement(name, tp));
            }
        }
        /// <summary>
        /// Maps each interval to its element, keeping array order. An empty array gives an empty
        /// Data element.
        /// </summary>
        private static XElement[] CreateIntervalElements(Interval[] intervals)
        {
            XElement[] elements = new XElement[intervals.Length];

            for (int i = 0; i < intervals.Length; i++)
            {
                elements[i] = CreateIntervalElement(intervals[i]);
            }
            return elements;
        }

        /// <summary>
        /// The EnsureVariables reply carries only the return code, which is inserted without
        /// escaping.
        /// </summary>
        public static XDocument CreateEnsureVariablesResponse(EnsureVariablesResult ensureVariablesResult)
        {
            return XDocument.Parse(
                    SoapConstants.EnsureVariablesResponseTemplate.
                        Replace("{RETURN_CODE}", ensureVariablesResult.ReturnCode));
        }

        /// <summary>
        /// Wraps each pattern in its own string element, in order. This is the form ExtractArray
        /// reads back for IsoPattern.
        /// </summary>
        public static XElement[] CreateIsoPatternElements(string[] patterns)
        {
            XElement[] elements = new XElement[patterns.Length];

            for (int i = 0; i < patterns.Length; i++)
            {
                XElement element = new XElement(SoapConstants.XName_string, patterns[i]);
                elements[i] = element;
            }
            return elements;
        }
        /// <summary>
        /// Each aggregation type becomes an AggregationTypes element. An enum value given as
        /// XElement content is written as its name, which matches the Enum.Parse used when reading
        /// Types.
        /// </summary>
        public static XElement[] CreateAggregationTypeElements(AggregationType[] types)
        {
            XElement[] elements = new XElement[types.Length];

            for (int i = 0; i < types.Length; i++)
            {
                // One element per array entry, so a repeated type is written as many times as it
                // occurs.
                XElement element = new XElement(SoapConstants.XName_AggregationTypes, types[i]);
                elements[i] = element;
            }
            return elements;
        }

        /// <summary>
        /// Reads the addressing Action header, which names the requested operation. It returns an
        /// empty string when the header has no such child. The envelope must contain a Header
        /// element, otherwise ExtractChildElementValue receives null and throws.
        /// </summary>
        public static string ExtractSoapActionFromGZipEndpoint(XElement soapEnvelope)
        {
            // String.Empty is the fallback, so callers can test for "no action" without a null
            // check.
            var result = ExtractChildElementValue(soapEnvelope.Element(SoapConstants.XName_Header), SoapConstants.XName_Action_Addressing, String.Empty);
            return result;
        }
        /// <summary>
        /// Reads a GetData response back into a GetDataAsyncResult. It takes every Mvr element
        /// under GetDataResult, rebuilding each record from its Keys and Vals children. Paging
        /// offsets and the return code are read from the response element itself.
        /// </summary>
        public static GetDataAsyncResult ExtractMultipleValueRecordElements(XElement getDataResponse)
        {
            List<MultipleValueRecord> data = new List<MultipleValueRecord>();
            // GetDataResult must be present. Mvr elements elsewhere are not seen, and an empty
            // result element yields an empty Data list.
            foreach (XElement mvrElement in getDataResponse.Element(SoapConstants.XName_GetDataResult).Elements(SoapConstants.XName_Mvr))
            {
                KeyValuePair[] keys = ExtractKeyValuePairs(mvrElement.Element(SoapConstants.XName_Keys));
                List<ValueItem> valueItems = ExtractValueItems(mvrElement.Element(SoapConstants.XName_Vals));
                MultipleValueRecord record = new MultipleValueRecord(keys);
                record.Values = valueItems;
                data.Add(record);
            }
            
            // A missing offset reads as 0. XmlConvert.ToInt32 throws FormatException on text that
            // is not an integer.
            int nextVariableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataResponse, SoapConstants.XName_NextVariableOffset, "0"));
            int nextValueOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataResponse, SoapConstants.XName_NextValueOffset, "0"));
            // The return code falls back to "0" here. ExtractVariableAgrregateElementsArray falls
            // back to an empty string instead.
            string returnCode = ExtractChildElementValue(getDataResponse, SoapConstants.XName_ReturnCode, "0");
            GetDataAsyncResult result = new GetDataAsyncResult(){ Data = data, NextVariableOffset = nextVariableOffset, NextValueOffset = nextValueOffset, ReturnCode = returnCode };
            return result;
        }

        /// <summary>
        /// Same as ExtractMultipleValueRecordElements, but the records are read from
        /// GetParticularDataResult. Only the variable offset is read, because this result carries
        /// no value offset.
        /// </summary>
        public static GetParticularDataAsyncResult ExtractParticularMultipleValueRecordElements(XElement getParticularDataResponse)
        {
            List<MultipleValueRecord> data = new List<MultipleValueRecord>();
            foreach (XElement mvrElement in getParticularDataResponse.Element(SoapConstants.XName_GetParticularDataResult).Elements(SoapConstants.XName_Mvr))
            {
                KeyValuePair[] keys = ExtractKeyValuePairs(mvrElement.Element(SoapConstants.XName_Keys));
                List<ValueItem> valueItems = ExtractValueItems(mvrElement.Element(SoapConstants.XName_Vals));
                MultipleValueRecord record = new MultipleValueRecord(keys);
                record.Values = valueItems;
                data.Add(record);
            }

            // Missing offset and return code default to 0 and "0".
            int nextVariableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getParticularDataResponse, SoapConstants.XName_NextVariableOffset, "0"));
            string returnCode = ExtractChildElementValue(getParticularDataResponse, SoapConstants.XName_ReturnCode, "0");
            GetParticularDataAsyncResult result = new GetParticularDataAsyncResult() { Data = data, NextVariableOffset = nextVariableOffset, ReturnCode = returnCode };
            return result;
        }

        /// <summary>
        /// Builds an AggregationRequest from the request element. Every field has fallback text, so
        /// an element with no children still produces a complete request. Malformed text throws:
        /// XmlConvert raises FormatException, and Enum.Parse raises ArgumentException for an
        /// unknown name.
        /// </summary>
        private static AggregationRequest ExtractVariableAggregateDataRequest(XElement aggRequestElement)
        {
            // From and To are parsed with Unspecified mode, while most other timestamps in this
            // class are parsed with Utc mode. MaxNeighborDistance is an XML Schema duration, and
            // its fallback "PT0S" gives a zero TimeSpan. IsoPattern and Types stay null when their
            // container element is missing, but become empty arrays when the container exists with
            // no entries.
            AggregationRequest result = new AggregationRequest()
            {
                DefaultValue = XmlConvert.ToDouble(ExtractChildElementValue(aggRequestElement, SoapConstants.XName_DefaultValue, "0")),
                From = XmlConvert.ToDateTime(ExtractChildElementValue(aggRequestElement, SoapConstants.XName_From, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Unspecified),
                To = XmlConvert.ToDateTime(ExtractChildElementValue(aggRequestElement, SoapConstants.XName_To, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Unspecified),
                Interpolation = (InterpolationType)Enum.Parse(typeof(InterpolationType), ExtractChildElementValue(aggRequestElement, SoapConstants.XName_Interpolation, "None")),
                IsoPattern = ExtractArray(aggRequestElement.Element(SoapConstants.XName_IsoPattern), SoapConstants.XName_string, (str) => { return str; }),
                MaxNeighborDistance = XmlConvert.ToTimeSpan(ExtractChildElementValue(aggRequestElement, SoapConstants.XName_MaxNeighborDistance, "PT0S")),
                TimeZone = ExtractChildElementValue(aggRequestElement, SoapConstants.XName_TimeZone, "Europe/Berlin"),
                Types = ExtractArray(aggRequestElement.Element(SoapConstants.XName_Types), SoapConstants.XName_AggregationTypes, (str) => { return (AggregationType)Enum.Parse(typeof(AggregationType), str); })
            };
            return result;
        }

        /// <summary>
        /// Converts the text of every child named elementName through conversionDelegate and
        /// returns the results in document order. Children with any other name are ignored.
        /// </summary>
        private static T[] ExtractArray<T>(XElement arrayElement, XName elementName, Func<string, T> conversionDelegate)
        {
            // A missing container gives null rather than an empty array, so callers can tell "not
            // sent" apart from "sent empty".
            if (arrayElement == null)
            {
                return null;
            }
            List<T> data = new List<T>();
            foreach (XElement element in arrayElement.Elements(elementName))
            {
                data.Add(conversionDelegate(element.Value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Reads a GetTransformedData response into a GetTransformedDataAsyncResult. Each VAg child
        /// of GetTransformedDataResult becomes a VariableAggregate holding its intervals and keys.
        /// The paging fields are then read from the response element itself.
        /// </summary>
        public static GetTransformedDataAsyncResult ExtractVariableAgrregateElementsArray(XElement getTransformedDataResponse)
        {
            XElement element = getTransformedDataResponse.Element(SoapConstants.XName_GetTransformedDataResult);
            List<VariableAggregate> data = new List<VariableAggregate>();
            GetTransformedDataAsyncResult result = new GetTransformedDataAsyncResult();
            // GetTransformedDataResult must exist, otherwise element is null and the loop throws.
            foreach (XElement varAggElement in element.Elements(SoapConstants.XName_VAg))
            {
                Interval[] intervals = ExtractVariableAggregateData(varAggElement);
                KeyValuePair[] keys = ExtractKeyValuePairs(varAggElement.Element(SoapConstants.XName_Keys));
                VariableAggregate varAgg = new VariableAggregate()
                {
                    Keys = keys,
                    Data = intervals
                };
                data.Add(varAgg);
            }

            // The interval offset is read under XName_nextIntervalOffset and the variable offset
            // under XName_NextVariableOffset. Both default to 0 when missing.
            int nextVariableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataResponse, SoapConstants.XName_NextVariableOffset, "0"));
            int nextIntervalOffset = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataResponse, SoapConstants.XName_nextIntervalOffset, "0"));
            // A missing return code becomes an empty string here.
            string returnCode = ExtractChildElementValue(getTransformedDataResponse, SoapConstants.XName_ReturnCode, String.Empty);
            result.Data = data;
            result.NextIntervalOffset = nextIntervalOffset;
            result.NextVariableOffset = nextVariableOffset;
            result.ReturnCode = returnCode;
            return result;
        }

        /// <summary>
        /// Reads every Interval under the element's Data child. B and E fall back to a fixed
        /// timestamp, and F and Q fall back to 0. Each of the seven statistics is read only when
        /// its element exists, so an absent statistic stays unset on the Interval. The element must
        /// have a Data child, otherwise the loop throws.
        /// </summary>
        private static Interval[] ExtractVariableAggregateData(XElement element)
        {
            List<Interval> data = new List<Interval>();
            // Intervals are added in document order, so their positions match the order
            // CreateIntervalElements wrote them in.
            foreach (XElement intervalElement in element.Element(SoapConstants.XName_Data).Elements(SoapConstants.XName_Interval))
            {
                Interval interval = new Interval();
                interval.Begin = XmlConvert.ToDateTime(ExtractChildElementValue(intervalElement, SoapConstants.XName_B, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                interval.End = XmlConvert.ToDateTime(ExtractChildElementValue(intervalElement, SoapConstants.XName_E, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                interval.Flag = XmlConvert.ToInt32(ExtractChildElementValue(intervalElement, SoapConstants.XName_F, "0"));
                interval.DataQuality = XmlConvert.ToDouble(ExtractChildElementValue(intervalElement, SoapConstants.XName_Q, "0"));
                // Each statistic block has the same structure: O is read as a numeric char code
                // that defaults to 'N', S is parsed as UTC only when present, and V defaults to 0.
                if (intervalElement.Element(SoapConstants.XName_Max) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_Max);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    // The cast to DateTime? is needed so both branches of the conditional have the
                    // same type. Without an S element the stamp stays null.
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.Max = new TimePoint(origin, stamp, value);
                }
                // Same reading steps as for Max, applied to the Min element.
                if (intervalElement.Element(SoapConstants.XName_Min) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_Min);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.Min = new TimePoint(origin, stamp, value);
                }
                // Same reading steps, for the First element.
                if (intervalElement.Element(SoapConstants.XName_First) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_First);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.First = new TimePoint(origin, stamp, value);
                }
                // Same reading steps, for the Last element.
                if (intervalElement.Element(SoapConstants.XName_Last) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_Last);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.Last = new TimePoint(origin, stamp, value);
                }
                // Same reading steps, for Med; the result goes to the Median property.
                if (intervalElement.Element(SoapConstants.XName_Med) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_Med);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.Median = new TimePoint(origin, stamp, value);
                }
                // Same reading steps, for the Integral element.
                if (intervalElement.Element(SoapConstants.XName_Integral) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_Integral);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.Integral = new TimePoint(origin, stamp, value);
                }
                // Same reading steps, for the WeightedAvg element.
                if (intervalElement.Element(SoapConstants.XName_WeightedAvg) != null)
                {
                    XElement maxElement = intervalElement.Element(SoapConstants.XName_WeightedAvg);
                    char origin = ExtractChildElementValueAsAsciiChar(maxElement, SoapConstants.XName_O, 'N');
                    DateTime? stamp = maxElement.Element(SoapConstants.XName_S) != null ? XmlConvert.ToDateTime(maxElement.Element(SoapConstants.XName_S).Value, XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
                    double value = XmlConvert.ToDouble(ExtractChildElementValue(maxElement, SoapConstants.XName_V, "0"));
                    interval.WeightedAvg = new TimePoint(origin, stamp, value);
                }
                data.Add(interval);
            }
            return data.ToArray();
        }

        private static List<ValueItem> ExtractValueItems(XElement element)
        {
            List<ValueItem> items = new List<ValueItem>();

            foreach (XElement itemElement in element.Elements(SoapConstants.XName_I))
            {
                // When Hvt is missing, the item is treated as a Double value.
                string historyValueType = ExtractChildElementValue(itemElement, SoapConstants.XName_Hvt, "Double");
                DateTime goodThrough = XmlConvert.ToDateTime(ExtractChildElementValue(itemElement, SoapConstants.XName_Gt, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                DateTime timeStamp = XmlConvert.ToDateTime(ExtractChildElementValue(itemElement, SoapConstants.XName_Ts, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                double interval = XmlConvert.ToDouble(ExtractChildElementValue(itemElement, SoapConstants.XName_Ivl, "0"));
                ValueItem valueItem = new ValueItem(timeStamp, goodThrough, interval);
                // The names are matched exactly and case-sensitively. "NotDefined" is read as a
                // Double. Any other name matches no case, so no typed value is read, but the item
                // is still added to the list.
                switch (historyValueType)
                {
                    case "String":
                        valueItem.HistoryValueType = HistoryValueType.String;
                        string stringValue = ExtractChildElementValue(itemElement, SoapConstants.XName_Sv, String.Empty);
                        valueItem.StringValue = stringValue;
                        break;
                    case "Double":
                        valueItem.HistoryValueType = HistoryValueType.Double;
                        valueItem.DoubleValue = XmlConvert.ToDouble(ExtractChildElementValue(itemElement, SoapConstants.XName_Dv, "0"));
                        break;
                    // Blob content arrives Base64-encoded. Text that is not valid Base64 makes
                    // Convert.FromBase64String throw FormatException.
                    case "Blob":
                        valueItem.HistoryValueType = HistoryValueType.Blob;
                        valueItem.BlobValue = Convert.FromBase64String(ExtractChildElementValue(itemElement, SoapConstants.XName_BinV, String.Empty));
                        break;
                    case "Int64":
                        valueItem.HistoryValueType = HistoryValueType.Int64;
                        valueItem.Int64Value = XmlConvert.ToInt64(ExtractChildElementValue(itemElement, SoapConstants.XName_Iv, "0"));
                        break;
                    case "ISODateTime":
                        valueItem.HistoryValueType = HistoryValueType.ISODateTime;
                        valueItem.DateTimeValue = XmlConvert.ToDateTime(ExtractChildElementValue(itemElement, SoapConstants.XName_Dtv, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                        break;
                    case "Boolean":
                        valueItem.HistoryValueType = HistoryValueType.Boolean;
                        valueItem.BooleanValue = XmlConvert.ToBoolean(ExtractChildElementValue(itemElement, SoapConstants.XName_Bv, "false"));
                        break;
                    // This case reads the Dv child exactly like "Double" and records the type as
                    // Double, not as NotDefined.
                    case "NotDefined":
                        valueItem.HistoryValueType = HistoryValueType.Double;
                        valueItem.DoubleValue = XmlConvert.ToDouble(ExtractChildElementValue(itemElement, SoapConstants.XName_Dv, "0"));
                        break;
                }
                items.Add(valueItem);
            }
            return items;
        }

        /// <summary>
        /// Returns the text of the first child with the given name, or defaultValue when there is
        /// none. XElement.Value concatenates all descendant text, so a child with nested elements
        /// returns their combined text. The element itself must not be null.
        /// </summary>
        private static string ExtractChildElementValue(XElement element, XName childName, string defaultValue)
        {
            XElement child = element.Element(childName);
            if (child != null)
            {
                return child.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads a child holding a numeric character code and returns that char. For example, "78"
        /// becomes 'N', the same char that CreateTimePointElement writes as 78. A missing child
        /// gives defaultValue.
        /// </summary>
        private static char ExtractChildElementValueAsAsciiChar(XElement element, XName childName, char defaultValue)
        {
            XElement child = element.Element(childName);
            if (child != null)
            {
                // Text that is not an integer throws FormatException.
                return (char)XmlConvert.ToInt32(child.Value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads Name and Password, using empty strings when either child is missing. No check is
        /// made here; the caller decides what to do with the values.
        /// </summary>
        private static Credentials ExtractCredentials(XElement element)
        {
            Credentials credentials = new Credentials();

            credentials.Name = ExtractChildElementValue(element, SoapConstants.XName_Name, String.Empty);
            credentials.Password = ExtractChildElementValue(element, SoapConstants.XName_Password, String.Empty);

            return credentials;
        }

        /// <summary>
        /// Parses every ValueRecord child, filling each field from its own child or from fallback
        /// text. The fallbacks 0, false and "Double" match what CreateValueRecordElements omits or
        /// writes for default values. For example, a record whose DoubleValue is 0 has no
        /// DoubleValue element and is read back as 0.
        /// </summary>
        private static List<ValueRecord> ExtractValueRecords(XElement element)
        {
            // The initial capacity of 250 only presizes the list; more records are still accepted.
            List<ValueRecord> records = new List<ValueRecord>(250);

            foreach (XElement recordElement in element.Elements(SoapConstants.XName_ValueRecord))
            {
                ValueRecord record = new ValueRecord();
                // A missing BlobValue element falls back to an empty string, which is decoded
                // rather than left as null.
                record.BlobValue = Convert.FromBase64String(ExtractChildElementValue(recordElement, SoapConstants.XName_BlobValue, String.Empty));
                record.BooleanValue = XmlConvert.ToBoolean(ExtractChildElementValue(recordElement, SoapConstants.XName_BooleanValue, "false"));
                record.DateTimeValue = XmlConvert.ToDateTime(ExtractChildElementValue(recordElement, SoapConstants.XName_DateTimeValue, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                record.DoubleValue = XmlConvert.ToDouble(ExtractChildElementValue(recordElement, SoapConstants.XName_DoubleValue, "0"));
                record.ForceSave = XmlConvert.ToBoolean(ExtractChildElementValue(recordElement, SoapConstants.XName_ForceSave, "false"));
                record.GoodThrough = XmlConvert.ToDateTime(ExtractChildElementValue(recordElement, SoapConstants.XName_GoodThrough, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
                // The type name must match an enum member exactly, otherwise Enum.Parse throws
                // ArgumentException.
                record.HistoryValueType = (HistoryValueType)Enum.Parse(typeof(HistoryValueType), ExtractChildElementValue(recordElement, SoapConstants.XName_HistoryValueType, "Double"));
                record.Int64Value = XmlConvert.ToInt64(ExtractChildElementValue(recordElement, SoapConstants.XName_Int64Value, "0"));
                record.Interval = XmlConvert.ToDouble(ExtractChildElementValue(recordElement, SoapConstants.XName_Interval, "0"));
                // The Keys child must be present, because ExtractKeyValuePairs does not accept a
                // null element.
                record.Keys = ExtractKeyValuePairs(recordElement.Element(SoapConstants.XName_Keys));
                record.StringValue = ExtractChildElementValue(recordElement, SoapConstants.XName_StringValue, String.Empty);
                record.UtcTimeStamp = XmlConvert.ToDateTime(ExtractChildElementValue(recordElement, SoapConstants.XName_UtcTimeStamp, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);

                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Reads every KeyValuePair child in order. IsKey defaults to false, and Key and Value
        /// default to empty strings. An element with no pairs returns an empty array, while a null
        /// element throws.
        /// </summary>
        private static KeyValuePair[] ExtractKeyValuePairs(XElement element)
        {
            List<KeyValuePair> keys = new List<KeyValuePair>();

            foreach (XElement keyValuePairElement in element.Elements(SoapConstants.XName_KeyValuePair))
            {
                //bool isKey, string key, string value
                KeyValuePair pair = new KeyValuePair(
                    XmlConvert.ToBoolean(ExtractChildElementValue(keyValuePairElement, SoapConstants.XName_IsKey, "false")),
                    ExtractChildElementValue(keyValuePairElement, SoapConstants.XName_Key, String.Empty),
                    ExtractChildElementValue(keyValuePairElement, SoapConstants.XName_Value, String.Empty)
                );
                keys.Add(pair);
            }

            return keys.ToArray();
        }

        /// <summary>
        /// Walks Body, then the operation element named requestElementName, then its credentials
        /// child. It returns the operation element so the caller can read the remaining parameters
        /// from it. Every step must exist, otherwise the chained Element calls meet a null and
        /// throw NullReferenceException.
        /// </summary>
        private static XElement ExtractCredentials(XDocument soapDocument, XName requestElementName, out Credentials credentials)
        {
            // The Body is looked up in the namespace behind SoapConstants.XName_Body. A request in
            // the other envelope namespace must first be converted with ChangeGZipNamespace, or
            // this lookup returns null.
            XElement bodyElement = soapDocument.Root.Element(SoapConstants.XName_Body);

            //Checkcredentials abfragen
            XElement checkCredentialsElement = bodyElement.Element(requestElementName);
            // The credentials child name is case-sensitive, like every XName lookup.
            XElement credentialsElement = checkCredentialsElement.Element(SoapConstants.XName_credentials);
            credentials = ExtractCredentials(credentialsElement);
            return checkCredentialsElement;
        }

        /// <summary>
        /// Reads credentials and the list of ValueRecord elements under the records child of
        /// SaveData. The records child is required.
        /// </summary>
        public static void ParseSaveDataRequest(XDocument request, out Credentials credentials, out List<ValueRecord> records)
        {
            XElement checkCredentialsElement = ExtractCredentials(request, SoapConstants.XName_SaveData, out credentials);

            //Records abfragen
            XElement recordsElement = checkCredentialsElement.Element(SoapConstants.XName_records);
            records = ExtractValueRecords(recordsElement);
        }

        /// <summary>
        /// Reads credentials and the VariableDescription entries under the variables child of
        /// EnsureVariables.
        /// </summary>
        public static void ParseEnsureVariablesRequest(XDocument request, out Credentials credentials, out List<VariableDescription> variables)
        {
            XElement checkCredentialsElement = ExtractCredentials(request, SoapConstants.XName_EnsureVariables, out credentials);

            //Variablen abfragen
            XElement variablesElement = checkCredentialsElement.Element(SoapConstants.XName_variables);
            // Each description must contain at least one Keys child, or
            // ExtractVariableDescriptions throws.
            variables = ExtractVariableDescriptions(variablesElement);
        }

        /// <summary>
        /// Reads credentials and one key array per ArrayOfKeyValuePair under variableKeys. Each
        /// array identifies one variable.
        /// </summary>
        public static void ParseDeleteVariablesRequest(XDocument request, out Credentials credentials, out List<KeyValuePair[]> variableKeys)
        {
            XElement deleteVariablesElement = ExtractCredentials(request, SoapConstants.XName_DeleteVariables, out credentials);

            //VariableKeys abfragen
            XElement variableKeysElement = deleteVariablesElement.Element(SoapConstants.XName_variableKeys);
            // The variableKeys element is required. An empty one gives an empty list, which
            // selects no variables.
            variableKeys = ExtractKeyValuePairArray(variableKeysElement, SoapConstants.XName_ArrayOfKeyValuePair);
        }

        /// <summary>
        /// Reads credentials, the variable key arrays, and the from/to range of DeleteData. Missing
        /// range ends fall back to a fixed timestamp parsed as UTC.
        /// </summary>
        public static void ParseDeleteDataRequest(XDocument request, out Credentials credentials, out DateTime from, out DateTime to, out List<KeyValuePair[]> variableKeys)
        {
            XElement deleteDataElement = ExtractCredentials(request, SoapConstants.XName_DeleteData, out credentials);

            //VariableKeys abfragen
            XElement variableKeysElement = deleteDataElement.Element(SoapConstants.XName_variableKeys);
            // The keys are read before the range. A missing variableKeys element throws before
            // from and to are assigned.
            variableKeys = ExtractKeyValuePairArray(variableKeysElement, SoapConstants.XName_ArrayOfKeyValuePair);
            //From und to abfragen
            from = XmlConvert.ToDateTime(ExtractChildElementValue(deleteDataElement, SoapConstants.XName_from, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
            to = XmlConvert.ToDateTime(ExtractChildElementValue(deleteDataElement, SoapConstants.XName_to, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
        }

        /// <summary>
        /// Reads credentials and the paging window of GetAllVariables. A missing offset or count
        /// becomes 0.
        /// </summary>
        public static void ParseGetAllVariablesRequest(XDocument request, out Credentials credentials, out int offset, out int count)
        {
            XElement getAllVariablesElement = ExtractCredentials(request, SoapConstants.XName_GetAllVariables, out credentials);

            // Offset and count are taken as sent; no range check is made here.
            offset = XmlConvert.ToInt32(ExtractChildElementValue(getAllVariablesElement, SoapConstants.XName_offset, "0"));
            count = XmlConvert.ToInt32(ExtractChildElementValue(getAllVariablesElement, SoapConstants.XName_count, "0"));

        }

        /// <summary>
        /// Like ParseGetAllVariablesRequest, but also reads the key arrays that select which
        /// variables to return.
        /// </summary>
        public static void ParseGetVariablesRequest(XDocument request, out Credentials credentials, out List<KeyValuePair[]> variableKeys, out int offset, out int count)
        {
            XElement getVariablesElement = ExtractCredentials(request, SoapConstants.XName_GetVariables, out credentials);
            
            variableKeys = ExtractKeyValuePairArray(getVariablesElement.Element(SoapConstants.XName_variableKeys), SoapConstants.XName_ArrayOfKeyValuePair);
            offset = XmlConvert.ToInt32(ExtractChildElementValue(getVariablesElement, SoapConstants.XName_offset, "0"));
            count = XmlConvert.ToInt32(ExtractChildElementValue(getVariablesElement, SoapConstants.XName_count, "0"));
        }

        /// <summary>
        /// Reads the GetData parameters: the key arrays, a UTC time range, and two independent
        /// paging windows, one over variables and one over values. Every number missing from the
        /// request becomes 0.
        /// </summary>
        public static void ParseGetDataRequest(XDocument request, 
            out Credentials credentials, 
            out List<KeyValuePair[]> variableKeys, 
            out DateTime utcFrom, 
            out DateTime utcTo, 
            out int variableOffset, 
            out int variableCount, 
            out int valueOffset, 
            out int valueCount)
        {
            XElement getDataElement = ExtractCredentials(request, SoapConstants.XName_GetData, out credentials);

            // The key arrays are read from the child named by XName_variablesKey. The async
            // variant below reads XName_variableKeys.
            variableKeys = ExtractKeyValuePairArray(getDataElement.Element(SoapConstants.XName_variablesKey), SoapConstants.XName_ArrayOfKeyValuePair);
            utcFrom = XmlConvert.ToDateTime(ExtractChildElementValue(getDataElement, SoapConstants.XName_utcFrom, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
            utcTo = XmlConvert.ToDateTime(ExtractChildElementValue(getDataElement, SoapConstants.XName_utcTo, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
            variableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_variableOffset, "0"));
            variableCount = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_variableCount, "0"));
            valueOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_valueOffset, "0"));
            valueCount = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_valueCount, "0"));
        }
        /// <summary>
        /// Same fields and defaults as ParseGetDataRequest, read from the GetDataAsync operation
        /// element.
        /// </summary>
        public static void ParseGetDataAsyncRequest(XDocument request,
            out Credentials credentials,
            out List<KeyValuePair[]> variableKeys,
            out DateTime utcFrom,
            out DateTime utcTo,
            out int variableOffset,
            out int variableCount,
            out int valueOffset,
            out int valueCount)
        {
            XElement getDataAsyncElement = ExtractCredentials(request, SoapConstants.XName_GetDataAsync, out credentials);

            // Uses XName_variableKeys, unlike the synchronous variant.
            variableKeys = ExtractKeyValuePairArray(getDataAsyncElement.Element(SoapConstants.XName_variableKeys), SoapConstants.XName_ArrayOfKeyValuePair);
            utcFrom = XmlConvert.ToDateTime(ExtractChildElementValue(getDataAsyncElement, SoapConstants.XName_utcFrom, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
            utcTo = XmlConvert.ToDateTime(ExtractChildElementValue(getDataAsyncElement, SoapConstants.XName_utcTo, "0001-01-01T12:00:00Z"), XmlDateTimeSerializationMode.Utc);
            variableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataAsyncElement, SoapConstants.XName_variableOffset, "0"));
            variableCount = XmlConvert.ToInt32(ExtractChildElementValue(getDataAsyncElement, SoapConstants.XName_variableCount, "0"));
            valueOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataAsyncElement, SoapConstants.XName_valueOffset, "0"));
            valueCount = XmlConvert.ToInt32(ExtractChildElementValue(getDataAsyncElement, SoapConstants.XName_valueCount, "0"));
        }

        /// <summary>
        /// Reads the GetParticularData parameters: key arrays, an optional reference time, the data
        /// specification and a variable paging window.
        /// </summary>
        public static void ParseGetParticularDataRequest(XDocument request,
            out Credentials credentials,
            out List<KeyValuePair[]> variableKeys,
            out DateTime? referenceTime,
            out ParticularDataSpecification dataSpecification,
            out int variableOffset,
            out int variableCount)
        {
            XElement getDataElement = ExtractCredentials(request, SoapConstants.XName_GetParticularData, out credentials);

            variableKeys = ExtractKeyValuePairArray(getDataElement.Element(SoapConstants.XName_variableKeys), SoapConstants.XName_ArrayOfKeyValuePair);
            // A null fallback lets the code below tell an absent element apart from one that is
            // present.
            string reference = ExtractChildElementValue(getDataElement, SoapConstants.XName_referenceTime, null);
            // A missing, empty or whitespace-only referenceTime leaves the output null. Any other
            // text is parsed as UTC and throws if it is not a valid XML date-time.
            if (!string.IsNullOrWhiteSpace(reference))
            {
                referenceTime = XmlConvert.ToDateTime(reference, XmlDateTimeSerializationMode.Utc);
            }
            else
            {
                referenceTime = null;
            }
            variableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_variableOffset, "0"));
            variableCount = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_variableCount, "0"));
            // The specification defaults to the MinTimestamp member. Any other text must exactly
            // match an enum name, or Enum.Parse throws.
            dataSpecification = (ParticularDataSpecification)Enum.Parse(typeof(ParticularDataSpecification),
                ExtractChildElementValue(getDataElement, SoapConstants.XName_dataSpecification, "MinTimestamp"));
        }
        /// <summary>
        /// Identical to ParseGetParticularDataRequest, except that it reads from the
        /// GetParticularDataAsync operation element.
        /// </summary>
        public static void ParseGetParticularDataAsyncRequest(XDocument request,
            out Credentials credentials,
            out List<KeyValuePair[]> variableKeys,
            out DateTime? referenceTime,
            out ParticularDataSpecification dataSpecification,
            out int variableOffset,
            out int variableCount)
        {
            XElement getDataElement = ExtractCredentials(request, SoapConstants.XName_GetParticularDataAsync, out credentials);

            variableKeys = ExtractKeyValuePairArray(getDataElement.Element(SoapConstants.XName_variableKeys), SoapConstants.XName_ArrayOfKeyValuePair);
            string reference = ExtractChildElementValue(getDataElement, SoapConstants.XName_referenceTime, null);
            if (!string.IsNullOrWhiteSpace(reference))
            {
                referenceTime = XmlConvert.ToDateTime(reference, XmlDateTimeSerializationMode.Utc);
            }
            else
            {
                referenceTime = null;
            }
            variableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_variableOffset, "0"));
            variableCount = XmlConvert.ToInt32(ExtractChildElementValue(getDataElement, SoapConstants.XName_variableCount, "0"));
            dataSpecification = (ParticularDataSpecification)Enum.Parse(typeof(ParticularDataSpecification),
                ExtractChildElementValue(getDataElement, SoapConstants.XName_dataSpecification, "MinTimestamp"));
        }

        /// <summary>
        /// Reads the GetTransformedData parameters: the aggregation settings from the request
        /// child, the key arrays, and paging windows over variables and intervals.
        /// </summary>
        public static void ParseGetTransformedDataRequest(XDocument request,
            out Credentials credentials,
            out AggregationRequest aggRequest,
            out List<KeyValuePair[]> variableKeys,
            out int variableOffset,
            out int variableCount,
            out int intervalOffset,
            out int intervalCount)
        {
            XElement getTransformedDataElement = ExtractCredentials(request, SoapConstants.XName_GetTransformedData, out credentials);

            XElement aggregationRequestElement = getTransformedDataElement.Element(SoapConstants.XName_request);
            // The request child must exist, because ExtractVariableAggregateDataRequest reads from
            // it directly and does not check for null.
            aggRequest = ExtractVariableAggregateDataRequest(aggregationRequestElement);
            variableKeys = ExtractKeyValuePairArray(getTransformedDataElement.Element(SoapConstants.XName_variableKeys), SoapConstants.XName_ArrayOfKeyValuePair);
            variableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_variableOffset, "0"));
            variableCount = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_variableCount, "0"));
            intervalOffset = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_intervalOffset, "0"));
            intervalCount = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_intervalCount, "0"));
        }

        /// <summary>
        /// Same reading as ParseGetTransformedDataRequest, from the GetTransformedDataAsync
        /// operation element.
        /// </summary>
        public static void ParseGetTransformedDataAsyncRequest(XDocument request,
            out Credentials credentials,
            out AggregationRequest aggRequest,
            out List<KeyValuePair[]> variableKeys,
            out int variableOffset,
            out int variableCount,
            out int intervalOffset,
            out int intervalCount)
        {
            XElement getTransformedDataElement = ExtractCredentials(request, SoapConstants.XName_GetTransformedDataAsync, out credentials);

            XElement aggregationRequestElement = getTransformedDataElement.Element(SoapConstants.XName_request);
            aggRequest = ExtractVariableAggregateDataRequest(aggregationRequestElement);
            variableKeys = ExtractKeyValuePairArray(getTransformedDataElement.Element(SoapConstants.XName_variableKeys), SoapConstants.XName_ArrayOfKeyValuePair);
            variableOffset = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_variableOffset, "0"));
            variableCount = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_variableCount, "0"));
            intervalOffset = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_intervalOffset, "0"));
            intervalCount = XmlConvert.ToInt32(ExtractChildElementValue(getTransformedDataElement, SoapConstants.XName_intervalCount, "0"));
        }

        /// <summary>
        /// Collects one KeyValuePair array per child named arrayEnclosingTagName, keeping document
        /// order. This is the read side of CreateArrayOfKeyValuePairElements.
        /// </summary>
        private static List<KeyValuePair[]> ExtractKeyValuePairArray(XElement element, XName arrayEnclosingTagName)
        {
            List<KeyValuePair[]> result = new List<KeyValuePair[]>();
            // The element must not be null. Children with other names are skipped.
            foreach (XElement keyValuePairArray in element.Elements(arrayEnclosingTagName))
            {
                KeyValuePair[] keyValuePair = ExtractKeyValuePairs(keyValuePairArray);
                result.Add(keyValuePair);
            }

            return result;
        }

        /// <summary>
        /// Builds one VariableDescription per VariableDescription child from the key pairs under
        /// its first Keys child. This matches the layout written by
        /// CreateVariableDescriptionElements.
        /// </summary>
        public static List<VariableDescription> ExtractVariableDescriptions(XElement element)
        {
            List<VariableDescription> variables = new List<VariableDescription>();

            foreach (XElement keyValuePairElement in element.Elements(SoapConstants.XName_VariableDescription))
            {
                // Only the first Keys child is used, and any further ones are ignored. A
                // description with no Keys child gives an empty list, and indexing [0] then throws
                // ArgumentOutOfRangeException.
                KeyValuePair[] keys = ExtractKeyValuePairArray(keyValuePairElement, SoapConstants.XName_Keys)[0];
                variables.Add(new VariableDescription(keys));
            }

            return variables;
        }

        #endregion

        #region Create Response methods

        /// <summary>
        /// Reports how many records were saved by substituting the count into the template.
        /// </summary>
        public static XDocument CreateSaveDataResponse(int savedCount)
        {
            return XDocument.Parse(
                    SoapConstants.SaveDataResponseTemplate.
                        Replace("{SAVE_DATA_RESULT}", XmlConvert.ToString(savedCount)));
        }

        /// <summary>
        /// Puts the more-data flag into the template and appends one VariableDescription element
        /// per variable under GetAllVariablesResult.
        /// </summary>
        public static XDocument CreateGetAllVariablesResponse(List<VariableDescription> variables, bool moreDataAvailable)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetAllVariablesResponseTemplate.
                        Replace("{MORE_DATA_AVAILABLE}", XmlConvert.ToString(moreDataAvailable)));
            // Body/GetAllVariablesResponse/GetAllVariablesResult must exist in the template,
            // otherwise variablesElement is null and Add throws.
            XElement variablesElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetAllVariablesResponse).Element(SoapConstants.XName_GetAllVariablesResult);
            Object[] variableElements = CreateVariableDescriptionElements(variables);
            variablesElement.Add(variableElements);
            return response;
        }

        /// <summary>
        /// Substitutes the next offset and return code, then appends the variable descriptions
        /// under GetVariablesResult. The return code must be valid XML text, because it is inserted
        /// unescaped.
        /// </summary>
        public static XDocument CreateGetVariablesResponse(List<VariableDescription> variables, int nextOffset, string returnCode)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetVariablesResponseTemplate.
                        Replace("{NEXT_OFFSET}", XmlConvert.ToString(nextOffset)).
                        Replace("{RETURN_CODE}", returnCode));
            XElement variablesElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetVariablesResponse).Element(SoapConstants.XName_GetVariablesResult);
            Object[] variableElements = CreateVariableDescriptionElements(variables);
            variablesElement.Add(variableElements);
            return response;
        }

        /// <summary>
        /// Fills both next offsets and the return code, then appends one Mvr element per record
        /// directly under GetDataResult, which is the layout ExtractMultipleValueRecordElements
        /// reads.
        /// </summary>
        public static XDocument CreateGetDataResponse(GetDataAsyncResult getDataResult)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetDataResponseTemplate.
                        Replace("{NEXT_VAR_OFS}", XmlConvert.ToString(getDataResult.NextVariableOffset)).
                        Replace("{NEXT_VAL_OFS}", XmlConvert.ToString(getDataResult.NextValueOffset)).
                        Replace("{RETURN_CODE}", getDataResult.ReturnCode));
            XElement dataElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetDataResponse).Element(SoapConstants.XName_GetDataResult);
            Object[] dataElements = CreateMultipleValueRecordElements(getDataResult.Data);
            dataElement.Add(dataElements);
            return response;
        }
        /// <summary>
        /// Same as CreateGetDataResponse, but the records are placed one level deeper, inside the
        /// Data child of GetDataAsyncResult.
        /// </summary>
        public static XDocument CreateGetDataAsyncResponse(GetDataAsyncResult getDataAsyncResult)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetDataAsyncResponseTemplate.
                        Replace("{NEXT_VAR_OFS}", XmlConvert.ToString(getDataAsyncResult.NextVariableOffset)).
                        Replace("{NEXT_VAL_OFS}", XmlConvert.ToString(getDataAsyncResult.NextValueOffset)).
                        Replace("{RETURN_CODE}", getDataAsyncResult.ReturnCode));
            // The async template must contain the Data element, or dataElement is null and Add
            // throws.
            XElement dataElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetDataAsyncResponse).Element(SoapConstants.XName_GetDataAsyncResult).
                Element(SoapConstants.XName_Data);
            Object[] dataElements = CreateMultipleValueRecordElements(getDataAsyncResult.Data);
            dataElement.Add(dataElements);
            return response;
        }
        
        /// <summary>
        /// Fills the next variable offset and the return code, then appends the records under
        /// GetParticularDataResult. This template's placeholder is spelled {NEXT_VAR_OFFSET}; the
        /// async template uses {NEXT_VAR_OFS}. Each must match its own template text.
        /// </summary>
        public static XDocument CreateGetParticularDataResponse(GetParticularDataAsyncResult getParticularDataResult)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetParticularDataResponseTemplate.
                        Replace("{NEXT_VAR_OFFSET}", XmlConvert.ToString(getParticularDataResult.NextVariableOffset)).
                        Replace("{RETURN_CODE}", getParticularDataResult.ReturnCode));
            XElement dataElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetParticularDataResponse).Element(SoapConstants.XName_GetParticularDataResult);
            Object[] dataElements = CreateMultipleValueRecordElements(getParticularDataResult.Data);
            dataElement.Add(dataElements);
            return response;
        }
        /// <summary>
        /// Same as CreateGetParticularDataResponse, except the records go into the Data child of
        /// GetParticularDataAsyncResult.
        /// </summary>
        public static XDocument CreateGetParticularDataAsyncResponse(GetParticularDataAsyncResult getParticularDataResult)
        {
            XDocument response = XDocument.Parse(
                    SoapConstants.GetParticularDataAsyncResponseTemplate.
                        Replace("{NEXT_VAR_OFS}", XmlConvert.ToString(getParticularDataResult.NextVariableOffset)).
                        Replace("{RETURN_CODE}", getParticularDataResult.ReturnCode));
            XElement dataElement = response.Root.Element(SoapConstants.XName_Body).
                Element(SoapConstants.XName_GetParticularDataAsyncResponse).Element(SoapConstants.XName_GetParticularDataAsyncResult).
                Element(SoapConstants.XName_Data);
            Object[] dataElements = CreateMultipleValueRecordElements(getParticularDataResult.Data);
            dataElement.Add(dataElements);
            return response;
        }

        /// <summary>
        /// Substitutes the number of deleted variables and the return code into the DeleteVariables
        /// template.
        /// </summary>
        public static XDocument CreateDeleteVariablesResponse(int result, string returnCode)
        {
            return XDocument.Parse(
                    SoapConstants.DeleteVariablesResponseTemplate.
                        Replace("{DELETE_VARS_RESULT}", XmlConvert.ToString(result)).
                        Replace("{RETURN_CODE}", returnCode));
        }

        /// <summary>
        /// Substitutes the number of deleted data entries and the return code into the DeleteData
        /// template.
        /// </summary>
        public static XDocument CreateDeleteDataResponse(int result, string returnCode)
        {
            return XDocument.Parse(
                    SoapConstants.DeleteDataResponseTemplate.
                        Replace("{DELETE_DATA_RESULT}", XmlConvert.ToString(result)).
                        Replace("{RETURN_CODE}", returnCode));
        }

        /// <summary>
        /// Fills DeleteDataResponseTemplate, the same template that CreateDeleteDataResponse uses,
        /// and also replaces {COUNT_DATA_RESULT} with count. String.Replace leaves the text
        /// unchanged wherever a placeholder does not occur.
        /// </summary>
        public static XDocument CreateReplaceDataResponse(int deleteDataResult, int count, string returnCode)
        {
            return XDocument.Parse(
                    SoapConstants.DeleteDataResponseTemplate.
                        Replace("{DELETE_DATA_RESULT}", XmlConvert.ToString(deleteDataResult)).
                        Replace("{COUNT_DATA_RESULT}", XmlConvert.ToString(count)).
                        Replace("{RETURN_CODE}", returnCode));
        }

        #endregion
    }
}
