/*
 * Implements IEncryption with BouncyCastle AES. The constructor derives one key from the password
 * and salt fields. Each Encrypt or Decrypt call then builds a new BCEngine from that key, the
 * UTF-8 bytes of the iv field and PKCS7 padding. EncryptString and DecryptString wrap the byte
 * methods, turning UTF-8 text into Base64 ciphertext and back, so a string can only be decrypted
 * by an instance with the same password, salt and iv fields.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace App3.Domain
{
    public class BCEncryption : IEncryption
    {
        private Encoding _encoding;
        private IBlockCipherPadding _padding;
        private byte[] _key;
        private string _password = "PASSWORD_PLACEHOLDER";
        private string iv = "IV_PLACEHOLDER16";
        private string _salt = "SALT_PLACEHOLDER";
        public BCEncryption()
        {
            // PBKDF2 runs with 65536 iterations once per instance, and taking 16 bytes gives a
            // 128-bit AES key.
            var key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(_password), Encoding.UTF8.GetBytes(_salt), 65536);
            _key = key.GetBytes(16);

            _encoding = Encoding.ASCII;
            _padding = new Pkcs7Padding();
        }

        public byte[] Decrypt(byte[] encrypted)
        {
            // Decipher encrypted data
            BCEngine engine = new BCEngine(new AesEngine(), this._encoding, this._padding);
            return engine.Decrypt(encrypted, _key, Encoding.UTF8.GetBytes(iv));
        }

        public byte[] Encrypt(byte[] raw)
        {
            //encrypt the bytes with BouncyCastle
            BCEngine engine = new BCEngine(new AesEngine(), this._encoding, this._padding);
            return engine.Encrypt(raw, _key, Encoding.UTF8.GetBytes(iv));
        }

        public string EncryptString(string raw)
        {
            byte[] toEncrypt = Encoding.UTF8.GetBytes(raw);
            return Convert.ToBase64String(Encrypt(toEncrypt));
        }

        public string DecryptString(string encrypted)
        {
            // Input that is not valid Base64 throws FormatException here, before any decryption is
            // attempted.
            byte[] _encrypted = Convert.FromBase64String(encrypted);
            byte[] decrypted = Decrypt(_encrypted);
            return Encoding.UTF8.GetString(decrypted);
        }
    }
}
