/*
 * Wraps a gadgets container for clipboard use under a data format that the static constructor
 * registers once, named with the type's full name. The container passed in is stored as the result
 * of its VirtualClone(true), and the parameterless constructor leaves Gadgets null.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	[Serializable]
	public class GadgetsClipboardFormat
	{
		private static DataFormats.Format format;

		private GadgetsContainer m_gadgets;

		public static DataFormats.Format Format
		{
			get { return GadgetsClipboardFormat.format; }
		}

		public GadgetsContainer Gadgets
		{
			get { return this.m_gadgets; }
			set { this.m_gadgets = value; }
		}


		static GadgetsClipboardFormat()
		{
			GadgetsClipboardFormat.format = DataFormats.GetFormat(typeof(GadgetsClipboardFormat).FullName);
		}

		public GadgetsClipboardFormat()
		{
			this.m_gadgets = null;
		}

		public GadgetsClipboardFormat(GadgetsContainer gadgets)
		{
			this.m_gadgets = gadgets.VirtualClone(true);		
		}	
	}
}
