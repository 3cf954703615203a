using System.Drawing;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;


namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
	/// <summary>
	/// Holds an image together with the file name it was loaded from; both may be replaced
	/// independently.
	/// </summary>
	public class TouchEditImage
	{
		private Image m_image;
		public Image Data
		{
			get { return m_image; }
			set { m_image = value; }
		}
		private string m_fileName;
		public string FileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		public TouchEditImage(Image image, string fileName)
		{
			m_image = image;
			m_fileName = fileName;
		}
	}
}
