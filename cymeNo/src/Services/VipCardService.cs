/*
 * Loads the VIP card catalogue by posting a card with default values to the VipCard GetVipCards
 * action through RestService. A successful reply is read as a list of VipCard, and failure returns
 * null. The outcome of the last call also stays in responseInfo, which each call replaces.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    /// <summary>
    /// Client for the VIP card catalogue.
    /// </summary>
    public class VipCardService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "VipCard";

        public VipCardService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Posts an empty card, since the action takes no filter. Null means the call failed.
        /// </summary>
        public async Task<List<VipCard>> GetVipCards()
        {
            // System.Text.Json also writes the public get-only properties (sPrice, sCanBuy,
            // FullPathImageUrl) into this body.
            var item = new VipCard
            {
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetVipCards");
            if (responseInfo.IsSuccess)
            {
                // On reading, get-only properties are skipped, and BuyedTimes stays 0 unless the
                // reply includes it.
                var list = JsonSerializer.Deserialize<List<VipCard>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }
    }
}
