/*
 * Loads a TPG setter gadget from its TPG element: location, value variable, caption text and an
 * optional image loaded from file. After reading, it derives a companion description-text variable
 * from the value name, resolves both names through the cId attribute and returns them for binding.
 * OnTPGSet writes a new TPG value to the value variable when operation is allowed; Refresh does
 * nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.AlvoTix.Touchscreen
{
	public class TPGSetterGadget : Gadget
	{
		private string m_value_name;
		private string m_description_text_name;

		public string ValueName { get { return m_value_name; } }
		public string DescriptionTextName { get { return m_description_text_name; } }
		public string Text;
		public string ImageFile;
		public bool StretchImage;
		public bool HasImage;

		public Image StateImage;

		public TPGSetterGadget(VisualsManipulation value_provider)
			: base(value_provider)
		{
			// Caption used unless the definition has a Text element.
			Text = "TPG";
		}

		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
			string vcid = "";
			if (!reader.IsEmptyElement)
                while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
							case "StatesDescription":
								// The whole StatesDescription subtree is skipped.
								reader.Skip();
								break;
							case "Value":
								try
								{
									m_value_name = Auxiliary.StringFromXMLAttribute(reader, "Name");
									// The cId is kept and applied after the loop, once both
									// variable names can be resolved.
									vcid = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.scada-vendor.example/xml/esgid");
								}
								catch { }
								break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
							case "Text":
								Text = Auxiliary.StringFromXMLAttribute(reader, "Value");
								break;
							case "ImageFile":
								string filename = Auxiliary.StringFromXMLAttribute(reader, "Value");
								// When the file can be reached, the path returned through the out
								// argument replaces the name and is used both to store and to load
								// the image.
								if (CanReachFile(filename, definiton_file_path, out filename))
								{
									ImageFile = filename;
									try
									{
										StateImage = Image.FromFile(filename);
										// A load error is swallowed, leaving StateImage and
										// HasImage as they were.
										if (StateImage != null)
											HasImage = true;
									}
									catch { }
								}
								else
									HasImage = false;
								break;
							case "StretchImage":
								try
								{
									StretchImage = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch { }
								break;
						}
					}
					if (reader.LocalName == "TPG" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}

			if (m_value_name != null)
			{
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				// Strips the last dot-separated part. Example: "Unit.Tpg1.value" gives "Unit.Tpg1"
				// and the description name "Unit.Tpg1.inner_string_default"; a name without a dot
				// is used whole.
				string name_without_extension = m_value_name.Substring(0, m_value_name.LastIndexOf('.') >= 0 ? m_value_name.LastIndexOf('.') : m_value_name.Length);
				// Must come before the next line, which overwrites m_value_name with its resolved
				// form.
				m_description_text_name = ValueProvider.VariablesManipulation.GetVariableSVC(vcid, name_without_extension + ".inner_string_default");
				m_value_name = ValueProvider.VariablesManipulation.GetVariableSVC(vcid, m_value_name);

				// The description name comes first and the value name second in the returned
				// array.
				list.Add(m_description_text_name);
				list.Add(m_value_name);
				
				return (string[])list.ToArray(typeof(string));
			}
			return new string[] { };
		}

		internal void OnTPGSet(TPGSetter tpg_setter, TPGValue new_value)
		{
			// When operation is not allowed, nothing is written and no message is shown.
			if (ValueProvider.AllowOperate)
			{
				VariableImage rdb_image = ValueProvider.GetValueImage(m_value_name);
				if (rdb_image != null)
				{
					// Written with type TPG and marked as a good manual value.
					rdb_image = new VariableImage(
						rdb_image.GUID,
						new_value,
						VariableType.TPG,
						RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGoodManual);

					ValueProvider.SetValue(m_value_name, rdb_image, false);
				}
			}
		}
		

		public override void Refresh(bool is_visible)
		{
		}
	}
}
