/*
 * Requests a list of Tuner items by posting an empty Tuner as camel-case JSON to the "Tuner" route
 * with the GetAllTuners command.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class TunerService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "Tuner";

        public TunerService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        public async Task<List<Tuner>> GetAllTuners()
        {
            // The body carries no filter, only the Tuner's default property values, so the command
            // alone selects what the server returns.
            var item = new Tuner
            {
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetAllTuners");
            // A non-success status gives null, and the raw reply stays in responseInfo.
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<Tuner>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }
    }
}
