/*
 * Builds one display state from a State XML element. The numeric Value attribute is read first,
 * then child elements set the text, the visual attributes and font, an image, the stretch flag,
 * time-button settings, a bit mask in either of two formats, and a shown value. Errors inside one
 * child are swallowed and reading continues. The loop ends at the State end tag, so the caller's
 * loop resumes after this state. Afterwards, attributes that were never set are replaced with a
 * preset.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Drawing;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
	public struct StateDescription
	{
		public long Value;
		public string Text;
		public string ImageFile;
		public bool StretchImage;
		public bool HasImage;
		public Image StateImage;
		public Font StateFont;

		private ObjectVisualAttributes m_visual_attributes;
		public ObjectVisualAttributes VisualAttributes
		{
			get{return this.m_visual_attributes;}
			set{this.m_visual_attributes = value;}
		}
		public TimeButtonFunction TimeButton;
		public BitMask BitMask;

		public string ValueName;
		public string ValueFormatString;

		/// <summary>
		/// Set to true only when a VisualAttributes child was read; in that case the preset at the
		/// end is not applied.
		/// </summary>
		public bool HasOwnVisualAttributes;

		public static StateDescription LoadFromXML(XmlReader reader, string definiton_file_path, VisualsManipulation valueProvider)
		{
			StateDescription _result = new RALROVO.AlvoTix.Touchscreen.StateDescription();
			//Default values
			_result.HasImage = false;
			_result.HasOwnVisualAttributes = false;
            

			// A missing or invalid Value attribute leaves Value at 0.
			try
			{
				_result.Value = XmlConvert.ToInt64(Auxiliary.StringFromXMLAttribute(reader, "Value"));
			}
			catch
			{
			}

			if(!reader.IsEmptyElement)
			{
				while(Auxiliary.ReadAndMoveToContent(reader))
				{
					string _image_file_path;

					try
					{
						if(reader.NodeType == XmlNodeType.EndElement)
						{
							// Its own end tag ends it (a plain continue would skip the check below).
							if(reader.LocalName == "State")
								break;
							continue;
						}

						switch(reader.LocalName)
						{
							case "Text":
								_result.Text = Auxiliary.StringFromXMLAttribute(reader, "Value");
								break;
							case "VisualAttributes":
								_result.VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								// The font is built only here, so a state without VisualAttributes
								// has a null StateFont.
								_result.StateFont = new Font(_result.VisualAttributes.FontFace, (float)_result.VisualAttributes.FontSize, _result.VisualAttributes.FontStyle, _result.VisualAttributes.FontUnit);
								_result.HasOwnVisualAttributes = true;
								break;
							case "ImageFile":
								_image_file_path = Auxiliary.StringFromXMLAttribute(reader, "Value");
								// The path is checked together with the definition file's path,
								// and the path that comes back replaces it before the image is
								// loaded. An unreachable file sets Text to "image not found" and
								// overwrites any earlier Text, while a later Text element would
								// overwrite that message.
								if(Gadget.CanReachFile(_image_file_path, definiton_file_path, out _image_file_path))
								{
									_result.ImageFile = _image_file_path;
									_result.HasImage = true;
									_result.StateImage = System.Drawing.Image.FromFile(_image_file_path);
									break;
								}
								else
								{
									_result.Text = "image not found";
									break;
								}
							case "StretchImage":
								try
								{
									_result.StretchImage = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch
								{
								}
								break;
							case "TimeButton":
								_result.TimeButton = TimeButtonFunction.LoadFromXML(reader);
								break;
							// Both "BitMask" (Bit/BitPosition format) and "bitConfig" (b/pos
							// format) write the same field, so whichever appears last wins.
							case "BitMask":
								_result.BitMask = BitMask.LoadFromXML_Old(reader);
								break;
							case "bitConfig":
								_result.BitMask = BitMask.LoadFromXML(reader);
								break;

							// The inner loop stops on the ShownValue end tag, and the outer check
							// then moves past that tag because it only stops on State.
							case "ShownValue":
								if(!reader.IsEmptyElement)
								{
									while(Auxiliary.ReadAndMoveToContent(reader))
									{
										try
										{
											if(reader.NodeType == XmlNodeType.EndElement)
											{
												// Its own end tag ends it (a plain continue would skip the check below).
												if(reader.LocalName == "ShownValue")
													break;
												continue;
											}

											string _value_id;

											switch(reader.LocalName)
											{
												case "Value":
													_result.ValueName = Auxiliary.StringFromXMLAttribute(reader, "Name");
													// Without a valueProvider, the Name attribute is
													// kept as written. With one, the namespaced cId
													// attribute and that name go to GetVariableSVC, and
													// its result replaces the name.
													if(valueProvider != null)
													{
														_value_id = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
														_result.ValueName = valueProvider.VariablesManipulation.GetVariableSVC(_value_id, _result.ValueName);
													}

													break;
												case "ValueFormatString":
													_result.ValueFormatString = reader.ReadString();
													break;
											}
										}
										catch
										{
										}

										if(reader.LocalName == "ShownValue" && reader.NodeType == XmlNodeType.EndElement)
											break;
									}
								}
								break;
						}
					}
					catch
					{
					}

					if(reader.LocalName == "State" && reader.NodeType == XmlNodeType.EndElement)
						break;

				}
			}

			// If the attributes still equal a default-constructed struct (no element read), they
			// are swapped for new ObjectVisualAttributes(true).
			ObjectVisualAttributes _attributes = _result.VisualAttributes;
			if(_attributes.Equals(new ObjectVisualAttributes()))
				_result.VisualAttributes = new ObjectVisualAttributes(true);

			return _result;
		}
	}
}
