/*
 * Reads a user's private-score entries with a GET on the "PrivateScore" route and toggles one
 * score's privacy with a POST. When the server accepts a change, it broadcasts "PrivateChange"
 * through MessagingCenter so listeners can reload.
 */
using Microsoft.Maui.Controls;
using cymeNo.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    class PrivateScoreService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "PrivateScore";

        public PrivateScoreService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        public async Task<List<PrivateScore>> GetAllAsync(string userid)
        {
            List<PrivateScore> list = new List<PrivateScore>();

            // The user id becomes the second URL segment. GetDataAsync returns an empty string on
            // failure, so the empty list is returned.
            var strData = await restService.GetDataAsync(userid);

            if (strData != "")
            {
                list = JsonSerializer.Deserialize<List<PrivateScore>>(strData, _serializerOptions);
            }
            return list;
        }

        /// <summary>
        /// The isprivate flag picks the addprivate or deleteprivate command. Because the method is
        /// async void, it cannot be awaited. Completion is seen only through the PrivateChange
        /// message, which is not sent on failure.
        /// </summary>
        public async void SetPrivate(string userid, string scoreid, bool isprivate)
        {
            var item = new PrivateScore
            {
                UserId = userid,
                ScoreId = scoreid,
                PrivateTime = DateTime.Now
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            string cmd = "";
            if (isprivate)
                cmd = "addprivate";
            else
                cmd = "deleteprivate";

            responseInfo = await restService.Post(dataJson, cmd);

            if (responseInfo.IsSuccess)
            {
                MessagingCenter.Send<PrivateScoreService>(this, "PrivateChange");
            }
        }
    }
}
