/*
 * Encrypts and decrypts byte arrays with AES in CBC mode, using the padding scheme given to the
 * constructor. Encrypt and Decrypt both call one private method that builds a cipher, sets it up
 * with the key and IV, and processes all the input in one pass.
 */
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace App3.Domain
{
    public class BCEngine
    {
        private readonly Encoding _encoding;
        private readonly IBlockCipher _blockCipher;
        private PaddedBufferedBlockCipher _cipher;
        private IBlockCipherPadding _padding;


        public BCEngine(IBlockCipher blockCipher, Encoding encoding
     , IBlockCipherPadding padding)
        {
            _blockCipher = blockCipher;
            _encoding = encoding;
            _padding = padding;
        }

        public byte[] Encrypt(byte[] plain, byte[] key, byte[] iv)
        {
            return BouncyCastleCrypto(true, plain, key, iv);
        }

        public byte[] Decrypt(byte[] cipher, byte[] key, byte[] iv)
        {
            return BouncyCastleCrypto(false, cipher, key, iv);
        }

        private byte[] BouncyCastleCrypto(bool forEncrypt, byte[] input, byte[] key, byte[] iv)
        {
            try
            {
                // A new cipher is built on every call, so no state carries over from one call to
                // the next.
                _cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher
            (new AesEngine()), _padding);
                // AES needs a key of 16, 24 or 32 bytes, and CBC needs a 16-byte IV.
                ICipherParameters parameters
              = new ParametersWithIV(new KeyParameter(key), iv);

                _cipher.Reset();
                _cipher.Init(forEncrypt, parameters);
                return _cipher.DoFinal(input);
            }
            catch (CryptoException ex)
            {
                throw new CryptoException(ex.Message);
            }
        }
    }
}
