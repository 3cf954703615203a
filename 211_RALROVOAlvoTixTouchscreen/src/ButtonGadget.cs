/*
 * Represents a touchscreen button that reads its location, visual attributes, label text, optional
 * image and linked target panel from a Button XML element, then raises an event carrying the
 * target panel GUID when clicked. LoadFromXML walks child elements until it reaches the Button end
 * tag. Bad attribute values for the panel GUID, panel name, image and stretch flag are caught and
 * ignored, so loading continues. The click handler passes the stored GUID to any subscribers and
 * discards exceptions they throw. Refresh does nothing.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
	using System;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml;

	using RALROVO.JalmeDor.SCADA.Runtime.Shared;

	public delegate void OnSwitchPanelButtonPressedDelegate( ButtonGadget sender, Guid target_panel );

	public class ButtonGadget : Gadget
	{
        public event OnSwitchPanelButtonPressedDelegate OnSwitchPanelButtonPressed;

		/// <summary>
		/// Stays Guid.Empty when no ReferedPanel element is read or its value fails to parse, and
		/// click subscribers then receive Guid.Empty.
		/// </summary>
		private Guid m_target_panel_guid = Guid.Empty;
		private string m_text;
		private string m_panel_name;

        public string ImageFile = "";
		public bool StretchImage = false;

		public bool HasImage = false;
		public Image StateImage = null;

		//===========================
		//		Properties
		//===========================

		public Guid TargetPanelGuid
		{
			get
			{
				return m_target_panel_guid;
			}

			set
			{
				m_target_panel_guid = value;
			}
		}

		public string Text
		{
			get
			{
				return m_text;
			}

			set
			{
				m_text = value;
			}
		}

		public ButtonGadget( VisualsManipulation value_provider )
			: base( value_provider )
		{
		}

		//===========================
		//		Object methods
		//===========================

		public override string[] LoadFromXML( XmlReader reader, string definiton_file_path)
		{
			// An empty Button element has no children and no end tag, so reading is skipped and
			// every field keeps its default.
			if (!reader.IsEmptyElement)
			{
				while ( Auxiliary.ReadAndMoveToContent( reader ) )
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
							case "PanelLink":
							{
								if(!reader.IsEmptyElement)
								{
									while ( Auxiliary.ReadAndMoveToContent(reader) )
									{
										if ( reader.NodeType!=XmlNodeType.EndElement )
										{
											switch ( reader.LocalName )
											{
												case "ReferedPanel":
												{
													try
													{
														// If the attribute is missing or not a valid GUID,
														// the exception is swallowed and the previous target
														// GUID is kept.
														m_target_panel_guid = new Guid( XmlConvert.ToGuid( Auxiliary.StringFromXMLAttribute(reader,"Value")).ToString() );
													}
													catch
													{}
													break;
												}
                                                case "PanelName":
                                                    try
                            						{
														m_panel_name = Auxiliary.StringFromXMLAttribute(reader,"Value");
							                        }
							                        catch
							                        {
							                        }
                                                    break;
											}
										}
										// Leaves the inner loop on the PanelLink end tag, so the
										// outer loop continues with the next sibling element.
										if(reader.LocalName=="PanelLink"&&reader.NodeType==XmlNodeType.EndElement)break;
			                           }

		                        }
								break;
							}
							case "Text":
								m_text = Auxiliary.StringFromXMLAttribute(reader,"Value");
								break;
							case "ImageFile":
							{
								string adj_path = Auxiliary.StringFromXMLAttribute(reader,"Value");
								// CanReachFile writes the path to use back into adj_path. On
								// failure HasImage is cleared and ImageFile is unchanged. On
								// success ImageFile is stored even if the image then fails to
								// load.
								if(!CanReachFile(adj_path, definiton_file_path, out adj_path))
								{
									HasImage = false;
								}
								else
								{
									ImageFile = adj_path;
									try
									{
										StateImage = Image.FromFile(adj_path);
										if(StateImage != null)
										{
											HasImage = true;
										}
									}
									catch
									{}
								}
								break;
							}
							case "StretchImage":
							{
								try
								{
									// Text that is not an XML boolean leaves StretchImage at its
									// previous value, false by default.
									StretchImage = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader,"Value"));
								}
								catch{}
								break;
							}
						}
					}

					// Stops on the Button end tag so the reader is left positioned there for the
					// caller.
					if( reader.LocalName=="Button" && reader.NodeType==XmlNodeType.EndElement )break;
				}
			}
            // Returns an empty array, so nothing is ever reported back to the caller.
            return new string[] { };
		}

		public override void Refresh( bool is_visible ) 
		{

		}

		//===========================
		//		Event handlers
		//===========================

		internal void button_Click(object sender, System.EventArgs e)
		{
		    // Does nothing without subscribers. Exceptions thrown by a handler are swallowed, so a
		    // click never fails.
		    if( OnSwitchPanelButtonPressed != null )
            {
				try
				{
					OnSwitchPanelButtonPressed( this , m_target_panel_guid );
				}
				catch
				{
				}
            }
		}
	}
}
