/*
 * Maps consent to the two agreements as a SQLite table row, keyed by the string Id.
 */
using SQLite;

namespace cymeNo.Models
{
    /// <summary>
    /// 用户协议和隐私协议的同意状态（本地SQLite表，只保留一行）
    /// </summary>
    public class Agreement
    {
        [PrimaryKey]
        public string Id { get; set; }
        public bool UserAgreement { get; set; }    //同意用户协议
        public bool PrivateAgreement { get; set; } //同意隐私协议
    }
}
