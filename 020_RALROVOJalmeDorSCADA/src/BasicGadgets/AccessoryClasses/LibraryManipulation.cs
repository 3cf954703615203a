/*
 * Builds a fixed catalog of basic gadget types for a gadget library. The constructor creates one
 * default instance of each of twelve gadget types. It wraps each instance in a GadgetDescription
 * with a display name, a short description and a tab index taken from GadgetRepository.Tabs, and
 * adds them to a list in a fixed order. The properties then expose the library's identity (a
 * static GUID, a name and a description) and that list. Nothing else changes the list after
 * construction.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	/// <summary>
	/// Opisuje library osnovnih gadgeta.
	/// </summary>
	public class LibraryManipulation
	{
		#region Memper-vars

		/// <summary>
		/// Basic gadgeti
		/// </summary>
		internal static readonly Guid m_library_guid
			= new Guid("4237866B-B48E-43af-B247-EEC9305E5A8E");

		/// <summary>
		/// Lista svih gadgeta u library-ju
		/// </summary>
		private List<GadgetDescription> m_gadgets;
		#endregion
		/// <summary>
		/// Konstruktor
		/// </summary>
		public LibraryManipulation()
		{
			// The list is filled only here. Gadgets returns this same instance rather than a copy,
			// so anything a caller adds or removes is seen by every later reader.
			m_gadgets = new List<GadgetDescription>(); 

			#region Gadgets-tabgroup text

			// A single variable is reused for every entry. Each Add stores the current reference
			// before the variable is reassigned, so the list ends up with twelve distinct
			// descriptions.
			GadgetDescription descr_ind;

			// Each entry holds a freshly built default gadget, which the description carries as
			// that entry's template instance.
			IndicatorGadget ig = IndicatorGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Analog indicator",
				"Shows a value",
				ig, 
				(int)GadgetRepository.Tabs.AnalogIndicator
				);
			m_gadgets.Add(descr_ind);

			DigitalIndicatorGadget dig = DigitalIndicatorGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Digital indicator",
				"Shows a digital indicator",
				dig, 
				(int)GadgetRepository.Tabs.DigitalIndicator
				);
			m_gadgets.Add(descr_ind);

			AnalogPlusMinusGadget apmg = AnalogPlusMinusGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Analog plus minus",
				"Shows a Analog PlusMinus gadget",
				apmg, 
				(int)GadgetRepository.Tabs.AnalogPlusMinus
				);
			m_gadgets.Add(descr_ind);

			DigitalSetterGadget dpmg = DigitalSetterGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Digital setter",
				"Shows a digital setter",
				dpmg,
				(int)GadgetRepository.Tabs.DigitalSetter
				);
			m_gadgets.Add(descr_ind);

			AlarmIndicatorGadget alg = AlarmIndicatorGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Alarm indicator",
				"Shows a alarm indicator",
				alg,
				(int)GadgetRepository.Tabs.AlarmIndicator
				);
			m_gadgets.Add(descr_ind);
			

			MeterGadget met = MeterGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Meter",
				"Shows a meter indicator",
				met,
				(int)GadgetRepository.Tabs.Meter
				);
			m_gadgets.Add(descr_ind);

			// The time program entry is the only one whose description text is an empty string.
			TPGGadget tpg = TPGGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Time program",
				"",
				tpg,
				(int)GadgetRepository.Tabs.TimeProgram
				);
			m_gadgets.Add(descr_ind);

			GraphGadget gtg = GraphGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Graph gadget",
				"Shows Graph",
				gtg,
				(int)GadgetRepository.Tabs.Graph
				);
			m_gadgets.Add(descr_ind);


			TextGadget tg = TextGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Text",
				"Shows a text",
				tg,
				(int)GadgetRepository.Tabs.Text
				);
			m_gadgets.Add(descr_ind);


			ButtonGadget bg = ButtonGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Button",
				"Shows a button",
				bg,
				(int)GadgetRepository.Tabs.PushButton
				);
			m_gadgets.Add(descr_ind);

			ImageGadget imgg = ImageGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"Image gadget",
				"Shows an Image",
				imgg,
				(int)GadgetRepository.Tabs.Image
				);
			m_gadgets.Add(descr_ind);

			ProgressBarGadget pb = ProgressBarGadget.GetDefaultInstance();
			descr_ind = new GadgetDescription
				(
				"ProgressBar",
				"Shows a progress bar",
				pb,
				(int)GadgetRepository.Tabs.ProgressBarTab
				);
			m_gadgets.Add(descr_ind);
			#endregion
		}

		#region Properties
		/// <summary>
		/// GUID library-ja
		/// </summary>
		public Guid LibraryGUID
		{
			get
			{
				// The GUID is a static readonly value, so every LibraryManipulation instance
				// reports the same library identity.
				return m_library_guid;
			}
		}
		
		/// <summary>
		/// Ime library-ja
		/// </summary>
		public string Name
		{
			get
			{
				return "Basic gadgets - test";
			}
		}

		/// <summary>
		/// Opis library-ja
		/// </summary>
		public string Description
		{
			get
			{
				return "Test gadgets...";
			}
		}

		/// <summary>
		/// Lista gadgeta u library-ju
		/// </summary>
		public List<GadgetDescription> Gadgets
		{
			get
			{
				// Returns the live list built in the constructor.
				return m_gadgets;
			}
		}
		#endregion
	}
}
