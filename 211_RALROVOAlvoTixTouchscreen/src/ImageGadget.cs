/*
 * Reads an image gadget's location, image file, stretch flag, URL option, URL and visual
 * attributes from its Image element into read-only properties. The gadget is built without a value
 * provider and binds no variables, so loading returns null and Refresh does nothing.
 */
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{	
	public class ImageGadget : Gadget
	{
		private string m_image_file;
		private bool m_stretch_image;
        /// <summary>
        /// Stays false unless the definition sets UseImageUrl.
        /// </summary>
        private bool m_UseImageUrl = false;
        private string m_ImageUrl;

		public string ImageFile { get { return m_image_file; } }
		public bool StretchImage { get { return m_stretch_image; } }
        public bool UseImageUrl
        {
            get { return m_UseImageUrl; }
        }
        public string ImageUrl
        {
            get
            {
                return m_ImageUrl;
            }
        }
		
		public ImageGadget() : base(null)
		{
		}

		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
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
							case "ImageFile":
								// If reading the attribute throws, the exception is swallowed and
								// the file name keeps its previous value, null unless already set.
								try
								{
									m_image_file = Auxiliary.StringFromXMLAttribute(reader, "Value");
								}
								catch { }
								break;
							case "StretchImage":
								try
								{
									// XmlConvert.ToBoolean accepts only "true", "false", "1" and
									// "0"; any other text throws, which is swallowed and leaves
									// the flag as it was.
									m_stretch_image = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch { }
								break;
                            case "UseImageUrl":
                                try
                                {
                                    m_UseImageUrl = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Value"));
                                }
                                catch { }
                                break;
                            case "ImageUrl":
                                try
                                {
                                    m_ImageUrl = Auxiliary.StringFromXMLAttribute(reader, "Value");
                                }
                                catch { }
                                break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
						}
					}
					// Loading ends at the closing Image element.
					if (reader.LocalName == "Image" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			// Returns null, not an empty array as the variable-bound gadgets do, so callers must
			// allow for null.
			return null;
		}

		public override void Refresh(bool is_visible)
		{
		}
	}
}
