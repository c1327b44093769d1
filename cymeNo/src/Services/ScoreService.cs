/*
 * Loads the score list with a GET on the "Score" route. Returns an empty list when the request
 * fails or the body is empty.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    class ScoreService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;

        private string type = "Score";

        public ScoreService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        public async Task<List<Score>> GetAllAsync()
        {
            List<Score> list = new List<Score>();

            // The fixed parameter "abc" becomes the second URL segment. GetDataAsync gives "" on
            // any failure, which keeps the empty list.
            var strData = await restService.GetDataAsync("abc");

            if (strData != "")
            {
                list = JsonSerializer.Deserialize<List<Score>>(strData, _serializerOptions);
            }
            return list;
        }
    }
}
