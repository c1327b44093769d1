/*
 * One payment order, sent to create a purchase and sent back with fields the server fills in.
 * Amount uses the same unit as VipCard.Price (for example 1999 for 19.99 yuan). Out_Trade_No is
 * the key later used to query the order.
 */
namespace cymeNo.Models
{
    /// <summary>
    /// 创建订单的请求，也是服务器返回的订单（PayId 是微信的 prepay_id）
    /// </summary>
    public class CymeNoCreateOrderRequest
    {
        public string UserId { get; set; } //用户id
        public string VipCardId { get; set; }   //vip卡类型id
        public DateTime BuyTime { get; set; }   //购买时间
        public string PayType { get; set; }   //支付类型，wechatpay
        public int Amount { get; set; } //金额 分
        public string Description { get; set; } //描述
        public string PayId { get; set; } //预支付id
        public string PayState { get; set; } //支付状态，新订单为""
        public string Out_Trade_No { get; set; } //商户订单号
    }
}
