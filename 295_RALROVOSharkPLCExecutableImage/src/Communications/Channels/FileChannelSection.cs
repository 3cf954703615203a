/*
 * Declares a direct channel section that uses the file-channel marker. It stores no
 * channel-specific bytes, so its read and write overrides leave the stream untouched and only the
 * base channel layout is kept.
 */
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Channels;

/// <summary>
/// Represents a file-based communication channel. 
/// </summary>
public class FileChannelSection : DirectChannelSection
{

    public FileChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId)
        : base(image, sectionCustomDataLikeVersion, RALROVO.SharkPLC.ExecutableImage.Net.TextParser.Constants.Marker_Net_FileChannel, channelId)
    {
    }

    protected override void ReadChannelSpecificData(BinaryReader br, bool strippedImage)
    {
    }

    protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
    {
    }
}
