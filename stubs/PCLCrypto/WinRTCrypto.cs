// Stand-in for the PCLCrypto package, which no registry here serves. Only the members that
// Care_Logger/App.xaml.cs calls, doing real AES through System.Security.Cryptography.
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesEcb,
    }

    public static class WinRTCrypto
    {
        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();
        public static SymmetricKeyAlgorithmProvider SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProvider();
        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    public class CryptographicBuffer
    {
        public byte[] CreateFromByteArray(byte[] value) => (byte[])value.Clone();

        public void CopyToByteArray(byte[] buffer, out byte[] value) => value = (byte[])buffer.Clone();

        public byte[] ConvertStringToBinary(string value, Encoding encoding) => encoding.GetBytes(value);

        public string ConvertBinaryToString(Encoding encoding, byte[] buffer) => encoding.GetString(buffer);
    }

    public class SymmetricKeyAlgorithmProvider
    {
        /// <summary>
        /// The algorithm argument is ignored: every provider this stub returns does AES in ECB mode
        /// without padding, whereas PCLCrypto opens the algorithm that is named.
        /// </summary>
        public SymmetricAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new SymmetricAlgorithmProvider();
    }

    /// <summary>AES in ECB mode without padding: the data must be whole 16-byte blocks.</summary>
    public class SymmetricAlgorithmProvider
    {
        public CryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new CryptographicKey(keyMaterial);
    }

    public class CryptographicKey
    {
        internal CryptographicKey(byte[] key)
        {
            Key = (byte[])key.Clone();
        }

        internal byte[] Key { get; }

        internal byte[] Transform(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }

    public class CryptographicEngine
    {
        public byte[] Encrypt(CryptographicKey key, byte[] data) => key.Transform(data, true);

        public byte[] Decrypt(CryptographicKey key, byte[] data) => key.Transform(data, false);
    }
}
