/*
 * Carries an order number out to the server and the order's state back.
 */
namespace cymeNo.Models
{
    /// <summary>
    /// 查询订单：带商户订单号，返回 OrderState（SUCCESS、NOTPAY、CLOSED、PAYERROR）
    /// </summary>
    public class CymeNoQueryOrderRequest
    {
        public string Out_Trade_No { get; set; } //商户订单号
        public string OrderState { get; set; }  //订单状态
    }
}
