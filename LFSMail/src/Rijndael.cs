/*
 * Encrypts a string into Base64 text and decrypts it back using the Rijndael cipher in CBC mode.
 * The key is derived with PasswordDeriveBytes from a pass phrase, a salt, a hash algorithm name
 * and an iteration count. Encrypt and Decrypt derive the key and IV in the same way. Text
 * therefore round-trips only when both calls receive identical passPhrase, saltValue,
 * hashAlgorithm, passwordIterations, initVector and keySize. Both methods are static and keep no
 * state between calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace LFSMail
{
    public class Rijndael
    {
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // initVector's ASCII bytes become the IV, which must equal the block size: 16 bytes
            // for RijndaelManaged's default 128-bit block, so initVector needs 16 characters.
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);

            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);


            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);


            // keySize is in bits, so 256 gives 32 key bytes; Rijndael accepts keys of 16, 24 or 32
            // bytes.
            byte[] KeyBytes = password.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();

            symmetricKey.Mode = CipherMode.CBC;


            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(KeyBytes, initVectorBytes);

            MemoryStream memoryStream = new MemoryStream();

            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Emits the last block with its padding; without this call the tail of the ciphertext
            // would be lost. With the default PKCS7 padding, 13 plaintext bytes become 16
            // ciphertext bytes, which Base64 turns into 24 characters.
            cryptoStream.FlushFinalBlock();



            byte[] cipherTextBytes = memoryStream.ToArray();

            memoryStream.Close();

            cryptoStream.Close();



            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {

            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);

            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Throws FormatException when cipherText is not valid Base64.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);


            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            byte[] KeyBytes = password.GetBytes(keySize / 8);


            RijndaelManaged symmetricKey = new RijndaelManaged();

            symmetricKey.Mode = CipherMode.CBC;


            // Key and IV must match those Encrypt used; otherwise reading can throw a
            // CryptographicException at the padding check or return garbled text.
            ICryptoTransform Decryptor = symmetricKey.CreateDecryptor(KeyBytes, initVectorBytes);

            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);


            // Plaintext is never longer than its ciphertext, so this buffer is big enough. Reads
            // until the stream ends, as one Read may return only part; only the first
            // DecryptedByteCount bytes are decoded.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            int DecryptedByteCount = 0, ReadCount;
            while ((ReadCount = cryptoStream.Read(plainTextBytes, DecryptedByteCount, plainTextBytes.Length - DecryptedByteCount)) > 0)
                DecryptedByteCount += ReadCount;



            memoryStream.Close();

            cryptoStream.Close();

            return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, DecryptedByteCount);
        }
    }

}
