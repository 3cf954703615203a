/*
 * Sends SOAP requests over HTTP to a history database service and turns the XML replies into
 * result objects. Each public operation parses a request template from SoapConstants, fills in the
 * escaped credentials, appends argument elements and key or record arrays built by SoapUtils, then
 * hands the document to ExecuteRequest. ExecuteRequest picks between a plain text/xml post with a
 * SOAPAction header and a gzip-compressed post that carries the action and target URI as SOAP
 * header elements instead. The HttpClient, target Uri and gzip flag are set in the constructor and
 * shared by every call until Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace RALROVO.Db.Server.Shared.Soap
{
    /// <summary>
    /// Holds one HttpClient for its whole lifetime, so a single instance is meant to be reused
    /// across calls and disposed when no longer needed.
    /// </summary>
    public class SoapClient : IDisposable
    {
        /// <summary>
        /// Endpoint that every request is posted to; in gzip mode it is also written into the To
        /// header element. The constructor always assigns it, even though the field is declared
        /// nullable.
        /// </summary>
        private Uri? m_Uri;
        private HttpClient m_Client;
        /// <summary>
        /// Fixed at construction; decides for every request whether the compressed or the
        /// uncompressed transport is used.
        /// </summary>
        private bool m_Gzip;

        /// <summary>
        /// Adds the records under the template's records element and returns SaveDataResult parsed
        /// by XmlConvert.ToInt32, which throws FormatException if the reply text is not an integer.
        /// </summary>
        public async Task<int> SaveData(Credentials credentials, IList<ValueRecord> records)
        {
            XDocument response;

            // The template is turned into XML only after string replacement, so the credentials
            // are passed through SecurityElement.Escape first; a name such as "a&b" becomes
            // "a&amp;b", otherwise XDocument.Parse would fail or the markup would change. Replace
            // substitutes every occurrence of each placeholder.
            XDocument document = XDocument.Parse(SoapConstants.SaveDataRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            // The null-forgiving chain assumes the template contains Body, SaveData and records;
            // if any is missing, the next Element call throws NullReferenceException.
            XElement recordsElement = document.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_SaveData)!
                .Element(SoapConstants.XName_records)!;

            // Adding an object array adds each contained element as a child, in array order.
            var asd = SoapUtils.CreateValueRecordElements(records);
            recordsElement.Add(asd);
                
            // Execute Request
            response = await ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/SaveData", document);
                
            // Get the result
            return XmlConvert.ToInt32(response.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_SaveDataResponse)!
                .Element(SoapConstants.XName_SaveDataResult)!.Value);
        }

        /// <summary>
        /// Deletes values of the keyed variables within the from-to range and returns the numeric
        /// result together with the raw return code string.
        /// </summary>
        public async Task<DeleteDataResponse> DeleteData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to)
        {
            XDocument response;

            XDocument document = XDocument.Parse(SoapConstants.DeleteDataRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            XElement arguments = document.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_DeleteData)!;

            // Utc mode converts Local-kind times to UTC and treats Unspecified-kind times as
            // already UTC, so a local 10:00 at UTC+2 is sent as 08:00Z.
            string fromValue = XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc);
            string toValue = XmlConvert.ToString(to, XmlDateTimeSerializationMode.Utc);
            XElement elementFrom = new XElement(SoapConstants.XName_from, fromValue);
            XElement elementTo = new XElement(SoapConstants.XName_to, toValue);
            // From and to are appended as the last children of the DeleteData element, after the
            // children already in the template.
            arguments.Add(elementFrom);
            arguments.Add(elementTo);

            // Get keys element
            XElement differential = arguments.Element(SoapConstants.XName_variableKeys)!;

            // Create tarray
            object[] keyElements = SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys);

            // Create keys element
            differential.Add(keyElements);

            // Execute Request
            response = await ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/DeleteData", document);

            // Get the result
            XElement resultsElement = response.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_DeleteDataResponse)!;

            // The result text is converted to int below, while the return code is passed back
            // unparsed.
            string result = resultsElement.Element(SoapConstants.XName_DeleteDataResult)!.Value;
            string resultCode = resultsElement.Element(SoapConstants.XName_ReturnCode)!.Value;
            return new DeleteDataResponse() { DeleteDataResult = XmlConvert.ToInt32(result), returnCode = resultCode };
        }

        /// <summary>
        /// Same flow as DeleteData but without a time range: only the variable keys are filled in
        /// before sending.
        /// </summary>
        public async Task<DeleteVariablesResponse> DeleteVariables(Credentials credentials, List<KeyValuePair[]> variableKeys)
        {
            XDocument response;

            XDocument document = XDocument.Parse(SoapConstants.DeleteVariablesRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));

            // Get differential
            XElement differential = document.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_DeleteVariables)!
                .Element(SoapConstants.XName_variableKeys)!;

            // Create tarray
            object[] keyElements = SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys);

            // Create keys element
            differential.Add(keyElements);

            // Execute Request
            response = await ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/DeleteVariables", document);

            // Get the result
            XElement resultsElement = response.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_DeleteVariablesResponse)!;

            // Conversion happens here, so a non-integer result throws before the response object
            // is built.
            int result = XmlConvert.ToInt32(resultsElement.Element(SoapConstants.XName_DeleteVariablesResult)!.Value);
            string resultCode = resultsElement.Element(SoapConstants.XName_ReturnCode)!.Value;
            return new DeleteVariablesResponse() { DeleteVariablesResult = result, returnCode = resultCode };
        }

        /// <summary>
        /// Requests one page of variable descriptions for the given keys; the reply's nextOffset is
        /// returned so the caller can ask for the following page.
        /// </summary>
        public async Task<GetVariablesResponse> GetVariables(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count)
        {
            XDocument response;

            XDocument document = XDocument.Parse(SoapConstants.GetVariablesRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            // The differential variable walks down the document: first to Body, then to
            // GetVariables, and later to variableKeys, so each Add goes to whichever element it
            // currently points at.
            XElement differential = document.Root!.Element(SoapConstants.XName_Body)!;
            differential = differential.Element(SoapConstants.XName_GetVariables)!;

            // Integer content is written as its XML text form, for example offset 50 becomes "50".
            XElement elementOffset = new XElement(SoapConstants.XName_offset, offset);
            XElement elementCount = new XElement(SoapConstants.XName_count, count);
            // Offset and count are appended to GetVariables itself, before the walker moves down
            // into variableKeys.
            differential.Add(elementOffset, elementCount);
            differential = differential.Element(SoapConstants.XName_variableKeys)!;
            differential.Add(SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys));

            response = await ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/GetVariables", document);
            // The same walker is reused to move through the reply, from Body down to
            // GetVariablesResponse.
            differential = response.Root!.Element(SoapConstants.XName_Body)!;
            differential = differential.Element(SoapConstants.XName_GetVariablesResponse)!;
            // Read from the response element before the walker moves into GetVariablesResult,
            // because afterwards it no longer points at the parent.
            int nextOffset = XmlConvert.ToInt32(differential.Element(SoapConstants.XName_nextOffset)!.Value);
            string resultCode = differential.Element(SoapConstants.XName_ReturnCode)!.Value;

            // Starts with an empty array that is replaced once the descriptions have been
            // extracted below.
            var result = new GetVariablesResponse() { GetVariablesResult = new VariableDescription[] { }, nextOffset = nextOffset, ReturnCode = resultCode };

            differential = differential.Element(SoapConstants.XName_GetVariablesResult)!;
            List<VariableDescription> descs = SoapUtils.ExtractVariableDescriptions(differential);

            result.GetVariablesResult = descs.ToArray();

            return result;
        }

        /// <summary>
        /// Pages through all variables; paging is reported by a MoreDataAvailable flag rather than
        /// by a next offset.
        /// </summary>
        public async Task<GetAllVariablesResponse> GetAllVariables(Credentials credentials, int offset, int count)
        {
            XDocument response;

            var result = new GetAllVariablesResponse() { GetAllVariablesResult = new VariableDescription[] { } };
            List<VariableDescription> descs;

            // Unlike the other operations, offset and count are placed into the template by text
            // replacement of {OFFSET} and {COUNT} before parsing, instead of being added as
            // elements afterwards.
            XDocument document = XDocument.Parse(SoapConstants.GetAllVariablesRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)).Replace("{OFFSET}", offset.ToString()).Replace("{COUNT}", count.ToString()));
            response = await ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/GetAllVariables", document);

            XElement differential = response.Root!.Element(SoapConstants.XName_Body)!.Element(SoapConstants.XName_GetAllVariablesResponse)!;

            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other text throws
            // FormatException.
            bool moreDataAvailable = XmlConvert.ToBoolean(differential.Element(SoapConstants.XName_MoreDataAvailable)!.Value);

            descs = SoapUtils.ExtractVariableDescriptions(differential.Element(SoapConstants.XName_GetAllVariablesResult)!);

            result.GetAllVariablesResult = descs.ToArray();
            result.moreDataAvailable = moreDataAvailable;

            return result;
        }

        /// <summary>
        /// Fetches value records for the keyed variables in a time range, paged along two separate
        /// dimensions: which variables (variableOffset, variableCount) and which values
        /// (valueOffset, valueCount).
        /// </summary>
        public async Task<GetDataAsyncResult> GetData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime To, int variableOffset, int variableCount, int valueOffset, int valueCount, CancellationToken cancellationToken = default)
        {
            // Both bounds use the same UTC conversion as DeleteData, so Local-kind inputs are
            // shifted to UTC before sending.
            string utcFrom = XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc);
            string utcTo = XmlConvert.ToString(To, XmlDateTimeSerializationMode.Utc);

            XDocument response;
            XDocument document = XDocument.Parse(SoapConstants.GetDataRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            XElement differential = document.Root!.Element(SoapConstants.XName_Body)!;
            differential = differential.Element(SoapConstants.XName_GetData)!;

            XElement elementFrom = new XElement(SoapConstants.XName_utcFrom, utcFrom);
            XElement elementTo = new XElement(SoapConstants.XName_utcTo, utcTo);
            XElement elementVariableOffset = new XElement(SoapConstants.XName_variableOffset, variableOffset);
            XElement elementVariableCount = new XElement(SoapConstants.XName_variableCount, variableCount);
            XElement elementValueOffset = new XElement(SoapConstants.XName_valueOffset, valueOffset);
            XElement elementValueCount = new XElement(SoapConstants.XName_valueCount, valueCount);
            // The six arguments are appended to GetData in exactly this order, after the
            // template's existing children.
            differential.Add(elementFrom, elementTo, elementVariableOffset, elementVariableCount, elementValueOffset, elementValueCount);
            
            // The keys container here is looked up through XName_variablesKey, a different
            // constant from the variableKeys name used by the other operations.
            var rrr = differential.Element(SoapConstants.XName_variablesKey)!;
            
            rrr.Add(SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys));
            
            response = await this.ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/GetData", document);
            differential = response.Root!.Element(SoapConstants.XName_Body)!;
            differential = differential.Element(SoapConstants.XName_GetDataResponse)!;
            
            // All parsing of the reply, including any paging data, is left to SoapUtils.
            return SoapUtils.ExtractMultipleValueRecordElements(differential);
        }

        /// <summary>
        /// Requests particular values chosen by dataSpecification, optionally relative to a
        /// reference time, paged over variables only.
        /// </summary>
        public async Task<GetParticularDataAsyncResult> GetParticularData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime? refTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount)
        {
            XDocument response;
            XDocument document = XDocument.Parse(SoapConstants.GetParticularDataRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            XElement differential = document.Root!.Element(SoapConstants.XName_Body)!;
            differential = differential.Element(SoapConstants.XName_GetParticularData)!;
            XElement elementSpecification;
            XElement elementVariableOffset;
            XElement elementVariableCount;

            // When refTime is null, no referenceTime element is sent at all, rather than an empty
            // one.
            if (refTime.HasValue)
            {
                var refTimeValue = XmlConvert.ToString(refTime.Value, XmlDateTimeSerializationMode.Utc);
                var elementRefTime = new XElement(SoapConstants.XName_referenceTime, refTimeValue);
                differential.Add(elementRefTime);
            }
            
            // The specification value is stored as the text LINQ to XML produces for it, which for
            // types without special handling is their ToString result.
            elementSpecification = new XElement(SoapConstants.XName_dataSpecification, dataSpecification);
            elementVariableOffset = new XElement(SoapConstants.XName_variableOffset, variableOffset);
            elementVariableCount = new XElement(SoapConstants.XName_variableCount, variableCount);
            differential.Add(elementSpecification, elementVariableOffset, elementVariableCount);

            differential = differential.Element(SoapConstants.XName_variableKeys)!;
            differential.Add(SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys));

            response = await this.ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/GetParticularData", document);
            differential = response.Root!.Element(SoapConstants.XName_Body)!;
            differential = differential.Element(SoapConstants.XName_GetParticularDataResponse)!;

            return SoapUtils.ExtractParticularMultipleValueRecordElements(differential);
        }

        /// <summary>
        /// Sends an aggregation request for the keyed variables and returns the aggregated results
        /// parsed by SoapUtils.
        /// </summary>
        public async Task<GetTransformedDataAsyncResult> GetTransformedData(Credentials credentials, AggregationRequest aggrRequest, List<KeyValuePair[]> variableKeys)
        {
            XDocument response;
            XDocument document = XDocument.Parse(SoapConstants.GetTransformedDataRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            XElement differential = document.Root!.Element(SoapConstants.XName_Body)!;
            XElement parentDifferential;
            differential = differential.Element(SoapConstants.XName_GetTransformedData)!;
            // Request
            parentDifferential = differential.Element(SoapConstants.XName_request)!;

            // DefaultValue is always sent as 0; AggregationRequest has no field that feeds it
            // here.
            XElement elementDefaultValue = new XElement(SoapConstants.XName_DefaultValue, 0);
            // Unspecified mode writes the time without converting it to UTC and without a
            // time-zone suffix, unlike the UTC serialization used by the other operations.
            XElement elementFrom = new XElement(SoapConstants.XName_From, XmlConvert.ToString(aggrRequest.From, XmlDateTimeSerializationMode.Unspecified));
            XElement elementTo = new XElement(SoapConstants.XName_To, XmlConvert.ToString(aggrRequest.To, XmlDateTimeSerializationMode.Unspecified));
            XElement elementInterpolation = new XElement(SoapConstants.XName_Interpolation, aggrRequest.Interpolation);
            XElement elementMaxNeighborDistance = new XElement(SoapConstants.XName_MaxNeighborDistance, aggrRequest.MaxNeighborDistance);
            XElement elementTimeZone = new XElement(SoapConstants.XName_TimeZone, aggrRequest.TimeZone);
            // Declares the prefix b for the array serialization namespace on IsoPattern, so the
            // pattern items added next can be written with that prefix.
            XElement elementIsoPattern = new XElement(SoapConstants.XName_IsoPattern, new XAttribute(XNamespace.Xmlns + "b", "http://schemas.microsoft.com/2003/10/Serialization/Arrays"));
            XElement elementTypes = new XElement(SoapConstants.XName_Types);
            elementIsoPattern.Add(SoapUtils.CreateIsoPatternElements(aggrRequest.IsoPattern));
            elementTypes.Add(SoapUtils.CreateAggregationTypeElements(aggrRequest.Types));

            // The children are added in alphabetical order of their names rather than in the order
            // they were built; keep that order when adding fields.
            parentDifferential.Add(elementDefaultValue, elementFrom, elementInterpolation, elementIsoPattern, elementMaxNeighborDistance, elementTimeZone, elementTo, elementTypes);

            // The same variable is reused to point at variableKeys, a sibling of request under
            // GetTransformedData.
            parentDifferential = differential.Element(SoapConstants.XName_variableKeys)!;
            parentDifferential.Add(SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys));

            // Only the first page is requested: variable offset 0 with count 100, and interval
            // offset 0 with count 100000; callers cannot choose other pages through this method.
            int iThatIsProbablyAlwaysZero = 0;
            int iThatIsProbablyAlwaysZeroToo = 0;
            XElement elementVariableOffset = new XElement(SoapConstants.XName_variableOffset, iThatIsProbablyAlwaysZero);
            XElement elementVariableCount = new XElement(SoapConstants.XName_variableCount, 100);
            XElement elementValueOffset = new XElement(SoapConstants.XName_intervalOffset, iThatIsProbablyAlwaysZeroToo);
            XElement elementValueCount = new XElement(SoapConstants.XName_intervalCount, 100000);
            // These paging elements go on GetTransformedData itself, not inside the request
            // element.
            differential.Add(elementVariableOffset, elementVariableCount, elementValueOffset, elementValueCount);

            response = await this.ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/GetTransformedData", document);
            differential = response.Root!.Element(SoapConstants.XName_Body)!;

            return SoapUtils.ExtractVariableAgrregateElementsArray(differential.Element(SoapConstants.XName_GetTransformedDataResponse)!);
        }

        /// <summary>
        /// Combines DeleteData's range and keys with SaveData's records in one call and returns the
        /// numeric result with the raw return code.
        /// </summary>
        public async Task<ReplaceDataResponse> ReplaceData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, IList<ValueRecord> records)
        {
            XDocument response;

            XDocument document = XDocument.Parse(SoapConstants.ReplaceDataRequestTemplate.Replace("{NAME}", SecurityElement.Escape(credentials.Name)).Replace("{PASSWORD}", SecurityElement.Escape(credentials.Password)));
            XElement arguments = document.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_ReplaceData)!;

            // Same UTC conversion as DeleteData, so both operations describe a range the same way.
            string fromValue = XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc);
            string toValue = XmlConvert.ToString(to, XmlDateTimeSerializationMode.Utc);
            XElement elementFrom = new XElement(SoapConstants.XName_from, fromValue);
            XElement elementTo = new XElement(SoapConstants.XName_to, toValue);
            arguments.Add(elementFrom);
            arguments.Add(elementTo);

            // Get keys element
            XElement differential = arguments.Element(SoapConstants.XName_variableKeys)!;

            // Create tarray
            object[] elements = SoapUtils.CreateArrayOfKeyValuePairElements(variableKeys);

            // Create keys element
            differential.Add(elements);

            // Get records
            XElement recordsElement = document.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_ReplaceData)!
                .Element(SoapConstants.XName_records)!;

            // The elements variable is reused for the records so both keys and records are added as
            // element arrays.
            elements = SoapUtils.CreateValueRecordElements(records);
            // Records end up inside records, which is separate from variableKeys even though both
            // are children of ReplaceData.
            recordsElement.Add(elements);

            // Execute Request
            response = await ExecuteRequest("http://dev.jalmedor.eu/esgdb/HistoryDbAccess/ReplaceData", document);

            // Get the result
            XElement resultsElement = response.Root!
                .Element(SoapConstants.XName_Body)!
                .Element(SoapConstants.XName_ReplaceDataResponse)!;

            // Converted to int when the response object is built; non-numeric text throws
            // FormatException there.
            string result = resultsElement.Element(SoapConstants.XName_ReplaceDataResult)!.Value;
            string resultCode = resultsElement.Element(SoapConstants.XName_ReturnCode)!.Value;
            return new ReplaceDataResponse() { ReplaceDataResult = XmlConvert.ToInt32(result), returnCode = resultCode };
        }

        #region .ctor
        /// <summary>
        /// Creates a fresh HttpClient with default settings, so no automatic response decompression
        /// is set up and the gzip path decompresses replies itself.
        /// </summary>
        public SoapClient(Uri uri, bool gzip)
        {
            m_Uri = uri;
            m_Client = new HttpClient();
            m_Gzip = gzip;
        }

        /// <summary>
        /// Defaults to the uncompressed transport.
        /// </summary>
        public SoapClient(Uri uri) : this(uri, false)
        {
        }
        #endregion

        #region Private
        /// <summary>
        /// Returns the chosen path's task directly without awaiting it; both paths take the same
        /// document and action.
        /// </summary>
        private Task<XDocument> ExecuteRequest(string soapAction, XDocument document, CancellationToken cancellationToken = default)
        {
            if (m_Gzip)
            {
                // Gziped request
                return ExecuteGzippedRequest(soapAction, document, cancellationToken);
            }

            // Uncompressed request
            return ExecuteUncompressedRequest(soapAction, document, cancellationToken);
        }

        /// <summary>
        /// Serializes the document into memory first so StreamContent has a complete, seekable body
        /// to send.
        /// </summary>
        private async Task<XDocument> ExecuteUncompressedRequest(string soapAction, XDocument document, CancellationToken cancellationToken)
        {
            // Build content
            using (MemoryStream contentStream = new MemoryStream(16 * 1024))
            {
                // Write document in memory
                document.Save(contentStream);
                // Without rewinding, StreamContent would start reading at the end of the written
                // data and send an empty body.
                contentStream.Position = 0;

                // Build content
                using (StreamContent httpContent = new StreamContent(contentStream))
                {
                    // The action travels as an HTTP header in this mode; the gzip path puts it
                    // into the SOAP header instead.
                    httpContent.Headers.Add("SOAPAction", soapAction);
                    httpContent.Headers.ContentType = new MediaTypeHeaderValue("text/xml");

                    // Execute request
                    using (HttpResponseMessage response = await m_Client.PostAsync(m_Uri, httpContent, cancellationToken))
                    {
                        // Return response
                        using (Stream contentResponseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // XDocument.Load throws XmlException if the reply body is not
                            // well-formed XML.
                            return XDocument.Load(contentResponseStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Modifies the caller's document in place, changing its namespace and inserting a header
        /// element, so the same document should not be sent again.
        /// </summary>
        private async Task<XDocument> ExecuteGzippedRequest(string soapAction, XDocument document, CancellationToken cancellationToken = default)
        {
            // Build content
            using (MemoryStream contentStream = new MemoryStream(16 * 1024))
            {
                // Write document inside stream
                using (GZipStream gzipStream = new GZipStream(contentStream, CompressionLevel.Optimal, true))
                {
                    // Remove and restore gzip namespace
                    SoapUtils.ChangeGZipNamespace(document, false);

                    // Add gzip headers
                    AddGZipHeaders(soapAction, document);

                    // Save document
                    document.Save(gzipStream);
                }

                // Rewinding happens after the GZipStream is disposed, so the buffer already holds
                // the full compressed data.
                contentStream.Position = 0;

                // Build content
                using (StreamContent httpContent = new StreamContent(contentStream))
                {
                    // No SOAPAction header is set here; AddGZipHeaders has already put the action
                    // into the document.
                    httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-gzip");

                    // Execute request
                    using (HttpResponseMessage response = await m_Client.PostAsync(m_Uri, httpContent, cancellationToken))
                    {
                        // Return response
                        using (GZipStream contentResponseStream = new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress))
                        {
                            // The reply is decompressed while it is read; a reply that is not gzip
                            // data makes decompression fail.
                            XDocument result = XDocument.Load(contentResponseStream);

                            // Restore original namespace
                            SoapUtils.ChangeGZipNamespace(result, true);

                            // Returned after the namespace has been changed back, so callers can
                            // navigate it with the same element names as an uncompressed reply.
                            return result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Added needed gzip headers to document
        /// </summary>
        /// <param name="soapAction">SOAP action</param>
        /// <param name="document">Document to add</param>
        private void AddGZipHeaders(string soapAction, XDocument document)
        {
            // Add namespace headets
            XElement headers = new XElement(SoapConstants.XName_Header_GZip);
            // AddFirst puts the header ahead of the Body that is already in the root, which is
            // where a SOAP header belongs.
            document.Root!.AddFirst(headers);

            // Add action
            XElement actionElement = new XElement(SoapConstants.XName_Action_Addressing, soapAction);
            // mustUnderstand is set to 1 on both header entries, telling the receiver it must
            // process them.
            actionElement.Add(new XAttribute(SoapConstants.XName_mustUnderstand_GZip, 1));
            headers.Add(actionElement);

            // Add uri
            XElement uriElement = new XElement(SoapConstants.XName_To_Addressing, m_Uri!.AbsoluteUri);
            uriElement.Add(new XAttribute(SoapConstants.XName_mustUnderstand_GZip, 1));
            headers.Add(uriElement);

            // Done
            return;
        }
        #endregion
        #region IDisposable Support

        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool m_DisposedValue = false; // To detect redundant calls
        /// <summary>
        /// When called with false, only the flag is set; the HttpClient is released only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_DisposedValue)
            {
                if (disposing)
                {
                    // Disposing the client ends its use, so any later request through this
                    // instance fails.
                    this.m_Client?.Dispose();
                }

                m_DisposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The class declares no finalizer, but this keeps the standard pattern in place for
            // derived classes that might add one.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
