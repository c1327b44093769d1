/*
 * Records one VIP card purchase. It holds the buyer, the card type, the payment channel, record
 * and state, the amount in fen, and the membership period from StartTime to EndTime.
 */
using System;

namespace cymeNo.Models
{
    public class UserVipCard
    {
        public string Id { get; set; } //唯一id
        public string UserId { get; set; } //用户id
        public string VipCardId { get; set; }   //vip卡类型id
        public DateTime BuyTime { get; set; }   //购买时间
        public string PayType { get; set; }   //支付类型，wechat
        public string PayId { get; set; } //支付记录id（微信支付业务单号）
        public string PayState { get; set; } //支付状态
        /// <summary>
        /// In fen, so 1990 means 19.90 yuan.
        /// </summary>
        public int Amount { get; set; } //金额 分
        public string Description { get; set; } //描述
        public DateTime StartTime { get; set; } //会员起始时间
        public DateTime EndTime { get; set; }   //会员到期时间
    }
}
