using System;
using System.Security.Cryptography;
using System.Text;
using Talvitec.Common;

namespace Talvitec.Services
{
    /// <summary>
    /// Base of the API services: the server address, the request key and the request encryption.
    /// </summary>
    public class BaseServices
    {
        /// <summary>
        /// Base address of the ASMX methods (ends with "/").
        /// </summary>
        public string Url { get; } = Constants.BaseAPIUrl;

        /// <summary>
        /// Key of the encrypted "splainText" field.
        /// </summary>
        public string ApiKey { get; } = Constants.EncryptionKey;

        /// <summary>
        /// Encrypts a request: Triple DES, key = MD5 of the UTF-8 key string (16 bytes), ECB mode,
        /// PKCS7 padding, UTF-8 plain text; the result is Base64.
        /// </summary>
        public string Encrypt(string plainText, string key)
        {
            using (var md5 = MD5.Create())
            using (var tripleDes = TripleDES.Create())
            {
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;
                var plain = Encoding.UTF8.GetBytes(plainText);
                using (var encryptor = tripleDes.CreateEncryptor())
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
