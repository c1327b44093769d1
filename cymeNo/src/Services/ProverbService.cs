/*
 * Requests the top-ten proverbs by posting a caller-built Proverb as camel-case JSON to the
 * "Proverb" route with the GetTop10 command.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class ProverbService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "Proverb";

        public ProverbService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Returns the deserialized list, or null when the status is not a success. The raw reply
        /// is left in responseInfo.
        /// </summary>
        public async Task<List<Proverb>> GetTop10(Proverb item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetTop10");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<Proverb>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }
    }
}
