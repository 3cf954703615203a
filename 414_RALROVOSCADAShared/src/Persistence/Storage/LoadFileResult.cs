/*
 * Result of loading a storage file: whether it exists and, if so, its stream and file info, with a
 * one-line summary for logs.
 */
using System.IO;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.Core.Extensions;
using Xm=System.Xml;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public struct LoadFileResult
	{
		public bool Exists;
		public LoadFileOutput File;

		/// <summary>
		/// An empty stream counts as no data, so HasData is true only when the file exists with a
		/// stream of positive length.
		/// </summary>
		public bool HasData { get { return Exists && File != null && File.FileStream != null && File.FileStream.Length > 0; } }

		public string ToStringLog()
		{
			// When Exists is true, File and its FileInfo must be non-null; a null or empty
			// variation is logged as "<default>".
			if( Exists )
				return string.Format( "FileDataLength: {0}, Variation: {1}",
					File.FileStream == null ? 0 : File.FileStream.Length,
					string.IsNullOrEmpty( File.FileInfo.Variation.Variation ) ? "<default>" : string.Format( "'{0}'", File.FileInfo.Variation.Variation ) );
			else
				return "Not exists.";
		}
	}
}
