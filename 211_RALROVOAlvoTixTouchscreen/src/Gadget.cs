using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// Gadget ancestor.
	/// </summary>
	public abstract class Gadget
	{
		private Control m_win_control = null;
		private VisualsManipulation m_value_provider;
		private ObjectLocation m_location;
		private ObjectVisualAttributes m_visual_attributes;
		private string m_panel_name = "";
		private Guid m_panel_guid = Guid.Empty;
		internal static string CANNOT_CHANGE_VALUE_STRING = "You have to login to be able to set values.";
		/// <summary>
		/// Loads the gadget from definitin XML.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="definiton_file_path">Path of the curently processed definiton XML.</param>
		/// <returns>Array of used value names.</returns>
		public abstract string []LoadFromXML(XmlReader reader, string definiton_file_path);
		/// <summary>
		/// Refreshes the gadget.
		/// </summary>
		/// <param name="is_visible">True if the gadget is displayed.</param>
		public abstract void Refresh(bool is_visible);
		/// <summary>
		/// Gets/sets the visual attributes.
		/// </summary>
		public ObjectVisualAttributes VisualAttributes
		{
			get
			{
				return m_visual_attributes;
			}
			set
			{
				m_visual_attributes = value;
			}
		}
		/// <summary>
		/// Gets/sets the gadget original loaction.
		/// </summary>
		public ObjectLocation OriginalLocation
		{
			get
			{
				return m_location;
			}
			set
			{
				m_location = value;
			}
		}
		/// <summary>
		/// Gets/sets the gadget location.
		/// </summary>
		public ObjectLocation GadgetLocation
		{
			get
			{
				// Returns a location adjusted for the border style; reading it before
				// VisualAttributes is set throws.
				return ObjectLocation.GetShiftedLocation(m_location, m_visual_attributes.Border);
			}
			set
			{
				m_location = value;
			}
		}
		/// <summary>
		/// Gets/sets the windows form control.
		/// </summary>
		public Control WindowsControl
		{
			get
			{
				return m_win_control;
			}
			set
			{
				m_win_control = value;
			}
		}
		/// <summary>
		/// Gets the value provider responsible for obtaining current values.
		/// </summary>
		public VisualsManipulation ValueProvider
		{
			get
			{
				return m_value_provider;
			}
		}
		/// <summary>
		/// Gets/sets the panel name.
		/// </summary>
		public string PanelName
		{
			get
			{
				return m_panel_name;
			}
			set
			{
				m_panel_name = value;
			}
		}
		/// <summary>
		/// Gets/sets the panel guid.
		/// </summary>
		public Guid PanelGuid
		{
			get
			{
				return m_panel_guid;
			}
			set
			{
				m_panel_guid = value;
			}
		}
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="value_provider">Current VisualsManipulation. Every gadget requres exactly one.</param>
		public Gadget(VisualsManipulation value_provider) : this(value_provider, Guid.Empty, "")
		{ 
		}
		/// <summary>
		/// Constructor for panelling support.
		/// </summary>
		/// <param name="value_provider">Current VisualsManipulation. Every gadget requres exactly one.</param>
		/// <param name="panel_guid">The guid of hosting panel.</param>
		/// <param name="panel_name">The name of hosting panel.</param>
		public Gadget(VisualsManipulation value_provider, Guid panel_guid, string panel_name)
		{
			m_value_provider = value_provider;
			m_panel_name = panel_name;
			m_panel_guid = panel_guid;
		}
		/// <summary>
		/// Called after location of all gadgets on a panel are set. Overcheck for PanelGadgets.
		/// </summary>
		/// <param name="is_visible">True if gadgets are going to be shown next refresh.</param>
		/// <param name="forcePaint">True if paint don't have to look at changed values.</param>
		public virtual void Refresh(bool is_visible, bool forcePaint)
		{
			// The base version ignores forcePaint; a subclass overrides this when it needs it.
			Refresh(is_visible);
		}

		/// <summary>
		/// Checks if the file exists as it is or in default localization of touch.
		/// </summary>
		/// <param name="file_name">File name in gadget definition.</param>
		/// <param name="definition_file_path">Path where definition file lies.</param>
		/// <param name="result_path">Absolute path to the file or "" when not found.</param>
		/// <returns></returns>
		public static bool CanReachFile(string file_name, string definition_file_path, out string result_path)
		{
			return CanReachFile(file_name, definition_file_path, out result_path, true);
		}

		/// <summary>
		/// Checks if the file exists as it is or in default localization of touch.
		/// </summary>
		/// <param name="file_name">File name in gadget definition.</param>
		/// <param name="definition_file_path">Path where definition file lies.</param>
		/// <param name="result_path">Absolute path to the file or "" when not found.</param>
		/// <param name="use_bitmap_path">Signs whether tries default location for images.</param>
		/// <returns></returns>
		public static bool CanReachFile(string file_name, string definition_file_path, out string result_path, bool use_bitmap_path)
		{
			// A path that already exists is returned unchanged; otherwise the folders below are
			// tried in a fixed order and the first hit wins.
			if (!File.Exists(file_name))
			{
				// Only the bare file name is carried into the fallback folders, so any directory
				// part given in the definition is dropped.
				string short_name = Path.GetFileName(file_name);
				string try_path = "";
				string application_path;
				if (use_bitmap_path)
				{
					// skusi to v hlavnom priecinku bitmap
					try
					{
						// Any failure reading the configured bitmap folder leaves try_path empty,
						// so the search goes on without that folder instead of throwing.
						try_path = TouchscreenConfiguration.CurrentConfiguration.DefaultBitmapFilesPath;

						// Exactly one trailing separator, so "C:\Bmp" and "C:\Bmp\" both give
						// "C:\Bmp\" before the name is appended.
						try_path = try_path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
					}
					catch (Exception)
					{ 
					}
				}
				// With use_bitmap_path false, try_path stays empty and this tries the bare name
				// relative to the working directory.
				file_name = try_path + short_name;
				if (!File.Exists(file_name))
				{
					// definition_file_path is concatenated directly, so it must already end with a
					// separator for this to form a valid path.
					file_name = definition_file_path + short_name;
					if (!File.Exists(file_name))
					{
						// Covers a bitmap folder given relative to the definition file; if
						// try_path is absolute, the concatenated path usually does not exist and
						// this step fails.
						file_name = definition_file_path + try_path + short_name;
						if (!File.Exists(file_name))
						{
							// Falls back to the folder holding the executing assembly, which need
							// not be the current working directory.
							string actual_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
							application_path = actual_path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
							file_name = application_path + try_path + short_name;
							if (!File.Exists(file_name))
							{
								file_name = application_path + short_name;
								if (!File.Exists(file_name))
								{
									// Callers must check the return value; result_path is never
									// null, but it is empty on failure.
									result_path = "";
									return false;
								}
							}
						}
					}
				}
			}
			result_path = file_name;
			return true;
		}

	}

}
