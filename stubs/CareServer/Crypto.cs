// Stand-in for the app's care server (which can't be had): the app's encryption (App.xaml.cs Encrypt/Decrypt).
// AES-256-ECB, no padding, key = UTF-8 bytes of the app's 32-character key string; texts travel as UPPERCASE hex.
using System.Security.Cryptography;
using System.Text;

namespace CareServer;

public static class Crypto
{
    static readonly byte[] Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY_");

    // Reply text: UTF-8 bytes zero-padded to a multiple of 16 (at least one block), encrypted, hex.
    public static string Encrypt(string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        Array.Resize(ref data, Math.Max(16, (data.Length + 15) / 16 * 16));
        using Aes aes = Aes.Create();
        aes.Key = Key;
        return Convert.ToHexString(aes.EncryptEcb(data, PaddingMode.None));
    }

    // Request argument E(x): hex -> decrypt -> strip the trailing NULs the app pads with -> Latin-1
    // (the app sends one byte per character).
    public static string Decrypt(string hex)
    {
        if (hex == "")
        {
            return "";
        }
        byte[] data = DecryptBytes(hex);
        int length = data.Length;
        while (length > 0 && data[length - 1] == 0)
        {
            length--;
        }
        return Encoding.Latin1.GetString(data, 0, length);
    }

    // The bytes of an encrypted hex text, NULs and all.
    public static byte[] DecryptBytes(string hex)
    {
        using Aes aes = Aes.Create();
        aes.Key = Key;
        return aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.None);
    }
}
