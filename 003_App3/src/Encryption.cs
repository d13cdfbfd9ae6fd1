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

        private static ICryptoTransform e = null;
        private static ICryptoTransform d = null;

        public string EncryptString(string raw)
        {
            byte[] rawbytes = Encoding.UTF8.GetBytes(raw);
            var val = Convert.ToBase64String(Encrypt(rawbytes));
            return val;
        }

        public string DecryptString(string encrypted)
        {
            byte[] encryptedbytes = (Convert.FromBase64String(encrypted));
            var val = Encoding.UTF8.GetString(Decrypt(encryptedbytes));
            return val;
        }

        public byte[] Encrypt(byte[] raw)
        {
            using (AesManaged csp = new AesManaged())
            {
                if (e == null)
                    e = GetCryptoTransform(csp, true);

                var res = e.TransformFinalBlock(raw, 0, raw.Length);
                return res;
            }
        }

        public byte[] Decrypt(byte[] encrypted)
        {
            using (AesManaged csp = new AesManaged())
            {
                if (d == null)
                    d = GetCryptoTransform(csp, false);

                var res = d.TransformFinalBlock(encrypted, 0, encrypted.Length);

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

            var spec = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(Password), Encoding.UTF8.GetBytes(Salt), 65536);
            var secretKey = spec.GetBytes(16);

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
