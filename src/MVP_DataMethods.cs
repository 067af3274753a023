/*
 * Static helpers that turn byte arrays into Deflate or GZip compressed bytes and back, and encrypt
 * or decrypt them with AES using a key and IV fixed in the code. Both compress methods first
 * decode the input as UTF-8 text and write it back through a StreamWriter, so they are meant for
 * text payloads. uncompressData skips the 8-byte header that NetWorkPacket.Serialize writes before
 * the compressed bytes, while uncompressDataZip reads the whole array.
 */
using System.IO;
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.IO.Compression;

public class MVP_DataMethods
{
    public static byte[] compressData(byte[] data)
    {
        // A StreamWriter built on a bare stream writes UTF-8 with no byte-order mark, so the bytes
        // that get compressed start directly with the text.
        StreamWriter writer = new StreamWriter(new MemoryStream());
        writer.Write(System.Text.Encoding.UTF8.GetString(data));
        writer.Flush();
        writer.BaseStream.Position = 0;
        MemoryStream compressedStream = new MemoryStream();
        // The compressed output is only complete once the DeflateStream closes.
        // MemoryStream.ToArray still works after the stream is closed, which is why it can be read
        // afterwards.
        using (DeflateStream compressionStream = new DeflateStream(compressedStream, CompressionMode.Compress))
        {
            writer.BaseStream.CopyTo(compressionStream);
            compressionStream.Close();
        }

        return compressedStream.ToArray();
    }

    public static byte[] uncompressData(byte[] data)
    {
        MemoryStream uncompressedStreamRet = new MemoryStream();
        // Offset 8 skips the 4-byte length and 4-byte type that NetWorkPacket.Serialize writes
        // first. An array shorter than 8 bytes makes this constructor throw.
        using (MemoryStream compressedStream = new MemoryStream(data, 8, data.Length - 8))
        {
            using (DeflateStream compressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
            {
                compressionStream.CopyTo(uncompressedStreamRet);
            }
        }
        uncompressedStreamRet.Position = 0;
        return uncompressedStreamRet.ToArray();
    }

    public static byte[] compressDataZip(byte[] data)
    {
        StreamWriter writer = new StreamWriter(new MemoryStream());
        writer.Write(System.Text.Encoding.UTF8.GetString(data));
        writer.Flush();
        writer.BaseStream.Position = 0;
        MemoryStream compressedStream = new MemoryStream();
        using (GZipStream compressionStream = new GZipStream(compressedStream, CompressionMode.Compress))
        {
            writer.BaseStream.CopyTo(compressionStream);
            compressionStream.Close();
        }

        return compressedStream.ToArray();
    }

    public static byte[] uncompressDataZip(byte[] data)
    {
        MemoryStream uncompressedStreamRet = new MemoryStream();
        // Unlike uncompressData, this reads the whole array, so the input must start directly with
        // the GZip header.
        using (MemoryStream compressedStream = new MemoryStream(data))
        {
            using (GZipStream compressionStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            {
                compressionStream.CopyTo(uncompressedStreamRet);
            }
        }
        uncompressedStreamRet.Position = 0;
        return uncompressedStreamRet.ToArray();
    }

    public static byte[] encryptData(byte[] data)
    {
        // decryptData only reverses this if both methods use the same key and IV. Aes.Create
        // defaults to CBC mode with PKCS7 padding.
        Aes symmetricKey = Aes.Create();
        byte[] encrypted;
        byte[] key = { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
        byte[] iv = { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
        symmetricKey.Key = key;
        symmetricKey.IV = iv;

        string strData = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);

        ICryptoTransform encryptor = symmetricKey.CreateEncryptor(symmetricKey.Key, symmetricKey.IV);
        using (MemoryStream msEncrypt = new MemoryStream())
        {
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                csEncrypt.Write(data, 0, data.Length);
                // FlushFinalBlock writes the padded last block before the buffer is copied out.
                // For example, 20 input bytes pad up to 32 encrypted bytes.
                csEncrypt.FlushFinalBlock();
                encrypted = msEncrypt.ToArray();
            }
        }

        return encrypted;
    }

    public static byte[] decryptData(byte[] data)
    {
        Aes symmetricKey = Aes.Create();
	    byte[] key = { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
        byte[] iv = { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        symmetricKey.Key = key;
        symmetricKey.IV = iv;
        byte[] decrypted;
        ICryptoTransform decryptor = symmetricKey.CreateDecryptor(symmetricKey.Key, symmetricKey.IV);
        using (MemoryStream msEncrypt = new MemoryStream(data))
        {
            using (CryptoStream csDecrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Read))
            {
                MemoryStream msPlain = new MemoryStream();
                // Reading through the CryptoStream decrypts the data and strips the padding. Input
                // whose length is not a multiple of 16, or whose padding does not check out, makes
                // this copy throw a CryptographicException.
                csDecrypt.CopyTo(msPlain);
                decrypted = msPlain.ToArray();
            }
        }

        return decrypted;
    }
}
