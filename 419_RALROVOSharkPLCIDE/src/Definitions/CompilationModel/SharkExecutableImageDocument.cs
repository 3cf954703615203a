/*
 * Wraps a shark executable image as a persistent document that is loaded from and stored to a
 * stream. Loading keeps a copy of the raw input bytes beside the parsed image. Storing writes
 * those bytes back unchanged unless an image was supplied through the setter, in which case the
 * image itself is serialized. The Empty instance holds neither, so storing it writes nothing.
 */
using System;
using System.IO;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	public class SharkExecutableImageDocument : IPersistentDocument
	{
		public static readonly SharkExecutableImageDocument Empty = Create(null);

		private bool m_EnableSave;

		/// <summary>
		/// Get the executable image.
		/// </summary>
		public SharkExecutableImage ExecutableImage
		{
			get => m_SharkImage;
			// Only a non-null image turns saving on and drops the kept raw bytes; assigning null
			// leaves both as they were.
			private set
			{
				m_SharkImage = value;
				if (m_SharkImage != null)
				{
					m_EnableSave = true;
					m_OriginalContent = null;
				}
			}
		}

		SharkExecutableImage m_SharkImage;
		private byte[] m_OriginalContent;

		/// <summary>
		/// Creates a new instance of <see cref="SharkExecutableImageDocument" /> using the given <see cref="SharkExecutableImage" />.
		/// </summary>
		/// <param name="image">The <see cref="SharkExecutableImage" /> to be stored within the new document object.</param>
		public static SharkExecutableImageDocument Create(SharkExecutableImage image)
		{
			var doc = new SharkExecutableImageDocument();
			doc.ExecutableImage = image;
			return doc;
		}

		void IPersistentDocument.LoadFrom(Stream documentData)
		{
			try
			{
				if (documentData.Length > 0)
				{
					m_OriginalContent = new byte[documentData.Length];
					documentData.Read(m_OriginalContent, 0, (Int32)documentData.Length);
					// Rewinds after the copy so the parser reads the stream from its start, which
					// relies on the stream being seekable.
					documentData.Position = 0;
				}
				// Assigned to the field rather than the property, so saving stays off and StoreTo
				// writes back the loaded bytes.
				m_SharkImage = SharkExecutableImage.ReadFromStream(documentData, false);
			}
			catch (Exception ex)
			{
				CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load the executable image: {0}"), ex.Message);

				ExecutableImage = null;
			}
		}

		void IPersistentDocument.StoreTo(Stream documentData)
		{
			if (ExecutableImage != null && m_EnableSave)
			{
				ExecutableImage.WriteToStream(documentData, true);
			}
			else if (m_OriginalContent != null)
			{
				documentData.Write(m_OriginalContent, 0, m_OriginalContent.Length);
			}
		}
	}
}
