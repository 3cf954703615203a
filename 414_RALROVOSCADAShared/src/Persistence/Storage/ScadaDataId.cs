/*
 * Identifies one stored SCADA data item by project id, a chain of typed parents, a type, a name
 * and an optional variation, and maps it to and from a relative storage path and a FileKey.
 * GetFilePath and GetFileName build "projects\<projectId>\<parents>\<name>___<variation>.<type>",
 * and in filter mode they use "*" for null parts. FromProjectFilePath parses such a path back.
 * GetFileKey and FromFileKeyAndVariation convert to and from a key whose parent at index 0 is the
 * project. The variation is joined to the name with VariationSeparator, and ExtractVariation
 * splits it off again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using Xm = System.Xml;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public struct ScadaDataParent
	{
		private string m_Type;
		public string Name;
		public string Type {
			get { return m_Type;  }
			// The check runs only on assignments through this property; the constructor writes
			// m_Type directly, and a default instance has a null Type.
			set { if( string.IsNullOrEmpty( value ) ) throw new Exception( "ScadaDataParent.Type cannot be empty." );
				m_Type = value;
			}
		}

		public ScadaDataParent( string type, string name )
		{
			this.m_Type = type;
			this.Name = name;
		}
	}

	public struct ScadaDataId
	{
		/// <summary>
		/// A public static field, so changing it changes both the names built and the names parsed
		/// by ExtractVariation.
		/// </summary>
		public static string VariationSeparator = "___";

		public string Type;
		public string Name;
		public string Variation;
		public bool ExactVariation;
		public Guid ProjectId;
		public ScadaDataParent[] Parents;

		public ScadaDataId( Guid projectId, string type, string name, string variation, params ScadaDataParent[] parents )
		{
			this.Type = type;
			this.Name = name;
			this.Variation = variation;
			// Ids built here always request an exact variation match.
			this.ExactVariation = true;
			this.ProjectId = projectId;
			this.Parents = parents;
		}

		public static ScadaDataId ForProjectFile( Guid projectId, string type )
		{
			// The name is the project id in XmlConvert form, with no variation and no parents.
			return ScadaDataId.FromSimpleParentsWithVariation( projectId, type, Xm.XmlConvert.ToString( projectId ), null );
		}

		public static ScadaDataId ForProjectFileWithSuffix( Guid projectId, string type, string suffix )
		{
			// For example, suffix "cfg" gives the name "<projectId>-cfg".
			return ScadaDataId.FromSimpleParentsWithVariation( projectId, type, Xm.XmlConvert.ToString( projectId ) + "-" + suffix, null );
		}

		public static ScadaDataId ForProjectFileWithName( Guid projectId, string type, string name )
		{
			return ScadaDataId.FromSimpleParentsWithVariation( projectId, type, name, null );
		}

		/// <summary>
		/// Each given parent type becomes a parent with a null name, which the filter path turns
		/// into "*".
		/// </summary>
		public static ScadaDataId FromSimpleParents( Guid projectId, string type, string name, params string[] parentTypes )
		{
			return ScadaDataId.FromSimpleParentsWithVariation( projectId, type, name, null, parentTypes );
		}

		public static ScadaDataId FromSimpleParentsWithVariation( Guid projectId, string type, string name, string variation, params string[] parentTypes )
		{
			// A parentTypes array passed explicitly as null makes Select throw; omitting it gives
			// an empty array and so no parents.
			return new ScadaDataId( projectId, type, name, variation, parentTypes.Select( o => new ScadaDataParent( o, null ) ).ToArray() );
		}

		public static ScadaDataId FromFileKeyAndVariation( RALROVO.SCADA.ProjectStorage.Shared.FileKeyAndVariation fileInfo )
		{
			// The project must be a parent with Index 0 and Type "project", and its Name must
			// parse as a Guid; otherwise this throws.
			var projectParent = fileInfo.Key.Parents == null ? null : fileInfo.Key.Parents.FirstOrDefault( o => o.Index == 0 && o.Type == "project" );
			if( projectParent == null )
				throw new Exception( string.Format( "Storage file must contains a ProjectId in parents: {0}", fileInfo.Key.AsPath(false) ) );
			var projectId = Xm.XmlConvert.ToGuid( projectParent.Name );
			// Skips the first list entry by position and keeps the rest in order, mirroring
			// GetFileKey, which adds the project parent first.
			var parents = fileInfo.Key.Parents.Skip( 1 ).Select( o => new ScadaDataParent( o.Type, o.Name ) ).ToArray();
			return new ScadaDataId( projectId, fileInfo.Key.Type, fileInfo.Key.Name, fileInfo.Variation.Variation, parents );
		}

		public static string ExtractVariation( ref string nameWithoutExt )
		{
			if( nameWithoutExt == null )
				nameWithoutExt = string.Empty;
			// Uses the last separator, so "a___b___c" gives variation "c" and name "a___b"; with
			// no separator the variation is empty and the name is unchanged.
			var intVarPos = nameWithoutExt.LastIndexOf( VariationSeparator );
			// For example, "pump___v2" returns "v2" and leaves "pump" in the ref argument. A null
			// name becomes the empty string.
			var variation = intVarPos < 0 ? string.Empty : nameWithoutExt.Substring( intVarPos + VariationSeparator.Length );
			nameWithoutExt = intVarPos < 0 ? nameWithoutExt : nameWithoutExt.Substring( 0, intVarPos );
			return variation;
		}

		public RALROVO.SCADA.ProjectStorage.Shared.FileKey GetFileKey()
		{
			string variation;
			return GetFileKey( false, out variation );
		}

		public RALROVO.SCADA.ProjectStorage.Shared.FileKey GetFileKey( bool extractVariation, out string variation )
		{
			var parents = new List<RALROVO.SCADA.ProjectStorage.Shared.FileParent>();
			// The project always comes first at Index 0, and the entries of Parents follow at
			// Index 1 and up.
			parents.Add( new SCADA.ProjectStorage.Shared.FileParent() { Index = 0, Type = "project", Name = Xm.XmlConvert.ToString( ProjectId )  } );
			if( Parents != null )
			{
				for( int i = 0; i < Parents.Length; i++ )
				{
					parents.Add( new SCADA.ProjectStorage.Shared.FileParent()
					{
						Index = i + 1,
						Type = Parents[i].Type,
						Name = Parents[i].Name
					} );
				}
			}
			// With extractVariation the suffix is stripped from this instance's Name field in
			// place, so later calls see the shortened name. The Variation field itself is never
			// put into the key.
			variation = extractVariation ? ExtractVariation( ref Name ) : null;
			return new RALROVO.SCADA.ProjectStorage.Shared.FileKey( Type, Name, parents );
		}

		private string EscapePathPart( string part )
		{
			// Replaces null with the empty string and returns any other value unchanged.
			return part == null ? string.Empty : part;
		}

		private string GetDotExt( bool asFilter = false )
		{
			// A blank Type gives no extension, or ".*" in filter mode.
			return string.IsNullOrWhiteSpace( Type ) ?
				( asFilter ? ".*" : string.Empty ) :
				"." + EscapePathPart( Type );
		}

		public string GetFileName( bool asFilter = false )
		{
			string ext = GetDotExt( asFilter );
			// For example, Name "pump", Variation "v2" and Type "xml" give "pump___v2.xml". In
			// filter mode only a null Name becomes "*"; an empty Name stays empty.
			return string.IsNullOrEmpty( Variation ) ?
				string.Format( "{0}{1}", asFilter && Name == null ? "*" : EscapePathPart( Name ), ext ) :
				string.Format( "{0}{1}{2}{3}", asFilter && Name == null ? "*" : EscapePathPart( Name ), EscapePathPart( VariationSeparator ), EscapePathPart( Variation ), ext );
		}

		public bool IsDirectory()
		{
			// True only when both Name and Type are null or empty.
			return string.IsNullOrEmpty( Name ) && string.IsNullOrEmpty( Type );
		}

		public string GetFilePath( bool withFileName = true, bool asFilter = false )
		{
			var sb = new StringBuilder();
			// projects\<projectId>\
			sb.AppendFormat( "projects{0}{1}{0}", Path.DirectorySeparatorChar, Xm.XmlConvert.ToString( ProjectId ) );
			// Parents must be non-null here. A parent with an empty name adds only its type
			// folder, while filter mode writes "*" for a null type or name.
			foreach( var parent in Parents )
			{
				if( asFilter )
					sb.AppendFormat( "{1}{0}{2}{0}", Path.DirectorySeparatorChar, parent.Type == null ? "*" : EscapePathPart( parent.Type ),
						parent.Name == null ? "*" : EscapePathPart( parent.Name ) ); // * for dircetory
				else if( string.IsNullOrEmpty( parent.Name ) ) // directory in <type>\<name>\ representation
					sb.AppendFormat( "{1}{0}", Path.DirectorySeparatorChar, EscapePathPart( parent.Type ) );
				else
					sb.AppendFormat( "{1}{0}{2}{0}", Path.DirectorySeparatorChar, EscapePathPart( parent.Type ), EscapePathPart( parent.Name ) );
			}
			if( withFileName )
				sb.Append( GetFileName( asFilter ) );
			return sb.ToString();
		}

		/// <summary>
		/// Every segment between the project id and the last segment becomes its own parent,
		/// lowercased, with an empty name. So "projects\&lt;g&gt;\area\north\pump___v2.xml" gives
		/// parents "area" and "north", type "xml", name "pump" and variation "v2".
		/// </summary>
		public static ScadaDataId FromProjectFilePath( string projectFilePath, bool isDirectory = false )
		{
			if( string.IsNullOrWhiteSpace( projectFilePath ) )
				throw new ArgumentNullException( "ProjectFilePath cannot be empty." );
			var parts = projectFilePath.Split( new char[] { Path.DirectorySeparatorChar } );
			var parents = new List<ScadaDataParent>();
			var projectId = Guid.Empty;
			// The last segment is never made a parent, so a directory path needs a trailing
			// separator to keep its last folder. A single-segment path skips the project check and
			// leaves ProjectId as Guid.Empty.
			for( int i = 0; i < parts.Length - 1; i++ )
			{
				if( i == 0 )
				{
					// first compoment must be "projects\<projectId>\
					if( "projects".Equals( parts[i], StringComparison.CurrentCultureIgnoreCase ) && i < parts.Length - 1 )
					{
						try
						{
							projectId = Xm.XmlConvert.ToGuid( parts[i + 1] );
						}
						catch
						{
							throw new Exception( string.Format( "ProjectId it not of type Guid in ProjectFilePath '{0}'.", projectFilePath ) );
						}
						// Skips the project id segment just parsed, so it does not become a
						// parent.
						i++;
					}
					else throw new Exception( string.Format( "ProjectFilePath '{0}' is not in format 'projects\\<projectId>\\*'.", projectFilePath ) );
				}
				else
					parents.Add( new ScadaDataParent( parts[i].ToLower(), string.Empty ) );
			}
			string type, name, variation;
			if( isDirectory )
			{
				type = null;
				name = null;
				variation = null;
			}
			else
			{
				// The extension without its dot becomes the type, and the variation is split from
				// the bare name.
				type = Path.GetExtension( projectFilePath ).TrimStart( new[] { '.' } );
				name = Path.GetFileNameWithoutExtension( projectFilePath );
				variation = ExtractVariation( ref name );
			}
			return new ScadaDataId( projectId, type, name, variation, parents.ToArray() );
		}

		public string ToStringLog( bool asFilter = false )
		{
			return GetFilePath( true, asFilter );
		}
	}
}
