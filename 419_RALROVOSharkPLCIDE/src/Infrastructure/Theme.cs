/*
 * Describes one WPF theme as a resource dictionary URI plus a display name. An absolute URI is
 * kept as given. A relative URI becomes a component pack URI into the given or calling assembly
 * once UriCheck finds its compiled BAML in that assembly's .g resources.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Collections;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
public class Theme
{
	public Theme( Uri resourceUri, string name = null, Assembly assembly = null )
	{
		if( assembly == null )
			assembly = Assembly.GetCallingAssembly();

		if( resourceUri.IsAbsoluteUri )
			m_resourceUri = resourceUri;
		else if( this.UriCheck( assembly, resourceUri.ToString() ) )
			m_resourceUri = new Uri( new Uri( "pack://application:,,,/" ), string.Format( "{0};component/{1}", assembly.GetName().Name, resourceUri ) );

		// With no name given, the name is the last URI segment without its extension, so
		// Themes/Dark.xaml gives "Dark".
		m_name = !string.IsNullOrEmpty( name ) ? name : Path.GetFileNameWithoutExtension( m_resourceUri.Segments.Last() );
	}

	public Uri ResourceUri
	{
		get { return m_resourceUri; }
	}

	public string Name
	{
		get { return m_name; }
	}

	/// <summary>
	/// Looks for a resource key equal to the path with .xaml replaced by .baml, ignoring case. The
	/// finally block releases the resource manager after the lookup.
	/// </summary>
	private bool UriCheck( Assembly assembly, string resourceUri )
	{
		var resources = assembly.GetManifestResourceNames();

		var resourceManager = new System.Resources.ResourceManager( $"{assembly.GetSimpleName()}.g", assembly );

		var resourceSet = resourceManager.GetResourceSet( CultureInfo.CurrentCulture, true, true );

		try {
			return resourceSet
				.OfType<DictionaryEntry>()
				.Any( entry => ( (string)entry.Key ).Contains( ".baml" ) && string.Equals( (string)entry.Key, resourceUri.Replace( ".xaml", ".baml" ), StringComparison.InvariantCultureIgnoreCase ) );
		}
		finally {
			resourceManager.ReleaseAllResources();
		}
	}

	private Uri m_resourceUri;
	private string m_name;
}
}
