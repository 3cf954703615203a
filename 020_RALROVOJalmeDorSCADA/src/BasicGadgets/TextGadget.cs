using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.PropertyGridImplementation;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
	public class TextGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch, IVisualAttributes
	{
		#region Static members
		public static TextGadget GetDefaultInstance()
		{
			// Builds the label from a fresh base so that default geometry and attributes come from
			// GadgetBase.
			TextGadget newGadget = new TextGadget(new GadgetBase());
			return newGadget;
		}
		#endregion

        #region Text management members
		public override string ToString()
		{
			string retVal = "Text";
			return retVal;
		}

		private string m_text;
		public string Text
		{
			get { return m_text;  }
			set
			{
                m_text = value;
                this.GadgetChanged();
			}
		}

		#endregion

		#region XML and cloning	
		public TextGadget(GadgetBase gb)
            : base(gb)
		{
            // Goes through the property, so GadgetChanged also runs during construction.
            Text = "no text";
		}

        public override GadgetBase VirtualClone()
        {
            // The base part is cloned first and the text copied afterwards, again raising
            // GadgetChanged on the copy.
            TextGadget newGadget = new TextGadget(base.VirtualClone());
            newGadget.Text = Text;

            return newGadget;
        }
        
		public override void SaveToXML (System.Xml.XmlWriter xmlWriter)
		{
			// The element is named "Label", not "TextGadget"; loading code must look for this
			// name.
			xmlWriter.WriteStartElement("Label");
				base.SaveToXML(xmlWriter);
				
				xmlWriter.WriteStartElement("Text");
					xmlWriter.WriteAttributeString("Value", Text);
				xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Base state is read from the same node; a Text child without a Value attribute throws.
		/// Unknown children are ignored, and with no Text child the text stays "no text".
		/// </summary>
		public static TextGadget LoadFromXML (System.Xml.XmlNode node)
		{
			GadgetBase g1 = GadgetBase.LoadFromXml(node);

            TextGadget retVal = new TextGadget(g1);
			
			foreach (XmlNode n in node.ChildNodes)
			{
				switch (n.Name)
				{
					case "Text":
						{
							retVal.Text = n.Attributes["Value"].Value;
						} break;
				}
			}

			return retVal;
		}
		#endregion

		#region Drawing members
		public override void Paint(Graphics gr)
		{
            base.Paint(gr);
			
			VisualAttributes va = this.VisualAttributes;

            // The text is drawn after the base paint so it sits on top of the background.
            RectangleGeometry rg = Geometry;
			DrawTextField(Text, gr, rg.Bounds, va);
		}
		#endregion	
		#region IValueContainer Members
		public object[] GetValueList()
		{
			return new object[] { new GadgetValueContainerSurrogate() };
		}
		#endregion

		#region IGadgetImages Members
		public TouchEditImage[] GetImagesList()
		{
			// A label has no images; callers get null, not an empty array.
			return null;
		}
		#endregion

		#region IStretch Members
		/// <summary>
		/// Always stretched; SetStretch ignores the requested value.
		/// </summary>
		public bool GetStretch()
		{
			return true;
		}

		public void SetStretch(bool stretch)
		{
		}
		#endregion		

		#region IVisualAttributes Members
		[Browsable(false)]
		public List<VisualAttributes> VisualAttributesList
		{
			// A new single-item list is built on every read, so adding to it has no effect on the
			// gadget.
			get { return new List<VisualAttributes>() { this.VisualAttributes }; }
		}
		#endregion
	}
}
