/*
 * Lists, adds and deletes links between a class and a user's video. Each method posts
 * ClassTeacherVideos JSON to the "ClassTeacherVideos" route of RestService with a command for the
 * operation. It returns the deserialized reply, or null when the HTTP status is not a success, and
 * leaves the raw response in responseInfo.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class ClassTeacherVideoService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "ClassTeacherVideos";

        public ClassTeacherVideoService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Only ClassId is filled. The server's list is returned as is, or null on failure.
        /// </summary>
        public async Task<List<ClassTeacherVideos>> GetClassTeacherVideos(string classid)
        {
            var item = new ClassTeacherVideos
            {
                ClassId = classid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassTeacherVideos");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<ClassTeacherVideos>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        public async Task<ClassTeacherVideos> AddClassTeacherVideo(string classid, string uservideoid)
        {
            // The id is generated on the client as a new GUID string, so each call proposes a
            // fresh link, even for a class and video pair that was already added.
            var item = new ClassTeacherVideos
            {
                Id=Guid.NewGuid().ToString(),
                ClassId = classid,
                UserVideoId= uservideoid,
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "AddClassTeacherVideo");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<ClassTeacherVideos>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }

        /// <summary>
        /// Sends only the id of the link to remove. Returns whatever ClassTeacherVideos the server
        /// sends back, or null when the status is not a success.
        /// </summary>
        public async Task<ClassTeacherVideos> DeleteClassTeacherVideo(string id)
        {
            var item = new ClassTeacherVideos
            {
                Id = id
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "DeleteClassTeacherVideo");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<ClassTeacherVideos>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }
    }
}
