using System.Text;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    /// <summary>
    /// Equality is by segment content only through the static Equals; the struct itself does not
    /// override Equals or GetHashCode.
    /// </summary>
    [DataContract]
    public struct DataId
    {
        /// Example: "in/iqTA/MT0zMTU2MDEmRT0zJkY9ZmFsc2UmVj0y/data"
        [DataMember]
        public string[] Path;

        /// <summary>
        /// Converts path defined by strings separated by character to the internal system path.
        /// </summary>
        /// <param name="path">A path written as a string of segments separated by '\' character.</param>
        /// <returns>The path as internally used path segments.</returns>
        /// <remarks>
        /// <para>In order to provide compatibility, you need to use FromPath() and ToPath() methods instead of direct Path field.</para>
        /// <example>
        /// trunk\hash-20\data
        /// </example>
        /// </remarks>
        public static DataId FromPath (string path)
        {
            // The backslash is the default separator, so "trunk\hash-20\data" yields three
            // segments.
            return FromPath (path, '\\');
        }

        /// <summary>
        /// Converts path defined by strings separated by character to the internal system path.
        /// </summary>
        /// <param name="path">A path written as a string of segments separated by the specified character.</param>
        /// <param name="separator">A character that is used to as separator of path segments.</param>
        /// <returns>The path of internally used path segments.</returns>
        /// <remarks>
        /// <para>In order to provide compatibility, use the FromPath() and ToPath() methods instead of direct Path field.</para>
        /// </remarks>
        public static DataId FromPath (string path, char separator)
        {
            if (path == null)
                throw new System.ArgumentNullException ("path");

            var segments = new System.Collections.Generic.List<string>();
            var currentSegment = new StringBuilder(5);
            // length is the index of the last character, so an empty path never enters the loop
            // and fails validity for having zero segments.
            var length = path.Length - 1;
            var lastSegmentPending = false;
            for (var i = 0; i <= length; i++)
            {
                // A doubled separator is an escaped literal; the next character is consumed and
                // the segment continues, so "a\\b" gives the single segment "a\b".
                if ((path[i] == separator)||(i==length))
                {
                    var addSegment = true;
                    if (i<length)
                    {
                        // Advancing i here means the append below adds the character after the
                        // separator, which is the escaped separator itself or the first character
                        // of the next segment.
                        i++;
                        lastSegmentPending = i == length;
                        if (path[i]==separator) 
                            addSegment = false;
                    } else            
                        currentSegment.Append(path[i]);
                    
                    if (addSegment)
                    {
                        var segment = currentSegment.ToString();
                        // A leading separator, or two segments with nothing between them, produces
                        // an empty segment and is rejected.
                        if (string.IsNullOrEmpty(segment))
                            throw new System.ArgumentException("path is empty or null");
                        
                        segments.Add(segment);        
                        currentSegment.Remove(0, currentSegment.Length);                           
                    }
                }
                currentSegment.Append (path[i]);
            }

            if (lastSegmentPending)
                segments.Add(currentSegment.ToString());

            var dataId = new DataId(segments.ToArray());
            // Rejects a result with zero segments, which happens for an empty input string.
            CheckValidity(dataId);
            return dataId;
        }

        /// <summary>
        /// Converts path internal representation of path to string representation located by separator character.
        /// </summary>
        /// <param name="separator">Character that is used for path segment separation.</param>
        /// <returns>String path.</returns>
        /// <remarks>
        /// <para>In order to provide compatibility, you need to use FromPath() and ToPath() methods instead of direct Path field.</para>
        /// <example>
        /// new DataId(new string[2] {"trunk", "hash-20/data"}).ToPath('\\')
        /// returns trunk\hash-20/data
        /// new DataId(new string[2] {"trunk", "hash-20\data"}).ToPath('\\')
        /// returns trunk\hash-20\\data
        /// </example>
        /// </remarks>
        public string ToPath (char separator)
        {
            var sb = new StringBuilder(16);
            if (Path != null)
            {
                var separatorString = separator.ToString ();
                var separatorStringDouble = separatorString + separatorString;
                for (var i = 0; i < Path.Length; i++)
                {
                    // Separators inside a segment are doubled so that FromPath with the same
                    // separator splits it back into the same segments.
                    var segment = Path[i].Replace (separatorString, separatorStringDouble);
                    if (i > 0)
                        sb.Append (separator);
                    
                    sb.Append (segment);                    
                }
            }
            return sb.ToString ();
        }

        public DataId (string[] path)
        {
            this.Path = path;
        }

        public static bool Equals (DataId id1, DataId id2)
        {
            // A DataId with a null Path never equals anything, not even itself.
            if (id1.Path == null || id2.Path == null)
                return false;
            
            if (id1.Path.Length != id2.Path.Length)
                return false;

            for (var i = 0; i < id1.Path.Length; i++)
                if (id1.Path[i] != id2.Path[i])
                    return false;
                
            return true;
        }
        
        /// <summary>
        /// Segments are joined with '/' and any '/' inside a segment is doubled, matching the
        /// escaping that DecodeFromBase64 undoes through FromPath.
        /// </summary>
        public string EncodeToBase64()
        {
            var sb = new StringBuilder(30);
            if (Path != null)
            {

                for (var i = 0; i < Path.Length; i++)
                {
                    if (i > 0)
                        sb.Append ("/");

                    // Empty segments are rejected because FromPath could not read them back.
                    if (!string.IsNullOrEmpty(Path[i]))
                        sb.Append(Path[i].Replace("/", "//"));
                    else
                        throw new System.ArgumentException("Part of the path cannot be null or empty.");

                }
            }

            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
        }

        public static DataId DecodeFromBase64(string dataIdAsBase64)
        {
            // Throws FormatException on invalid Base64 and ArgumentNullException on null input.
            return FromPath(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(dataIdAsBase64)), '/');
        }


        /// <summary>
        /// Vrací kombinaci cesty dat
        /// </summary>
        public static DataId CombinePath(DataId x, DataId y)
        {
            // Both inputs must be valid, so combining never produces an empty or null path.
            CheckValidity(x);
            CheckValidity(y);

            var segments = new System.Collections.Generic.List<string>(x.Path.Length + y.Path.Length);
            segments.AddRange(x.Path);
            segments.AddRange(y.Path);
            var result = new DataId(segments.ToArray());
            CheckValidity(result);
            return result;
        }

        private static void CheckValidity(DataId x)
        {
            if (x.Path == null) throw new System.ArgumentNullException("x.Path");
            if (x.Path.Length == 0) throw new System.ArgumentException("x.Path length is zero");

            for (var i = 0; i < x.Path.Length; i++)
                if (string.IsNullOrEmpty(x.Path[i])) throw new System.ArgumentException("Invalid path segment");
        }

        /// <summary>
        /// Segments are joined with '/' without escaping, so this text is for display only and
        /// cannot be parsed back reliably.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(30);
            if (Path != null)
            {
                for (var i = 0; i < Path.Length; i++)
                {
                    if (i > 0)
                        sb.Append("/");

                    sb.Append(Path[i]);
                }
            }
            return sb.ToString();
        }
    }
}
