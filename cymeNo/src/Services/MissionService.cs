/*
 * Fetches, creates and closes missions through the "Mission" route of RestService. The lookups
 * build a Mission that carries only the key they filter on, while create and close post the
 * caller's Mission whole. Every reply is deserialized with the same camel-case options. A
 * non-success status gives null, and the raw reply is kept in responseInfo.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class MissionService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "Mission";

        public MissionService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// The class id travels in the Mission's Id property, so the JSON carries it under "id" and
        /// the server reads it from there.
        /// </summary>
        public async Task<List<Mission>> GetMissionsByClass(string classid)
        {
            var item = new Mission
            {
                Id= classid
            };
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetMissionsByClass");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<Mission>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Filters by TeacherId alone. Returns the server's list, or null on a non-success status.
        /// </summary>
        public async Task<List<Mission>> GetMissionsByTeacher(string teacherid)
        {
            var item = new Mission
            {
                TeacherId = teacherid,
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetMissionsByTeacher");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<Mission>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// The user id is sent in the Id property, the same way GetMissionsByClass sends its class
        /// id.
        /// </summary>
        public async Task<List<Mission>> GetUserMissions(string userid)
        {
            var item = new Mission
            {
                Id=userid,
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserMissions");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<Mission>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns a new Mission built from the reply, not the argument, so values the server
        /// assigns appear only on the result.
        /// </summary>
        public async Task<Mission> CreateMission(Mission item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "CreateMission");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<Mission>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }

        /// <summary>
        /// Posts the whole mission under the CloseMission command. Returns null when the status is
        /// not a success.
        /// </summary>
        public async Task<Mission> CloseMission(Mission item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "CloseMission");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<Mission>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }
    }
}
