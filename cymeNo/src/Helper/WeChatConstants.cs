namespace cymeNo.Helper
{
    /// <summary>
    /// The merchant's WeChat Pay settings. These are placeholders: no app id, merchant id or key
    /// is shipped, so nothing can be paid with them.
    /// </summary>
    public static class WeChatConstants
    {
        public static string WeChatAppId = "YOUR_WECHAT_APP_ID";
        public static string WeChatMerchantId = "YOUR_WECHAT_MERCHANT_ID";
        /// <summary>
        /// The merchant's RSA private key (PKCS#8, PEM or base64) for signing pay requests. Empty:
        /// no key is configured.
        /// </summary>
        public static string CertificatePrivateKey = "";
    }
}
