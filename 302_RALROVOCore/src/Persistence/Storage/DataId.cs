/*
 * Identifies an item in persistent storage as an ordered array of non-empty string segments, and
 * converts it to and from text. FromPath parses a separator-delimited string, reading a doubled
 * separator as a literal one inside a segment. ToPath writes that same escaping back, so the two
 * round-trip for a given separator. EncodeToBase64 and DecodeFromBase64 do the same with '/' and
 * wrap the text in UTF-8 Base64. CheckValidity enforces the segment rules after parsing and
 * combining.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    [DataContract]
    public struct DataId
    {
        [DataMember]
        public string[] Path;

        public static DataId FromPath(string path)
        {
            // The callers write Windows paths (clients\messaging\..., cfg\...), split at the platform's
            // separator, which on Windows is '\'; under Mono on Linux it is '/' and the path stayed one segment
            return DataId.FromPath(path, '\\');
        }

        /// <summary>
        /// Scans left to right. At a separator it peeks at the next character, and if that is also
        /// a separator the pair stays as one literal separator in the current segment instead of
        /// ending it. For a\b\c the peeks close "a" and "b", and "c" is added after the loop. For
        /// a\\b the second separator suppresses the split, giving the single segment a\b.
        /// </summary>
        public static DataId FromPath(string path, char separator)
        {
            if (path == null) { throw new ArgumentNullException("path"); }

            List<string> segments = new List<string>();
            StringBuilder segmentText = new StringBuilder(5);
            // Set when the peek below consumes the last character, which the loop then no longer adds.
            bool lastSegmentPending = false;

            for (int i = path.Length - 1, j = 0; j <= i; j++)
            {
                if (path[j] == separator || j == i)
                {
                    bool include = true;

                    if (j < i)
                    {
                        j++;
                        lastSegmentPending = j == i;

                        if (path[j] == separator)
                        {
                            include = false;
                        }
                    }
                    else
                    {
                        // At the last index the final character has to be appended here, because
                        // the shared append at the bottom of the loop runs only after the segment
                        // has been flushed.
                        segmentText.Append(path[j]);
                    }

                    if (include)
                    {
                        string stringValue = segmentText.ToString();

                        // An empty segment, such as the one before the leading separator in \a, is
                        // rejected here. An empty input string never gets this far; CheckValidity
                        // rejects it for having zero segments.
                        if (string.IsNullOrEmpty(stringValue))
                        {
                            throw new ArgumentException("path is empty or null");
                        }

                        segments.Add(stringValue);

                        segmentText.Remove(0, segmentText.Length);
                    }
                }

                // After a peek, j points at the character following the separator, so this starts
                // the next segment with it, or keeps the literal second separator. At the last
                // index the builder was just flushed, and this leftover character is discarded
                // because lastSegmentPending is false.
                segmentText.Append(path[j]);
            }

            if (lastSegmentPending)
            {
                segments.Add(segmentText.ToString());
            }

            DataId id = new DataId(segments.ToArray());
            DataId.CheckValidity(id);

            return id;
        }

        /// <summary>
        /// Joins the segments with separator and doubles any separator inside a segment, so
        /// FromPath with the same separator restores them. A null Path yields an empty string.
        /// </summary>
        public string ToPath(char separator)
        {
            StringBuilder id = new StringBuilder(16);

            if (this.Path != null)
            {
                string separatorString = separator.ToString();
                string doubleSeparatorString = separatorString + separatorString;

                for (int i = 0; i < this.Path.Length; i++)
                {
                    string idSegment = this.Path[i];
                    idSegment = idSegment.Replace(separatorString, doubleSeparatorString);

                    if (i > 0)
                        id.Append(separator);

                    id.Append(idSegment);
                }
            }

            return id.ToString();
        }

        public DataId(string[] path)
        {
            Path = path;
        }

        /// <summary>
        /// Compares segment by segment with ordinal, case-sensitive string equality. A null Path on
        /// either side, including both, compares unequal.
        /// </summary>
        public static bool Equals(DataId id1, DataId id2)
        {
            if (id1.Path == null || id2.Path == null) { return false; }

            if (id1.Path.Length != id2.Path.Length) { return false; }

            for (int i = 0; i < id1.Path.Length; i++)
            {
                if (id1.Path[i] != id2.Path[i]) { return false; }
            }

            return true;
        }

        /// <summary>
        /// For example, segments ["x/y","z"] become x//y/z before UTF-8 encoding and Base64. An
        /// empty or null segment throws, because it could not be told apart from a separator.
        /// </summary>
        public string EncodeToBase64()
        {
            var builder = new System.Text.StringBuilder(30);

            if (this.Path != null)
            {
                for (int i = 0; i < this.Path.Length; i++)
                {
                    if (i > 0)
                    {
                        builder.Append("/");
                    }

                    if (!string.IsNullOrEmpty(this.Path[i]))
                    {
                        builder.Append(this.Path[i].Replace("/", "//"));
                    }
                    else
                    {
                        throw new ArgumentException("Part of the path cannot be null or empty.");
                    }
                }
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(builder.ToString()));
        }

        /// <summary>
        /// Input that is not valid Base64 throws FormatException from Convert.FromBase64String
        /// before any parsing.
        /// </summary>
        public static DataId DecodeFromBase64(string dataIdAsBase64)
        {
            var raw = Encoding.UTF8.GetString(Convert.FromBase64String(dataIdAsBase64));

            return DataId.FromPath(raw, '/');
        }

        /// <summary>
        /// Both inputs must already be valid, so the result is too. For example, ["cfg"] and
        /// ["a","b"] give ["cfg","a","b"].
        /// </summary>
        public static DataId CombinePath(DataId x, DataId y)
        {
            CheckValidity(x);
            CheckValidity(y);

            var path = new List<string>(x.Path.Length + y.Path.Length);
            path.AddRange(x.Path);
            path.AddRange(y.Path);

            var id = new DataId(path.ToArray());
            DataId.CheckValidity(id);

            return id;
        }

        private static void CheckValidity(DataId x)
        {
            if (x.Path == null)
                throw new ArgumentNullException("x.Path");

            if (x.Path.Length == 0)
                throw new ArgumentException("x.Path length is zero");


            for (int i = 0; i < x.Path.Length; i++)
            {
                if (string.IsNullOrEmpty(x.Path[i]))
                    throw new ArgumentException("Invalid path segment");
            }
        }

        /// <summary>
        /// Unlike EncodeToBase64, slashes inside segments are not doubled, so FromPath with '/'
        /// cannot always rebuild the same segments from this text.
        /// </summary>
        override public string ToString()
        {
            var builder = new System.Text.StringBuilder(30);

            if (this.Path != null)
            {
                for (int i = 0; i < this.Path.Length; i++)
                {
                    if (i > 0)
                    {
                        builder.Append("/");
                    }

                    builder.Append(this.Path[i]);
                }
            }

            return builder.ToString();
        }
    }
}
