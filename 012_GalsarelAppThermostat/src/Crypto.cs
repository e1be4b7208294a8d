/*
 * Derives an AES key from a password and salt with PBKDF2 over SHA-256, then uses it to encrypt a
 * UTF-8 string into bytes or to decrypt such bytes back into the string.
 */
using System;
using HashAlgorithmName = System.Security.Cryptography.HashAlgorithmName;
using System.Text;
using PCLCrypto;
using PCLCrypto.NetFxCrypto;

namespace Galsarel.App.Thermostat
{
    public static class Crypto
    {
        public static byte[] CreateSalt(int lengthInBytes)
        {
            var random = WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
            return random;
        }

        /// <summary>
        /// The defaults give a 32-byte (AES-256) key after 1000 iterations. The same password,
        /// salt, length and iteration count always give the same key, so decryption needs exactly
        /// the salt that was used to encrypt.
        /// </summary>
        public static byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            var bytes = DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes, HashAlgorithmName.SHA256);
            return bytes;
        }


        // AES encrypt String using a pass through PBKDF2
        public static byte[] EncryptAes(string data, string password, byte[] salt)
        {
            var key = CreateDerivedKey(password, salt);
            var encryptKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);
            // The plaintext is UTF-8 encoded before AES-CBC with PKCS7 padding, so the output
            // length is the byte length rounded up to the next 16-byte block.
            return PCLCrypto.WinRTCrypto.CryptographicEngine.Encrypt(encryptKey, Encoding.UTF8.GetBytes(data));
        }

        // AES decrypt Byte[] using a pass through PBKDF2
        public static string DecryptAes(byte[] data, string password, byte[] salt)
        {
            var key = CreateDerivedKey(password, salt);
            var decryptKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);

            //throws exception if wrong password!
            var decryptedMessage = PCLCrypto.WinRTCrypto.CryptographicEngine.Decrypt(decryptKey, data);
            return Encoding.UTF8.GetString(decryptedMessage, 0, decryptedMessage.Length);
        }

    }
}
