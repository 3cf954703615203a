/*
 * Holds a tree id and a path, converts them to and from a single volume string of the form
 * TreeId:Path, and splits the path into segments. A separator that belongs inside a name is
 * written doubled, both for the volume separator and for the path separator in GetPathSegments.
 * Only TreeId and Path are serialized as data members; VolumePath is computed on each read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace RALROVO.Core.Collections.Tree
{
    [ DataContract ]
    public struct PathDefinition
    {
        [ DataMember ]
        public string TreeId;

        [ DataMember ]
        public string Path;

        [IgnoreDataMember]
        public string VolumePath
        {
            get
            {
                return GetVolumePath( ':' );
            }
        }

        /// <summary>
        /// Doubles each separator inside Path so it can be told apart from the one after TreeId:
        /// tree t1 with path a:b gives "t1:a::b". A null TreeId or Path becomes an empty part.
        /// </summary>
        public string GetVolumePath( char volumeSeparatorChar )
        {
            return String.Format( CultureInfo.InvariantCulture, "{0}{1}{2}", TreeId, volumeSeparatorChar, Path != null ? Path.Replace( volumeSeparatorChar.ToString(), volumeSeparatorChar.ToString() + volumeSeparatorChar.ToString() ) : null );
        }

        public PathDefinition( string pathInVolumePathFormat )
            : this( pathInVolumePathFormat, ':' )
        {
        }

        /// <summary>
        /// Splits at the first single separator found before any doubled one. "t1:a::b" gives
        /// TreeId t1 and Path a::b, with the doubled separator kept; a string without such a
        /// separator gives a null TreeId and the whole string as Path, and a trailing separator
        /// leaves Path null.
        /// </summary>
        public PathDefinition( string pathInVolumePathFormat, char volumeSeparator )
        {
            TreeId = null;
            Path = null;
            string doubleSeparatorChar = volumeSeparator.ToString() + volumeSeparator.ToString();
            if ( !String.IsNullOrEmpty( pathInVolumePathFormat ) )
            {
                int firstSeparatorCharPosition = 0;
                int doubleSepartorCharPos = pathInVolumePathFormat.IndexOf( doubleSeparatorChar );
                if ( doubleSepartorCharPos >= 0 )
                {
                    firstSeparatorCharPosition = pathInVolumePathFormat.Substring( 0, doubleSepartorCharPos ).IndexOf( volumeSeparator );
                }
                else
                {
                    firstSeparatorCharPosition = pathInVolumePathFormat.IndexOf( volumeSeparator );

                }

                if ( firstSeparatorCharPosition >= 0 )
                {
                    TreeId = pathInVolumePathFormat.Substring( 0, firstSeparatorCharPosition );
                }

                if ( firstSeparatorCharPosition + 1 < pathInVolumePathFormat.Length )
                {
                    Path = pathInVolumePathFormat.Substring( firstSeparatorCharPosition + 1 );
                }

            }

        }

        public PathDefinition( string treeId, string path )
        {
            TreeId = treeId;
            Path = path;
        }

        public string[] GetPathSegments()
        {
            return GetPathSegments( '/' );
        }

        /// <summary>
        /// Splits on single separators, turns each doubled pair back into one separator inside the
        /// segment, and drops empty segments: "/a//b/c/" gives "a/b" and "c".
        /// </summary>
        public string[] GetPathSegments( Char pathSeparator )
        {
            string dobuleSepartorChar = pathSeparator.ToString() + pathSeparator.ToString();
            string singleSepartorChar = pathSeparator.ToString();
            List< string > pathSegments = new List<string>();
            if ( Path != null )
            {
                int currentSegmentStart = 0;
                int pathLength = Path.Length;
                int pathPos = 0;
                for ( ; pathPos < pathLength; pathPos++ )
                {
                    if ( Path[ pathPos ] == pathSeparator )
                    {
                        if ( pathPos + 1 < pathLength && Path[ pathPos + 1 ] == pathSeparator )
                        {
                            pathPos++;
                        }
                        else
                        {
                            if ( currentSegmentStart + 1 <= pathPos )
                            {
                                pathSegments.Add( Path.Substring( currentSegmentStart, pathPos - currentSegmentStart ).Replace( dobuleSepartorChar, singleSepartorChar ) );
                            }
                            currentSegmentStart = pathPos + 1;

                        }
                    }
                }
                // Adds any text after the last separator as the final segment.
                if ( pathPos > currentSegmentStart )
                {
                    pathSegments.Add( Path.Substring( currentSegmentStart, pathPos - currentSegmentStart ).Replace( dobuleSepartorChar, singleSepartorChar ) );
                }
            }
            return pathSegments.ToArray();
        }

        public PathDefinition AppendPath( string path )
        {
            return AppendPath( path, '/' );
        }

        /// <summary>
        /// Changes this struct and returns a copy of it, so the change is lost when called on a
        /// copy such as a value read from a property. Separators at the seam are trimmed so exactly
        /// one joins the parts: "a/" plus "/b" gives "a/b".
        /// </summary>
        public PathDefinition AppendPath( string path, char pathSeparator )
        {
            if ( String.IsNullOrEmpty( Path ) )
            {
                Path = path;
            }
            else
            {
                Path = Path.TrimEnd( pathSeparator );
                path = path.TrimStart( pathSeparator );
                Path = Path + pathSeparator.ToString() + path;
            }
            return this;
        }

        public override string ToString()
        {
            return VolumePath;
        }
    }
}
