/*
 * Pairs a screen size with a description. ToString returns the description, so any display of the
 * object shows that text, and VirtualClone builds a new instance with the same two values.
 */
using System.Drawing;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Projects.AccessoryClasses
{
	class TouchScreenSize
	{
		private Size m_size;
		private string m_description;

		public Size Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public TouchScreenSize(string description, Size size)
		{
			this.m_size = size;
			this.m_description = description;
		}

		public TouchScreenSize VirtualClone()
		{
			return new TouchScreenSize(m_description, m_size);
		}

		public override string ToString()
		{
			return m_description;
		}
	}
}
