/*
 * Describes a picture control by its file name, stretch, mirror and rotate settings and a
 * transparent colour string, and persists them after the Control base data. The FileName setter
 * rejects null. TransparentColor may be null or empty in memory, and in that case it is written as
 * ColorHelper.TransparentColor. ReadFrom passes both strings through StringHelper.InternSafe
 * before assigning them.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("09C0514C-A2F6-4ABE-9B6C-76672C584419")]
	public class Picture : Control
	{
		#region fields

		private String m_FileName = String.Empty;
		private bool m_Stretch;
		private bool m_Mirror;
		private int m_Rotate;
		private String m_TransparentColor = String.Empty;
		#endregion

		#region properties

		public string FileName
		{
			get { return m_FileName; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("fileName");
				}
				m_FileName = value;
			}
		}

		public bool Stretch
		{
			get { return m_Stretch; }
			set { m_Stretch = value; }
		}

		public bool Mirror
		{
			get { return m_Mirror; }
			set { m_Mirror = value; }
		}

		public int Rotate
		{
			get { return m_Rotate; }
			set { m_Rotate = value; }
		}

		public String TransparentColor
		{
			get { return m_TransparentColor; }
			set { m_TransparentColor = value; }
		}

		#endregion

		#region Constructors

		public Picture()
			: this(string.Empty)
		{
		}

		public Picture(String fileName)
		{
			// Assigns the field directly, so the null check in the FileName setter is not applied
			// to this argument.
			m_FileName = fileName;
		}

		public Picture(String fileName, bool stretch, bool mirror, int rotate)
			: this(fileName)
		{
			Stretch = stretch;
			Mirror = mirror;
			Rotate = rotate;
		}
		#endregion

		#region Implementation of IRalrovoSerializable

		public override String DefaultName
		{
			get { return PictureGadgetId; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			FileName = StringHelper.InternSafe(reader.ReadValueAsElement<string>("http://dev.scada.example/scada/schemas", "f", string.Empty));
			Stretch = reader.ReadValueAsElement<bool>("http://dev.scada.example/scada/schemas", "s", false);
			Mirror = reader.ReadValueAsElement<bool>("http://dev.scada.example/scada/schemas", "m", false);
			// Rotate is stored as a plain int, with no range applied here.
			Rotate = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "r", 0);

			// Falls back to ColorHelper.TransparentColor, the same value WriteTo substitutes for a
			// null or empty colour.
			TransparentColor = StringHelper.InternSafe(reader.ReadValueAsElement<String>("http://dev.scada.example/scada/schemas", "tc", ColorHelper.TransparentColor));
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			if (FileName != null)
			{
				writer.WriteValueAsElement<String>("http://dev.scada.example/scada/schemas", "f", FileName, string.Empty);
			}
			writer.WriteValueAsElement<bool>("http://dev.scada.example/scada/schemas", "s", Stretch, false);
			writer.WriteValueAsElement<bool>("http://dev.scada.example/scada/schemas", "m", Mirror, false);
			writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "r", Rotate, 0);

			// Example: a TransparentColor set to the empty string is written as
			// ColorHelper.TransparentColor, so it reads back as that value and not as empty.
			writer.WriteValueAsElement<String>("http://dev.scada.example/scada/schemas", "tc", ((TransparentColor != null) && (TransparentColor != string.Empty)) ? TransparentColor : ColorHelper.TransparentColor, ColorHelper.TransparentColor);
		}

		#endregion
	}
}
