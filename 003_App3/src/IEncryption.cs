/*
 * Contract for encrypting and decrypting data, both as strings and as byte arrays.
 */
namespace App3
{
    public interface IEncryption
    {

        string EncryptString(string raw);
        string DecryptString(string encrypted);
        byte[] Encrypt(byte[] raw);
        byte[] Decrypt(byte[] encrypted);
    }
}
