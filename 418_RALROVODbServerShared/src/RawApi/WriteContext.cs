/*
 * Writes values, headings and keys as text to an IContent. Integers use the invariant culture,
 * while dates, time spans, doubles and key sets are delegated to Helper. Date formatting uses a
 * per-body time format looked up by CurrentBodyIndex, so the index must be set before a body's
 * values are written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RALROVO.Db.Server.Shared.RawApi
{
    public sealed class WriteContext
    {
        private readonly IContent m_Content;
        internal Dictionary<int, GetDataRequest.GetTimeFormat> TimeFormatsByBodyIndex { get; private set; } = new Dictionary<int, GetDataRequest.GetTimeFormat>();

        public int CurrentBodyIndex { get; set; }

        /// <summary>
        /// A body index with no entry yields the default value of GetTimeFormat.
        /// </summary>
        public GetDataRequest.GetTimeFormat TimeFormat => TimeFormatsByBodyIndex.GetValueOrDefault(CurrentBodyIndex);
        public WriteContext(IContent content) => m_Content = content;
        public void Write(DateTime value) => Helper.WriteDateTime(value, m_Content, TimeFormat);
        public void Write(TimeSpan value) => Helper.WriteTimeSpan(value, m_Content);

        public void Write(bool value) => m_Content.Append(value ? "true" : "false");
        /// <summary>
        /// Byte arrays are written as Base64 text.
        /// </summary>
        public void Write(byte[] value) => m_Content.Append(Convert.ToBase64String(value));
        public void Write(long value) => m_Content.Append(value.ToString(CultureInfo.InvariantCulture));

        public void Write(double value) => Helper.WriteDouble(value, m_Content);

        public void Write(string text) => m_Content.Append(text);

        /// <summary>
        /// Enums are written by name, for example SaveDataRequest.SaveMode.Strict becomes "Strict".
        /// </summary>
        public void Write(Enum value) => m_Content.Append(value.ToString());

        public void Write(char ch) => m_Content.Append(ch);

        /// <summary>
        /// For example, WriteHeading("x") appends "[x]" followed by a newline.
        /// </summary>
        public void WriteHeading(string name)
        {
            m_Content.Append('[');
            m_Content.Append(name);
            m_Content.Append(']');
            m_Content.Append('\n');
        }

        public void WriteKeys(RawKeys keyValuePairs) => Helper.WriteKeys(keyValuePairs, m_Content);

        /// <summary>
        /// Writes only "key:". The caller must append the value and the line terminator, as
        /// SaveDataResponse does.
        /// </summary>
        public void WriteKey(string key)
        {
            m_Content.Append(key);
            m_Content.Append(':');
        }
    }
}
