/*
 * Encrypts strings to bytes and back with a Rijndael cipher, using a key passed on each call and a
 * shared static initialization vector. Both methods push data through a CryptoStream into a
 * MemoryStream, finalize the last block, rewind, and copy the stream contents into an array.
 * Encrypt encodes the text as UTF-8 first, and Decrypt decodes its result as UTF-8.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace zalnetec.awm.Protocols
{
    public class SimpleAES
    {
        public string Decrypt(byte[] EncryptedValue, byte[] key)
        {
            ICryptoTransform cTransform = new RijndaelManaged().CreateDecryptor(key, Vector);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, cTransform, CryptoStreamMode.Write))
                {
                    cs.Write(EncryptedValue, 0, EncryptedValue.Length);
                    // FlushFinalBlock must run before the stream is read, because it transforms
                    // the last block and handles padding; without it, the final block would still
                    // be buffered inside the transform.
                    cs.FlushFinalBlock();
                    ms.Position = 0;
                    var value = new byte[ms.Length];
                    ms.Read(value, 0, value.Length);

                    return Encoding.UTF8.GetString(value);
                }
            }
        }

        public byte[] Encrypt(string value, byte[] key)
        {
            ICryptoTransform cTransform = new RijndaelManaged().CreateEncryptor(key, Vector);
            var valueBytes = Encoding.UTF8.GetBytes(value);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, cTransform, CryptoStreamMode.Write))
                {
                    cs.Write(valueBytes, 0, valueBytes.Length);
                    // Same as in Decrypt: the padded final block reaches the MemoryStream only
                    // after this call.
                    cs.FlushFinalBlock();
                    ms.Position = 0;
                    var encryptedBytes = new byte[ms.Length];
                    ms.Read(encryptedBytes, 0, encryptedBytes.Length);

                    return encryptedBytes;
                }
            }
        }

        public static byte[] KEY = new byte[32];

        private static byte[] Vector = new byte[16];
    }
}
