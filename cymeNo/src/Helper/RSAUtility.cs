using System;
using System.Security.Cryptography;
using System.Text;

namespace cymeNo.Helper
{
    public static class RSAUtility
    {
        /// <summary>
        /// Signs the UTF-8 message with SHA256withRSA (PKCS#1 v1.5 padding) and returns the
        /// signature in base64, as WeChat Pay APIv3 asks. The key is a PKCS#8 private key, either
        /// PEM ("-----BEGIN PRIVATE KEY-----") or its bare base64 body. With no key configured
        /// (empty) nothing is signed and "" is returned, which WeChat refuses.
        /// </summary>
        public static string SignWithSHA256(string privateKey, string message)
        {
            if (string.IsNullOrWhiteSpace(privateKey))
                return "";
            using RSA rsa = RSA.Create();
            if (privateKey.Contains("-----BEGIN"))
            {
                rsa.ImportFromPem(privateKey);
            }
            else
            {
                rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
            }
            byte[] signature = rsa.SignData(Encoding.UTF8.GetBytes(message), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }
    }
}
