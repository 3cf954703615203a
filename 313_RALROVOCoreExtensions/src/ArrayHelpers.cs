/*
 * Helpers for byte arrays: a shallow copy of any array, a forward search for a byte pattern inside
 * a bounded window, and extraction of a byte range as raw bytes or as decoded text. Both
 * extraction methods apply the same length check and throw when the requested range runs past the
 * end of the data. The text variant can also reject decoded control characters.
 */
namespace RALROVO.Core.Extensions
{
	public static class ArrayHelpers
	{
		public static T[] ShallowCopy<T>(T[] array)
		{
			if( array == null )
				return null;
			return array.Clone() as T[];
		}

	    /// <summary>
	    /// Returns the first index i in the window from start up to start + maxlen, exclusive,
	    /// where every byte of subarray matches, or -1 if there is no such index. For example,
	    /// array {1,2,3,2,3}, subarray {2,3}, start 0 and maxlen 5 scan i = 0..3, and the method
	    /// returns 1. An empty array or empty subarray gives -1.
	    /// </summary>
	    public static int IndexOfSubArray( this byte[] array, byte[] subarray, int start, int maxlen )
	    {
	        var idx = -1;
	        var same = false;

	        if ( array.Length != 0 && subarray.Length != 0 && start <= array.Length - subarray.Length && array.Length >= subarray.Length )
	        {
	            // The upper bound keeps i + subarray.Length within the array, so the inner
	            // comparison never indexes past its end.
	            for ( var i = start; i <= array.Length - subarray.Length && i < (start + maxlen); i++ )
	            {
	                if ( array[i] == subarray[0] )
	                {
	                    // A one-byte array can only hold a one-byte subarray, because of the guard
	                    // above, so a first-byte match is already a full match.
	                    if ( array.Length > 1 )
	                    {
	                        same = true;
	                        for ( var j = 1; j <= subarray.Length - 1; j++ )
	                        {
	                            if ( array[i + j] != subarray[j] )
	                            {
	                                same = false;
	                                break;
	                            }
	                        }
	                        if ( !same )
	                        {
	                            continue;
	                        }
								
	                        idx = i;
	                        break;
	                    }
							
	                    idx = i;
	                    break;
	                }
	            }
	        }

	        return idx;
	    }

	    /// <summary>
	    /// Decodes length_bytes bytes from start_position with the given encoding. When
	    /// check_charset is true, any control character in the decoded text makes it throw
	    /// InvalidCastException instead of returning.
	    /// </summary>
	    public static string ExtractString( this byte[] data, int start_position, int length_bytes, System.Text.Encoding charset, bool check_charset = true)
	    {
	        if ( length_bytes > (data.Length - start_position) )
	        {
	            throw new System.ArgumentOutOfRangeException("Array is too short.");
	        }

	        if ( charset == null )
	        {
	            throw new System.ArgumentException("Charset must be defined.");
	        }

	        var result = charset.GetString( data, start_position, length_bytes );
	        if ( !check_charset )
	        {
	            return result;
	        }

	        for ( var index = 0; index < result.Length; index++ )
	        {
	            if ( char.IsControl( result[index] ) )
	            {
	                throw new System.InvalidCastException( string.Format( "Text value contains character ({0}, 0x{0:X}) out of specified charset.", (byte)result[index] ) );
	            }
	        }

	        return result;
	    }

	    /// <summary>
	    /// Copies the range into a new array, so the result does not share storage with data.
	    /// </summary>
	    public static byte[] ExtractBytes( this byte[] data, int start_position, int length_bytes )
	    {
	        if ( length_bytes > (data.Length - start_position) )
	        {
	            throw new System.ArgumentOutOfRangeException("Array is too short.");
	        }

	        var result = new byte[length_bytes];
	        System.Array.Copy( data, start_position, result, 0, length_bytes );
	        return result;
	    }
	}
}
