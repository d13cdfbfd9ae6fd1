/*
 * Encrypts and decrypts strings and byte arrays with AES in CBC mode with PKCS7 padding, using
 * Base64 for the string forms. The key is derived from fixed password and salt constants, and the
 * IV is a fixed constant. The encryptor and the decryptor are each built once and then shared
 * statically by every instance.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace App3
{
    public class Encryption : IEncryption
    {
        private const string CryptKeyPassword = "YOUR_CRYPT_PASSWORD";
        private const string CryptSaltNaCl = "YOUR_SALT";
        private const string CryptIV = "YOUR_IV_16_CHARS";

        /// <summary>
        /// Built lazily on the first Encrypt or Decrypt call and reused on later calls.
        /// </summary>
        private static ICryptoTransform encryptor = null;
        private static ICryptoTransform decryptor = null;

        public string EncryptString(string raw)
        {
            byte[] rawbytes = Encoding.UTF8.GetBytes(raw);
            return Convert.ToBase64String(Encrypt(rawbytes));
        }

        public string DecryptString(string encrypted)
        {
            // Input must be valid Base64, such as the output of EncryptString, or
            // Convert.FromBase64String throws.
            byte[] encryptedbytes = (Convert.FromBase64String(encrypted));
            return Encoding.UTF8.GetString(Decrypt(encryptedbytes));
        }

        public byte[] Encrypt(byte[] raw)
        {
            using (AesManaged csp = new AesManaged())
            {
                if (encryptor == null)
                    encryptor = GetCryptoTransform(csp, true);

                var res = encryptor.TransformFinalBlock(raw, 0, raw.Length);
                return res;
            }
        }

        public byte[] Decrypt(byte[] encrypted)
        {
            using (AesManaged csp = new AesManaged())
            {
                if (decryptor == null)
                    decryptor = GetCryptoTransform(csp, false);

                var res = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);

                return res;
            }
        }

        public ICryptoTransform GetCryptoTransform(Aes csp, bool encrypting)
        {
            csp.Mode = CipherMode.CBC;
            csp.Padding = PaddingMode.PKCS7;

            var Password = CryptKeyPassword;
            var Salt = CryptSaltNaCl;
            var IVstring = CryptIV;

            // PBKDF2 with 65536 iterations; taking 16 bytes gives a 128-bit AES key.
            var spec = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(Password), Encoding.UTF8.GetBytes(Salt), 65536);
            var secretKey = spec.GetBytes(16);

            // AES needs a 16-byte IV, so the constant must encode to exactly 16 UTF-8 bytes.
            csp.IV = Encoding.UTF8.GetBytes(IVstring);
            csp.Key = secretKey;

            if (encrypting)
            {
                return csp.CreateEncryptor();
            }
            return csp.CreateDecryptor();
        }
    }
}
