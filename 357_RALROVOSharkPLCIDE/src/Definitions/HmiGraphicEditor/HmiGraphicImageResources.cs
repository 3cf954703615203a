/*
 * Declares built-in SVG images for the HMI graphic editor, each a HmiDefaultImageResource with a
 * display file name, a pack URI into the editor assembly's resources and a constant Guid.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class HmiGraphicImageResources
	{
		/// <summary>
		/// Export exposes each static field to MEF composition, so other parts can import these
		/// resources without referring to this class.
		/// </summary>
		[Export]
		public static readonly HmiDefaultImageResource ArrowUp = new HmiDefaultImageResource("Arrow-Up.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/up.svg"), new Guid("56f02e93-2c94-44d5-a321-bcaa23b8ccbb"));
		[Export]
		public static readonly HmiDefaultImageResource ArrowDown = new HmiDefaultImageResource("Arrow-Down.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/down.svg"), new Guid("333db819-180b-4e5b-8424-0be83755d6e5"));

		[Export]
		public static readonly HmiDefaultImageResource GadgetTpg = new HmiDefaultImageResource("Gadget-TPG.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_tpg.svg"), new Guid("9d079cfc-6134-4bed-9a22-bba85aee6f44"));
	}
}
