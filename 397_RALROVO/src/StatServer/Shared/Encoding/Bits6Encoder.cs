/*
 * Packs short strings from a 63-symbol alphabet into 6-bit codes and unpacks them again. The
 * layout is one header byte holding 128 plus the length, then each code written least-significant
 * bit first into a continuous bit stream, ending with the terminator 0x3F. Callers such as
 * TextChain use CanEncodeText and ComputeBufferSize to check and size a buffer before EncodeText,
 * and DecodeText reads the same layout back.
 */
using System;

namespace RALROVO.StatServer.Shared.Encoding;

/// <summary>
/// Specializovaný enkodér, kóduje statistická data do minimální
/// sady 6 bits (64 různých symbolů), tj. text obsahující
/// "0-9"
/// "a-z"
/// "A-Z"
/// "/"
/// </summary>
public static class Bits6Encoder
{
    /// <summary>
    /// EncodeChar never produces 63, which is why that code can mark the end of the text.
    /// </summary>
    private const byte EOT = 0x3f; // except this byte - 0x3F as End Of Text

    /// <summary>
    /// An empty string passes; any single character outside the alphabet, including non-ASCII
    /// letters, rejects the whole text.
    /// </summary>
    internal static bool CanEncodeText(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if ('0' <= ch && ch <= '9')
            {
                continue;
            }
            if ('a' <= ch && ch <= 'z')
            {
                continue;
            }
            if ('A' <= ch && ch <= 'Z')
            {
                continue;
            }
            if (ch == '/')
            {
                continue;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Digits map to 0-9, lowercase to 10-35, uppercase to 36-61 and '/' to 62; for example 'c'
    /// gives 99 - 97 + 10 = 12.
    /// </summary>
    private static int EncodeChar(char ch)
    {
        if ('0' <= ch && ch <= '9')
        {
            return ch - 48;
        }
        if ('a' <= ch && ch <= 'z')
        {
            return ch - 97 + 10;
        }
        if ('A' <= ch && ch <= 'Z')
        {
            return ch - 65 + 10 + 26;
        }
        if (ch == '/')
        {
            return 10 + 26 + 26;
        }
        throw new InvalidOperationException(
            "Unexpected character: " + ch);
    }

    private static char DecodeChar(int ch)
    {
        if (0 <= ch && ch <= 9)
        {
            return (char)(ch + 48);
        }
        if (10 <= ch && ch <= 35)
        {
            return (char)(ch - 10 + 97);
        }
        if (36 <= ch && ch <= 61)
        {
            return (char)(ch - 36 + 65);
        }
        if (ch == 62)
        {
            return '/';
        }
        throw new InvalidOperationException(
            "Unexpected character: " + ch);
    }

    /// <summary>
    /// Callers only need 2, 4 and 6 bits, because codes start at bit offsets 0, 6, 4 or 2 in turn.
    /// </summary>
    private static int GetBitmask(int bitCount)
    {
        switch (bitCount)
        {
            case 1:
                return 1;
            case 2:
                return 3;
            case 3:
                return 7;
            case 4:
                return 15;
            case 5:
                return 31;
            case 6:
                return 63;
            default:
                throw new NotSupportedException("Bits count " + bitCount);
        }
    }

    /// <summary>
    /// Vypočte požadovanou velikost bufferu pro zadanou délku textového řetězce.
    /// </summary>
    public static int ComputeBufferSize(int strLen)
    {
        // Text plus terminator at 6 bits each, rounded up to whole bytes; for 3 characters (4 × 6
        // + 7) / 8 = 3, so 4 bytes with the header.
        var bufSize = ((strLen + 1) * 6 + 7) / 8;
        return 1 + bufSize;
    }

    /// <summary>
    /// Enkóduje text do buffer. Text musí mít délku max. 127 znaků
    /// zakódovaných v sadě 64 symbolů <c>[0-9a-zA-Z/]</c>.
    /// </summary>
    /// <returns>TRUE, pokud byl text zakódován. FALSE, pokud nebyl zakódován</returns>
    public static bool EncodeText(byte[] buf, out int totalSize, string text)
    {
        if (buf == null)
        {
            throw new ArgumentNullException(nameof(buf));
        }
        if (text == null)
        {
            throw new ArgumentNullException(nameof(text));
        }
        if (text.Length > 127)
        {
            throw new ArgumentException("Supported length is only 127 chars.");
        }

        // On a charset failure totalSize stays 0; on a too-small buffer it already holds the
        // required size.
        totalSize = 0;
        if (!CanEncodeText(text))
        {
            return false;
        }
        totalSize = ComputeBufferSize(text.Length);
        if (buf.Length < totalSize)
        {
            return false;
        }

        int bitPos = 0;
        // The high bit flags the 6-bit form, and the length must fit the low seven bits. The loop
        // only ORs bits in, so the buffer must start zeroed.
        buf[0] = (byte)(128 + text.Length);
        // on index [text.Length] is stored EOT
        for (int i = 0; i <= text.Length; i++)
        {
            byte ch;
            if (i < text.Length)
            {
                ch = (byte)EncodeChar(text[i]);
            }
            else
            {
                ch = EOT;
            }
            int bytePos = bitPos / 8;
            int bitsOffset = bitPos % 8;

            if (bitsOffset + 6 <= 8)
            {
                // all bits we need are in one byte
                byte mask = (byte)(ch << bitsOffset);
                buf[bytePos + 1] |= mask;
            }
            else
            {
                // Only 2 or 4 bits fit here; e.g. the second code at bitPos 6 puts its low 2 bits
                // into bits 6-7 of buf[1] and its high 4 into buf[2].
                var bitsFits = 8 - bitsOffset;
                // have to fill 2 bytes
                byte mask = (byte)(ch << bitsOffset);
                buf[bytePos + 1] |= mask;

                var moveMask = GetBitmask(6 - bitsFits);
                mask = (byte)(ch >> bitsFits & moveMask);
                bytePos++;

                buf[bytePos + 1] |= mask;
            }
            bitPos += 6;
        }

        return true;
    }

    /// <returns>
    /// Dekódovaný text nebo NULL.
    /// </returns>
    public static string? DecodeText(byte[] buf)
    {
        if (buf == null)
        {
            throw new ArgumentNullException(nameof(buf));
        }

        // A clear high bit means the plain length-prefixed form, not 6-bit codes.
        if ((buf[0] & 0x80) == 0)
        {
            return null;
        }

        int len = buf[0] & ~(0x80);
        // is buffer is bigger ?
        int bufSize = ComputeBufferSize(len);
        if (bufSize > buf.Length)
        {
            throw new InvalidOperationException(
                $"Too small buffer {buf.Length} B.");
        }

        var sb = new System.Text.StringBuilder();
        int bitPos = 0;
        // At most len codes are read, so the terminator at index len is normally skipped; an
        // earlier 0x3F ends the text short.
        for (int i = 0; i < len; i++)
        {
            int bytePos = bitPos / 8;
            int bitsOffset = bitPos % 8;
            byte val;
            if (bitsOffset + 6 <= 8)
            {
                val = (byte)(buf[bytePos + 1] >> bitsOffset);
                val = (byte)(val & GetBitmask(6));
            }
            else
            {
                // The code's low part is the top bitsFirst bits of this byte, and its high part is
                // the low 6 - bitsFirst bits of the next byte, shifted up.
                var bitsFirst = 8 - bitsOffset;

                byte part;
                part = (byte)(buf[bytePos + 1] >> bitsOffset);
                part = (byte)(part & GetBitmask(bitsFirst));
                bytePos++;

                var part2 = buf[bytePos + 1];
                part2 = (byte)(part2 & GetBitmask(6 - bitsFirst));
                part2 <<= bitsFirst;
                val = (byte)(part | part2);
            }
            if (val == EOT)
            {
                break;
            }

            char ch = DecodeChar(val);
            sb.Append(ch);
            bitPos += 6;
        }

        return sb.ToString();
    }
}
