using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Encryption
{
    /// <summary>
    /// The text of the key stored as Resources/name.
    /// </summary>
    public static string GetKeyString(string name)
    {
        return Resources.Load<TextAsset>(name).text;
    }

    /// <summary>
    /// RSA with PKCS#1 v1.5 padding over the UTF-8 message, in blocks that fit the key; the
    /// ciphertext blocks are joined and returned as Base64.
    /// </summary>
    public static string GenerateEncrypedMessage(string message, string publicKey)
    {
        using (RSA rsa = RSA.Create())
        {
            rsa.FromXmlString(publicKey);
            byte[] data = Encoding.UTF8.GetBytes(message);
            int blockSize = rsa.KeySize / 8 - 11;
            MemoryStream encrypted = new MemoryStream();

            for (int offset = 0; offset < data.Length; offset += blockSize)
            {
                byte[] block = new byte[Math.Min(blockSize, data.Length - offset)];
                Array.Copy(data, offset, block, 0, block.Length);
                encrypted.Write(rsa.Encrypt(block, RSAEncryptionPadding.Pkcs1));
            }

            return Convert.ToBase64String(encrypted.ToArray());
        }
    }
}
