using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.History
{
    /// <summary>
    /// Defines a piece of the executable image that comprises the
    /// Shark history definition section.
    /// <remarks>
    /// As with all PIC sections, it declares a <see cref="SectionMarker"/> (via its base class <see cref="ImageSection"/> constructor with value of
    /// <c> 0x48495354 / "TSIH"</c> and a specific version that can set a <see cref="SectionCustomDataLike"/> to this, the id of <see cref="MessagesSection.CommunicationMapVersionOne"/>.
    /// Its function is to define the history recordings.
    /// </remarks>
    /// </summary>
    public class HistorySection : ImageSection
    {
        #region Private Fields

        /// <summary>
        /// List of the definitions for the historical recordings
        /// </summary>
        private readonly List<History> m_HistoryDefinition;

        #endregion Private Fields

        #region Properties
        public ReadOnlyCollection<History> HistoryDefinition { get { return m_HistoryDefinition.AsReadOnly(); } }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Creates a new executable image history definition section.
        /// </summary>
        public HistorySection(SharkExecutableImage? image, ulong sectionCustomDataLikeVersion)
        : base(image, sectionCustomDataLikeVersion, 0x48495354)
        {
            m_HistoryDefinition = new List<History>();
        }
        #endregion // Constructor

        #region Public and overriden methods

        /// <summary>
        /// Writes the content of the section to the byte stream using
        /// a binary writer.
        /// </summary>
        /// <param name="bw">The binary writer to use to write to the stream.</param>
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteInt32(Image.Endianness, m_HistoryDefinition.Count, bw);

            foreach (var definition in m_HistoryDefinition)
            {
                // Write data
                definition.Write(bw, uidMapper);
            }
        }

        /// <summary>
        /// Reads the content from a stream.
        /// </summary>
        /// <param name="br">A binary reader to the stream.</param>
        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            /* Read the number of streams */
            uint streamCount = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_HistoryDefinition.Clear();

            /* Read the streams */
            for (int stream = 0; stream < streamCount; ++stream)
            {
                History history = History.ReadFromStream(Image,
                    br, strippedImage, m_SectionCustomDataLikeVersion);

                if (history != null)
                {
                    history.SetParent(this);
                    m_HistoryDefinition.Add(history);
                }
            }
        }

        /// <summary>
        /// Reads a history section from a byte stream.
        /// </summary>
        /// <param name="endianness">Endianness to use when reading.</param>
        /// <param name="br">Reader attached to an image stream.</param>
        /// <param name="alignTo8Bytes">Whether the section information is aligned to 8 bytes.</param>
        /// <returns>The read history section.</returns>
        public static HistorySection ReadFromReader(Endianness endianness,
            BinaryReader br, bool alignTo8Bytes)
        {
            var sectionInformation = SharkExecutableImage.ReadSectionInfo(endianness, br, alignTo8Bytes);

            // 0x48495354 is the history section marker; any other value means the stream is not at
            // a history section.
            if (sectionInformation.Marker != 0x48495354)
                throw new ArgumentException("Not a history section");

            // Built with no image, so histories are read with the obsolete overload, which creates
            // a placeholder image.
            HistorySection historySection = new HistorySection(null, sectionInformation.SectionCustomDataLikeVersion);

            int nrSections = GenericBitConverter.ReadInt32(endianness, br);
            for (int i = 0; i < nrSections; ++i)
            {
                historySection.m_HistoryDefinition.Add(History.ReadFromStream(endianness, br, null,
                    false, sectionInformation.SectionCustomDataLikeVersion));
            }

            return historySection;
        }

        public void AddHistories(IEnumerable<History> histories)
        {
            // Materialized once so SetParent and AddRange see the same items, even if the sequence
            // is lazy.
            History[] hArr = histories as History[] ?? histories.ToArray();
            foreach (History history in hArr)
            {
                history.SetParent(this);
            }

            m_HistoryDefinition.AddRange(hArr);
        }
        #endregion // Public Methods
    }
}
