// Stand-in for the PCLCrypto package (not served): the members the app calls, handing on to
// System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm { Sha1, Sha256 }
    public enum SymmetricAlgorithm { AesCbcPkcs7 }

    public interface IHashAlgorithmProvider { byte[] HashData(byte[] data); }
    public interface IHashAlgorithmProviderFactory { IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm); }
    public interface ICryptographicBuffer { byte[] GenerateRandom(int length); }
    public interface ICryptographicKey { }
    public interface ISymmetricKeyAlgorithmProvider { ICryptographicKey CreateSymmetricKey(byte[] keyMaterial); }
    public interface ISymmetricKeyAlgorithmProviderFactory { ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm); }
    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public static class WinRTCrypto
    {
        public static IHashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashFactory();
        public static ICryptographicBuffer CryptographicBuffer { get; } = new Buffer();
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricFactory();
        public static ICryptographicEngine CryptographicEngine { get; } = new Engine();

        class HashFactory : IHashAlgorithmProviderFactory
        {
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new Hash(algorithm);
        }

        class Hash : IHashAlgorithmProvider
        {
            readonly HashAlgorithm algorithm;
            public Hash(HashAlgorithm algorithm) { this.algorithm = algorithm; }
            /// <summary>
            /// Any value other than Sha1 hashes with SHA-256 here, while the package also offers
            /// other algorithms, such as Md5 and Sha512, and hashes with the one asked for.
            /// </summary>
            public byte[] HashData(byte[] data) => algorithm == HashAlgorithm.Sha1 ? SHA1.HashData(data) : SHA256.HashData(data);
        }

        class Buffer : ICryptographicBuffer
        {
            public byte[] GenerateRandom(int length) => RandomNumberGenerator.GetBytes(length);
        }

        class Key : ICryptographicKey
        {
            public byte[] Material;
        }

        class SymmetricFactory : ISymmetricKeyAlgorithmProviderFactory, ISymmetricKeyAlgorithmProvider
        {
            /// <summary>
            /// The algorithm argument is ignored, so every key made here is used for AES-CBC with
            /// PKCS7 padding, whereas the package opens the algorithm that is named.
            /// </summary>
            public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => this;
            public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new Key { Material = keyMaterial };
        }

        class Engine : ICryptographicEngine
        {
            // AES-CBC with PKCS7 padding; no IV means an IV of zeros.
            static Aes Create(ICryptographicKey key)
            {
                var aes = Aes.Create();
                aes.Key = ((Key)key).Material;
                return aes;
            }

            public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
            {
                using var aes = Create(key);
                return aes.EncryptCbc(data, iv ?? new byte[16], PaddingMode.PKCS7);
            }

            public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
            {
                using var aes = Create(key);
                return aes.DecryptCbc(data, iv ?? new byte[16], PaddingMode.PKCS7);
            }
        }
    }
}

namespace PCLCrypto.NetFxCrypto
{
    public static class DeriveBytes
    {
        // PBKDF2 (RFC 2898).
        public static byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes, HashAlgorithmName hashAlgorithm)
            => Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, hashAlgorithm, countBytes);

        public static byte[] GetBytes(string password, string salt, int iterations, int countBytes, HashAlgorithmName hashAlgorithm)
            => GetBytes(password, System.Text.Encoding.UTF8.GetBytes(salt), iterations, countBytes, hashAlgorithm);
    }
}
