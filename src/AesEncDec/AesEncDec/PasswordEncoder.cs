/*
 * Decrypts base64 settings values with a fixed AES-128 key and IV in CBC mode with PKCS7 padding.
 * Malformed base64 or a failed decryption returns the literal "error" instead of throwing. Callers
 * compare the result against that string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace connOrca
{
    public class PasswordEncoder
    {
        private const string AesIV = @"YOUR_AES_IV_16CH";
        private const string AesKey = @"YOUR_AES_KEY_16C";


        private PasswordEncoder()
        {
        }

        public static string Decrypt(string text)
        {
            AesCryptoServiceProvider rijndael = new AesCryptoServiceProvider();
            rijndael.BlockSize = 128;
            rijndael.KeySize = 128;
            rijndael.IV = Encoding.UTF8.GetBytes(AesIV);
            // Key and IV are assigned before the try, so only base64 and decryption failures are
            // turned into "error".
            rijndael.Key = Encoding.UTF8.GetBytes(AesKey);
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.PKCS7;

            try
            {
                byte[] encrypted = Convert.FromBase64String(text);
                using (var decryptor = rijndael.CreateDecryptor())
                {
                    var data = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                    // The plaintext bytes are read as UTF-16 (Encoding.Unicode), so stored values
                    // must have been encrypted from UTF-16 bytes.
                    return Encoding.Unicode.GetString(data);
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return "error";//暗号化されていない値
            }
        }

    }
}
