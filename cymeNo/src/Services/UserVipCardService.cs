/*
 * Wraps the UserVipCard actions of RestService: each call serializes a UserVipCard to camel-case
 * JSON, posts it under an action name, and stores the reply in responseInfo. Callers check
 * responseInfo after awaiting to tell success from failure. The field is overwritten by every
 * call, so two calls in flight on one instance share it.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    /// <summary>
    /// Client for a user's VIP card purchases.
    /// </summary>
    public class UserVipCardService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        /// <summary>
        /// Public so callers can read the last call's status; it is replaced on every request.
        /// </summary>
        public ResponseInfo responseInfo;

        /// <summary>
        /// Passed to RestService, which decides how this name and the action names are used in the
        /// request.
        /// </summary>
        private string type = "UserVipCard";

        public UserVipCardService()
        {
            restService = new RestService(type);
            // camelCase names are used both when writing requests and when reading replies;
            // WriteIndented only adds whitespace.
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// The user's purchases. Null means the call failed.
        /// </summary>
        public async Task<List<UserVipCard>> GetUserVipCards(string userid)
        {
            // Only UserId is set; all other properties are still serialized with their default
            // values.
            var item = new UserVipCard
            {
                UserId = userid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserVipCards");
            if (responseInfo.IsSuccess)
            {
                // A JSON null body gives a null list here even on success, and malformed JSON
                // throws to the caller instead of returning null.
                var list = JsonSerializer.Deserialize<List<UserVipCard>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// The reply is not read; responseInfo tells the outcome.
        /// </summary>
        public async Task AddUserVipCard(UserVipCard item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            // Nothing is returned, so callers must check responseInfo.IsSuccess to learn whether
            // the card was added.
            responseInfo = await restService.Post(dataJson, "AddUserVipCard");
        }
    }
}
