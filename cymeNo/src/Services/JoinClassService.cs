/*
 * Handles class membership against the "JoinClass" route: a join request, a review of it, and
 * three lookups by user, teacher or class. Every method takes a JoinClassItem that the caller
 * fills with the relevant keys. It serializes the item in camel case, posts it with its command
 * and deserializes the reply. A non-success status yields null, and the raw reply stays in
 * responseInfo.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
   public class JoinClassService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "JoinClass";

        public JoinClassService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Returns the server's JoinClassItem rather than the argument, so anything the server sets
        /// appears only on the returned object.
        /// </summary>
        public async Task<JoinClassItem> JoinClass(JoinClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            // Command names go into the URL exactly as written. Some commands in this class are
            // lower case and others mixed case.
            responseInfo = await restService.Post(dataJson, "joinclass");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<JoinClassItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same round trip as JoinClass under the ReviewJoinClass command. Which fields carry the
        /// review is left to the caller's item and the server.
        /// </summary>
        public async Task<JoinClassItem> ReviewJoinClass(JoinClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "ReviewJoinClass");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<JoinClassItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }


        /// <summary>
        /// The three list lookups differ only in their command. The caller chooses which keys on
        /// item to fill, and the whole item is serialized, unset properties included.
        /// </summary>
        public async Task<List<JoinClassItem>> GetJoinClassesByUser(JoinClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "getjoinclassesbyuser");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<JoinClassItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
            {
                return null;
            }
        }

        public async Task<List<JoinClassItem>> GetJoinClassesByTeacher(JoinClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "getjoinclassesbyteacher");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<JoinClassItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
            {
                return null;
            }
        }

        public async Task<List<JoinClassItem>> GetJoinClassesByClass(JoinClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "getjoinclassesbyclass");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<JoinClassItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
            {
                return null;
            }

        }
    }
}
