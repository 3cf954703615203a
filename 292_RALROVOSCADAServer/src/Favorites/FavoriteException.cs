/*
 * Exception type for favorite-related failures, offering the three usual exception constructors.
 */
using System;

namespace RALROVO.SCADA.Server.Favorites
{
	public class FavoriteException : Exception
	{
		public FavoriteException() : base() { }
		public FavoriteException(string message) : base(message) { }
		public FavoriteException(string message, Exception innerException) : base(message, innerException) { }
	}
}
