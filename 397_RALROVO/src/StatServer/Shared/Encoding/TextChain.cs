using System;

#pragma warning disable IDE1006 // Naming Styles

namespace RALROVO.StatServer.Shared.Encoding;

/// <summary>
/// Textový řetězec.
/// </summary>
internal struct TextChain
{
    /// <summary>
    /// Buffer obsahující zakódovaný text.
    /// </summary>
    internal byte[] Text { get; private set; }

    internal TextChain(byte[] text)
    {
        this.Text = text ?? throw new ArgumentNullException(nameof(text));
    }

    /// <summary>
    /// Zda text je kódován v 6 bitech.
    /// </summary>
    internal bool Is6Bits
    {
        // This flag separates the two layouts: a plain ASCII text of up to 127 chars always keeps
        // the high bit clear.
        get { return (Text[0] & 0x80) == 0x80; }
    }

    /// <summary>
    /// Vytvoří nový <see cref="TextChain"/> ve vhodném formátu
    /// podle povahy textového řetězce.
    /// </summary>
    internal static TextChain CreateFrom(string text)
    {
        if (text == null)
        {
            throw new ArgumentNullException(nameof(text));
        }
        if (text.Length > 127)
        {
            throw new ArgumentException("Supported length is only 127 chars.");
        }

        int totalSize;

        // encode in 6 bits only alphanumeric char
        if (Bits6Encoder.CanEncodeText(text))
        {
            totalSize = Bits6Encoder.ComputeBufferSize(text.Length);

            var buf = new byte[totalSize];
            // The return value is not checked, because the buffer was sized and the character set
            // checked just above.
            Bits6Encoder.EncodeText(buf, out totalSize, text);

            return new TextChain(buf);
        }

        // encode in standard ASCII
        totalSize = text.Length + 2;

        var chain = new byte[totalSize];

        chain[0] = (byte)text.Length;
        for (int i = 0; i < text.Length; i++)
        {
            // Each char is truncated to its low byte, so chars above 0xFF lose their high bits.
            chain[1 + i] = (byte)text[i];
        }
        chain[text.Length + 1] = 0x00;

        return new TextChain(chain);
    }
}
