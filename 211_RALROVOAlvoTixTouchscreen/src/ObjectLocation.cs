using System.Windows.Forms;
using System.Timers;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
	public struct ObjectLocation
	{
		public float X;
		public float Y;
		public float W;
		public float H;

		public ObjectLocation(float x, float y, float w, float h)
		{
			this.X = x;
			this.Y = y;
			this.W = w;
			this.H = h;
		}

		/// <summary>
		/// Grows the rectangle by one pixel on every side for bordered styles so the border lies
		/// outside the content area, e.g. (10,10,50,20) becomes (9,9,52,22).
		/// </summary>
		public static ObjectLocation GetShiftedLocation(ObjectLocation location, System.Windows.Forms.BorderStyle border_style)
		{
			int shift = 0;
			switch(border_style)
			{
				case BorderStyle.FixedSingle:
				case BorderStyle.Fixed3D:
					shift = 1;
					break;
				// No border needs no adjustment, so the location is returned unchanged.
				case BorderStyle.None:
					return location;
			}

			return new ObjectLocation(location.X - shift, location.Y - shift, location.W + 2 * shift, location.H + 2 * shift);
		}

		/// <summary>
		/// Reads X, Y, W and H child elements until the closing Location element; missing or
		/// unparsable values stay 0.
		/// </summary>
		public static ObjectLocation LoadFromXML(System.Xml.XmlReader reader)
		{
			ObjectLocation _result = new ObjectLocation();

			if(!reader.IsEmptyElement)
			{
				while(Auxiliary.ReadAndMoveToContent(reader))
				{
					// A bad number is skipped so the remaining coordinates are still read.
					try
					{
						if(reader.NodeType == XmlNodeType.EndElement)
							continue;

						switch(reader.LocalName)
						{
							case "X":
								_result.X = XmlConvert.ToSingle(reader.ReadString());
								break;
							case "Y":
								_result.Y = XmlConvert.ToSingle(reader.ReadString());
								break;
							case "W":
								_result.W = XmlConvert.ToSingle(reader.ReadString());
								break;
							case "H":
								_result.H = XmlConvert.ToSingle(reader.ReadString());
								break;
						}
					}
					catch
					{
					}

					// The loop must stop on its own end tag, or it would keep consuming the
					// parent's content.
					if(reader.LocalName == "Location" && reader.NodeType == XmlNodeType.EndElement)
						break;

				}
			}
			return _result;
		}
	}
}
