/*
 * Describes a picture control: an image file name, stretch and mirror flags, a rotation and a
 * transparent colour, saved after the base Control's data. The FileName setter rejects null, and
 * ReadFrom goes through that setter, while the constructors assign the field directly. WriteTo
 * writes ColorHelper.TransparentColor in place of a null or empty transparent colour, and that is
 * also ReadFrom's fallback.
 */
using System;
using System.Windows;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.NumericValues;
using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("09C0514C-A2F6-4ABE-9B6C-76672C584419")]
    public class Picture : Control
    {
        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        private string m_FileName = string.Empty;
        private bool m_Stretch;
        private bool m_Mirror;
        private int m_Rotate;
        /// <summary>
        /// Starts empty; WriteTo saves an empty value as ColorHelper.TransparentColor, so it
        /// reloads as that colour rather than as empty.
        /// </summary>
        private String m_TransparentColor = String.Empty;

        public string FileName
        {
            get { return m_FileName; }
            set
            {
                // Throws ArgumentNullException with parameter name fileName on null; an empty
                // string is accepted.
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
            // No range check: any int is stored, for example 450 stays 450.
            set { m_Rotate = value; }
        }

        public string TransparentColor
        {
            get { return m_TransparentColor; }
            set { m_TransparentColor = value; }
        }

        public Picture()
            : this(string.Empty)
        {
        }

        public Picture(string fileName)
        {
            // Assigns the field directly, bypassing the null check in the FileName setter.
            m_FileName = fileName;
        }

        public Picture(string fileName, bool stretch, bool mirror, int rotate)
            : this(fileName)
        {
            Stretch = stretch;
            Mirror = mirror;
            Rotate = rotate;
        }

        public override string DefaultName
        {
            get { return PictureGadgetId; }
        }

        #region IRalrovoSerializable Members

        public override void ReadFrom(IReader reader)
        {
            // Base data is read first. Missing elements then fall back to an empty file name,
            // false for stretch and mirror, 0 rotation and ColorHelper.TransparentColor.
            base.ReadFrom(reader);

            FileName = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "f", string.Empty).InternSafe();
            Stretch = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "s", false);
            Mirror = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "m", false);
            Rotate = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "r", 0);

            TransparentColor = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "tc", ColorHelper.TransparentColor).InternSafe();
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            if (FileName != null)
            {
                writer.WriteValueAsElement("http://schemas.example/scada/schemas", "f", FileName, string.Empty);
            }

            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "s", Stretch, false);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "m", Mirror, false);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "r", Rotate, 0);

            // A null or empty colour becomes ColorHelper.TransparentColor, so a new Picture, whose
            // colour starts empty, writes the transparent colour.
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "tc", (TransparentColor != null && TransparentColor != String.Empty ? TransparentColor : ColorHelper.TransparentColor), ColorHelper.TransparentColor);
        }
        #endregion
    }
}
