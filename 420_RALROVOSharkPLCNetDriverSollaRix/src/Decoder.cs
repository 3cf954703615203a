/*
 * Encrypts or decrypts bytes held in memory with AES, using a 32-byte key built from a vendor key,
 * a device password and a user password. The constructor picks a decryptor for Read mode and an
 * encryptor otherwise. Callers write input into SourceStream, call Transform, and then read the
 * result from DestinationStream. The streams and the transform are created once and reused by
 * every Transform call until the instance is disposed.
 */
using RALROVO.Core.StringHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.SharkPLC.NetDriver.SollaRix;

internal class Decoder : IDisposable
{
    private bool m_DisposedValue;
    private readonly Aes m_Aes;
    private readonly MemoryStream m_SourceStream;
    private readonly MemoryStream m_DestinationStream;
    private readonly ICryptoTransform m_CryptoTransform;
    private readonly CryptoStreamMode m_Mode;
    public MemoryStream SourceStream => m_SourceStream;
    public MemoryStream DestinationStream => m_DestinationStream;

    public Decoder(string vendorId, string devicePassword, string userPassword, CryptoStreamMode mode)
    {
        // This rejects integers cast to CryptoStreamMode that are neither Read nor Write, so
        // Transform only ever takes one of its two branches.
        if (!Enum.IsDefined(typeof(CryptoStreamMode), mode))
        {
            throw new ArgumentException("Invalid value", nameof(mode));
        }

        // A 32-byte key selects AES-256. With zero padding, encryption fills the last block with
        // zero bytes, and decryption leaves those zeros at the end of the output.
        m_Aes = new AesManaged
        {
            Mode = CipherMode.ECB,
            Padding = PaddingMode.Zeros,
            Key = CreateKey(vendorId, devicePassword, userPassword),
        };

        m_SourceStream = new MemoryStream();
        m_DestinationStream = new MemoryStream();
        m_Mode = mode;
        if (mode == CryptoStreamMode.Read)
        {
            m_CryptoTransform = m_Aes.CreateDecryptor();
        }
        else
        {
            m_CryptoTransform = m_Aes.CreateEncryptor();
        }
    }

    /// <summary>
    /// Null or empty inputs become empty strings. vendorKey must be valid Base64, otherwise
    /// FromBase64String throws. The key is the MD5 of device password plus vendor key, followed by
    /// the MD5 of vendor key plus user password, each 16 bytes long.
    /// </summary>
    private byte[] CreateKey(string vendorKey, string devicePassword, string userPassword)
    {
        if (string.IsNullOrEmpty(vendorKey))
        {
            vendorKey = string.Empty;
        }
        if (string.IsNullOrEmpty(userPassword))
        {
            userPassword = string.Empty;
        }
        if (string.IsNullOrEmpty(devicePassword))
        {
            devicePassword = string.Empty;
        }

        // 从设备密码表现形式中去除连接符'-'
        devicePassword = devicePassword.Replace("-", string.Empty);

        // 将全部字符串统一转换为字节序列，再形成HEX格式字符串
        string vendorIdHex = CreateHexString(Convert.FromBase64String(vendorKey));
        string devicePasswordHex = CreateHexString(devicePassword);
        string userPasswordHex = CreateHexString(userPassword);

        using (MD5 md5 = MD5.Create())
        {
            // 以HEX格式字符串为基础合并成新输入字符串，再使用MD5算法计算不同的哈希字节序列
            byte[] md5Bytes1 = md5.ComputeHash(Conversions.GetBytesFromHexString(devicePasswordHex + vendorIdHex));
            byte[] md5Bytes2 = md5.ComputeHash(Conversions.GetBytesFromHexString(vendorIdHex + userPasswordHex));

            // 把两个16字节的哈希字节序列连接到一起形成Key字节序列，够32字节
            byte[] keyBytes = new byte[md5Bytes1.Length + md5Bytes2.Length];
            Array.Copy(md5Bytes1, keyBytes, md5Bytes1.Length);
            Array.Copy(md5Bytes2, 0, keyBytes, md5Bytes1.Length, md5Bytes2.Length);
            return keyBytes;
        }
    }

    /// <summary>
    /// 为字符串创建相应的HEX形式的字符串
    /// </summary>
    /// <param name="text">字符串。</param>
    /// <returns>HEX格式字符串。</returns>
    private static string CreateHexString(string text)
    {
        if (text == null)
        {
            throw new ArgumentNullException(nameof(text));
        }

        // ASCII encoding turns every non-ASCII character into '?', so passwords that differ only
        // in such characters yield the same key.
        return CreateHexString(Encoding.ASCII.GetBytes(text));
    }

    /// <summary>
    /// 将字节序列转换为HEX格式的字符串
    /// </summary>
    /// <param name="buffer">字节序列。</param>
    /// <returns>HEX格式字符串。</returns>
    private static string CreateHexString(byte[] buffer)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }

        // For example, the bytes {0x0A, 0xFF} become "0A-FF", then "0AFF", then "0aff".
        return BitConverter.ToString(buffer).Replace("-", string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// 对SourceStream中的数据进行转换，无论是加密还是解密。
    /// </summary>
    public void Transform()
    {
        // Rewinding makes the whole source be read, and truncating drops the output of any earlier
        // call. The destination is left positioned at its end, so callers must rewind it before
        // reading.
        m_SourceStream.Position = 0;
        m_DestinationStream.SetLength(0);
        if (m_Mode == CryptoStreamMode.Read)
        {
            using (CryptoStream cs = new CryptoStream(m_SourceStream, m_CryptoTransform, m_Mode, leaveOpen: true))
            {
                cs.CopyTo(m_DestinationStream);
            }
        }
        else
        {
            // Disposing the CryptoStream flushes the final padded block into the destination,
            // while leaveOpen keeps the destination usable.
            using (CryptoStream cs = new CryptoStream(m_DestinationStream, m_CryptoTransform, m_Mode, leaveOpen: true))
            {
                m_SourceStream.CopyTo(cs);
            }
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing after the first.
        if (!m_DisposedValue)
        {
            if (disposing)
            {
                m_CryptoTransform.Dispose();
                m_DestinationStream.Dispose();
                m_SourceStream.Dispose();
                m_Aes.Dispose();
            }

            m_DisposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
