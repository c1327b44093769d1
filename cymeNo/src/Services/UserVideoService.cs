using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    /// <summary>
    /// Client for the "UserVideo" resource: the practice videos kept on the server.
    /// </summary>
    public class UserVideoService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "UserVideo";

        public UserVideoService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        public async Task<List<UserVideo>> GetUserVideosByUser(string userid)
        {
            return await GetList(new UserVideo { UserId = userid }, "GetUserVideosByUser");
        }

        /// <summary>
        /// A mission's demo video: the one of its teacher's uploaded videos that TeacherVideoId
        /// names, or null when it has none.
        /// </summary>
        public async Task<UserVideo> GetMissionTeacherVideo(Mission mission)
        {
            if (string.IsNullOrEmpty(mission.TeacherVideoId)) return null;
            List<UserVideo> videos = await GetUserVideosByUser(mission.TeacherId);
            return videos?.FirstOrDefault(v => v.Id == mission.TeacherVideoId);
        }

        /// <summary>
        /// The mission id travels in id.
        /// </summary>
        public async Task<List<UserVideo>> GetUserVideosByMission(string missionid)
        {
            return await GetList(new UserVideo { Id = missionid }, "GetUserVideosByMission");
        }

        /// <summary>
        /// The class id travels in id.
        /// </summary>
        public async Task<List<UserVideo>> GetUserVideosByClass(string classid)
        {
            return await GetList(new UserVideo { Id = classid }, "GetUserVideosByClass");
        }

        /// <summary>
        /// Saves the video's record before its files are uploaded. Returns the saved video, or null
        /// on failure.
        /// </summary>
        public async Task<UserVideo> SaveUserVideo(UserVideo item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "SaveUserVideo");
            if (responseInfo.IsSuccess)
            {
                return JsonSerializer.Deserialize<UserVideo>(responseInfo.ContentString, _serializerOptions);
            }
            else
                return null;
        }

        /// <summary>
        /// The reply is not read; responseInfo tells the outcome.
        /// </summary>
        public async Task DeleteUserVideo(UserVideo item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "DeleteUserVideo");
        }

        /// <summary>
        /// Sends the teacher's comment. The reply is not read; responseInfo tells the outcome.
        /// </summary>
        public async Task UpdateUserVideo(UserVideo item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "UpdateUserVideo");
        }

        private async Task<List<UserVideo>> GetList(UserVideo item, string command)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, command);
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<UserVideo>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }
    }
}
