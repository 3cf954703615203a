/*
 * An HMI image element that extends HmiElement with a source Uri, a stretch mode, a rotation and
 * mirroring. These are read and written after the base element's data. On read, Stretch falls back
 * to None and Mirror to ImageMirror.None, while Rotation has no fallback. Source is written only
 * when it is set.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("05117999-3B9D-49CA-87F9-6A7577A3719F")]
	public class Image : HmiElement
	{
		public const string XML_ELEMENT_image = "image";
		public const string XML_ATTRIBUTE_source = "source";
		public const string XML_ATTRIBUTE_stretch = "stretch";
		public const string XML_ATTRIBUTE_rotation = "rotation";
		public const string XML_ATTRIBUTE_mirror = "mirror";

		/// <summary>
		/// The same value serves as the constructor's initial value and as the read fallback, so an
		/// image without a stretch attribute ends up with None either way.
		/// </summary>
		private static readonly Stretch DEFAULT_Stretch = Stretch.None;

		public Uri Source { get; set; }

		public Stretch Stretch { get; set; }

		public int Rotation { get; set; }

		public ImageMirror Mirror { get; set; }

		public Image() : base()
		{
			InitializeDefaultValues();
		}

		private void InitializeDefaultValues()
		{
			Stretch = DEFAULT_Stretch;
		}

		public override string DefaultName
		{
			get { return XML_ELEMENT_image; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			Stretch = reader.ReadValueAsAttribute<Stretch>(NsHmi.NamespaceName, XML_ATTRIBUTE_stretch, DEFAULT_Stretch);
			Source = reader.ReadValueAsAttribute<Uri>(NsHmi.NamespaceName, XML_ATTRIBUTE_source);
			// Rotation is an int with no range check here; any value the reader returns is kept.
			Rotation = reader.ReadValueAsAttribute<int>(NsHmi.NamespaceName, XML_ATTRIBUTE_rotation);
			Mirror = reader.ReadValueAsAttribute<ImageMirror>(NsHmi.NamespaceName, XML_ATTRIBUTE_mirror, ImageMirror.None);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_stretch, Stretch);
			if (Source != null)
			{ 
				writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_source, Source);
			}
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_rotation, Rotation);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_mirror, Mirror);
		}
	}
}
