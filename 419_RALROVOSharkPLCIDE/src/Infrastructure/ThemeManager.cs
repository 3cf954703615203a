/*
 * Process-wide singleton that collects Theme exports through MEF and switches the application's
 * theme by swapping merged resource dictionaries. The instance is built during static
 * initialization and composes itself against GlobalContext.Container to fill the imported themes.
 * Themes materializes these once and caches them.
 */
#region -- Using --

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
public sealed class ThemeManager
{
	private ThemeManager()
	{
		AttributedModelServices.ComposeParts( GlobalContext.Container, this );
	}

	public IEnumerable<Theme> Themes
	{
		get
		{
			if( m_Themes == null )
				m_Themes = m_ImportedThemes.Select( v => v.Value ).ToArray();

			return m_Themes;
		}
	}

	/// <summary>
	/// A null or empty name falls back to the saved settings, and a name that matches no theme
	/// falls back to the settings default. The same-name check runs before that fallback. The new
	/// theme's dictionaries are merged before the old ones are removed, and ThemeChangedEvent is
	/// published with the final name.
	/// </summary>
	public void ChangeTheme( string themeName = null )
	{
		if( string.IsNullOrEmpty( themeName ) )
			themeName = SettingsService.Current.Settings.ColorThemeName;

		if( string.IsNullOrEmpty( themeName ) || m_currentTheme == themeName )
			return;

		if( !Themes.Any( t => t.Name.Equals( themeName ) ) )
			themeName = SolutionSettingsProperties.ColorThemeName.DefaultValue;

		var theResources = Application.Current.Resources.MergedDictionaries;
		
		foreach( var t in Themes.Where( t => themeName.Equals( t.Name ) ) )
			theResources.Add( new ResourceDictionary { Source = t.ResourceUri } );

		if( !string.IsNullOrEmpty( m_currentTheme ) ) {
			foreach( var theme in Themes.Where( t => m_currentTheme.Equals( t.Name ) ) ) {
				var rd = theResources.FirstOrDefault( rdi => rdi.Source.Equals( theme.ResourceUri ) );
				if( rd != null )
					theResources.Remove( rd );
			}
		}

		m_currentTheme = themeName;

		Definitions.Events.SolutionEvents.ThemeChangedEvent.Publish(themeName);
	}

	/// <summary>
	/// Gets the names of available themes
	/// </summary>
	/// <returns>List of theme names</returns>
	public IEnumerable<string> GetThemeNames()
	{
		// Themes without a name or a resource URI are left out; the names are made distinct and
		// sorted.
		return Themes.Where(t => !string.IsNullOrEmpty(t.Name) && t.ResourceUri != null).Select(t => t.Name).Distinct().OrderBy(t => t);
	}

	public string CurrentThemeName => m_currentTheme;

	public static ThemeManager Current => m_Current;

	private static readonly ThemeManager m_Current = new ThemeManager();

	private string m_currentTheme;

	[ImportMany]
	private Lazy<Theme>[] m_ImportedThemes;
	private IEnumerable<Theme> m_Themes;
}
}
