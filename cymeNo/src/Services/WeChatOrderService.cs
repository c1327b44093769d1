using cymeNo.Models;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    /// <summary>
    /// Client for WeChat Pay orders, posted to WebApiConstants.WeChatUrl. The caller reads the
    /// order (CymeNoCreateOrderRequest) or its state (CymeNoQueryOrderRequest) from ContentString.
    /// </summary>
    public class WeChatOrderService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;

        private string type = "WeChatOrder";

        public WeChatOrderService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Creates an order for a VIP card; amount is in fen.
        /// </summary>
        public async Task<ResponseInfo> CreateOrder(string userid, string vipcardid, string paytype, int amount, string description)
        {
            var item = new CymeNoCreateOrderRequest
            {
                UserId = userid,
                VipCardId = vipcardid,
                BuyTime = DateTime.Now,
                PayType = paytype,
                Amount = amount,
                Description = description
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            return await restService.WeChatPost(dataJson, "CreateOrder");
        }

        /// <summary>
        /// Asks for the state of the order with this merchant order number.
        /// </summary>
        public async Task<ResponseInfo> QueryOrder(string outtradeno)
        {
            var item = new CymeNoQueryOrderRequest
            {
                Out_Trade_No = outtradeno
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            return await restService.WeChatPost(dataJson, "QueryOrder");
        }
    }
}
