/*
 * Sets up module-wide pieces at startup. Initialize fills the XML serializer's abstract object
 * identification table, then registers two views for port monitor tabs: one under the view base's
 * default key and one under "PortMonitor_Unavailable". Two Theme instances are exported for
 * composition, each pairing a relative XAML resource with a display name.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System;
	using System.ComponentModel.Composition;
	using System.Runtime.CompilerServices;

	using Views;
	using Views.PortMonitor;

	using ApplicationModel.ActivityLogging;
	using ApplicationModel.Definitions.CommandingAttributes;
	using ApplicationModel.Infrastructure;
	using ApplicationModel.Infrastructure.Authentication;
	using ApplicationModel.Infrastructure.Document;
	using ApplicationModel.Views;
	using ApplicationModel.View;
	using ApplicationModel.Environment;


	using Compiler.Engine;
	using Compiler.Diagnose;
	using CodeDom = Compiler.CodeDom;
	using Core.Text;
	using Core.Extensions;
	using Core.Functions;
	using Core.Persistence.Xml;
	using Core.Utility;

	using ICSharpCode.AvalonEdit.CodeCompletion;

	using ImageParser;
	using ImageParser.Utilities;

	using SharkPLC.IDE.Infrastructure;
	using SharkPLC.IDE.Definitions.CodeModel;
	using SharkPLC.IDE.Definitions.Commands;
	using SharkPLC.IDE.Definitions.SolutionModel;

	class Module : IModule
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

			// The same tab type is registered with two view types, and the key string decides
			// which view is used.
			ViewsManager.RegisterView<PortMonitorTabBase, PortMonitorViewBase>(PortMonitorViewBase.DefaultViewKey);
			ViewsManager.RegisterView<PortMonitorTabBase, PortMonitorUnavailable>("PortMonitor_Unavailable");
		}

		/// <summary>
		/// These are fields, not properties, so each theme is built once per module instance and
		/// offered through [Export].
		/// </summary>
		[Export]
		Theme lightTheme = new Theme(new Uri(@"Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light");

		[Export]
		Theme darkTheme  = new Theme(new Uri(@"Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark");
	}
}
