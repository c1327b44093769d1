/*
 * Uploads RecordItem entries and queries them on the "RecordItem" route, and keeps uploaded items
 * in a local SQLite database. SaveDataAsync uses RestService's PUT-or-POST save path; only on an
 * "OK" result does it flag the item as uploaded and store it locally. The query methods post a
 * RecordItem carrying their filter keys with a command, then read a list or a single record from
 * the reply. Failed queries return null and leave the raw reply in responseInfo, which every query
 * overwrites.
 */
using cymeNo.Data;
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class RecordItemService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        /// <summary>
        /// Created for each service instance. Only SaveDataAsync writes through it.
        /// </summary>
        private SqliteDatabase sqliteDatabase;

        public ResponseInfo responseInfo;

        private string type = "RecordItem";

        public RecordItemService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            sqliteDatabase = new SqliteDatabase();
        }

        /// <summary>
        /// The JSON is built before IsUploaded is set, so the server receives the flag as it was. A
        /// non-empty Id sends a PUT with Id as the second URL segment, while an empty or null Id
        /// sends a POST to the bare route. Any other result, such as an error body or exception
        /// message, leaves the item unflagged and the local database untouched. The method returns
        /// void, so callers see neither outcome.
        /// </summary>
        public async void SaveDataAsync(RecordItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            string responseString = await restService.SaveDataAsync(dataJson, item.Id);
            if (responseString == "OK")
            {
                // Set only after the server answered with a success status, so a locally stored
                // record with this flag was accepted by the server.
                item.IsUploaded = true;

                await sqliteDatabase.SaveRecordItemAsync(item);
            }
        }

        /// <summary>
        /// The caller fills the keys the server filters on. The whole item is sent, unset
        /// properties included.
        /// </summary>
        public async Task<List<RecordItem>> GetClassMissionUserRecords(RecordItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassMissionUserRecords");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        public async Task<List<RecordItem>> GetClassTodayRecords(RecordItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassTodayRecords");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// The type argument travels in MeasureDone, so ("u1", "x") sends userId "u1" and
        /// measureDone "x". The parameter hides the class's type field inside this method; the
        /// route was already fixed in the constructor.
        /// </summary>
        public async Task<List<RecordItem>> GetUserRecords(string userid, string type)
        {
            var item = new RecordItem
            {
                UserId = userid,
                MeasureDone = type
            };
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserRecords");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// The class id travels in the record's Id property, alongside the measure filter in
        /// MeasureDone.
        /// </summary>
        public async Task<List<RecordItem>> GetClassUsersRecords(string classid, string type)
        {
            var item = new RecordItem
            {
                Id = classid,
                MeasureDone = type
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassUsersRecords");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        public async Task<List<RecordItem>> GetUserMissionsRecords(string userid)
        {
            var item = new RecordItem
            {
                UserId = userid
            };
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserMissionsRecords");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Filters on both the user id and the mission id, whereas GetUserMissionsRecords sends
        /// only the user id.
        /// </summary>
        public async Task<List<RecordItem>> GetUserMissionRecords(string userid, string missionid)
        {
            var item = new RecordItem
            {
                UserId = userid,
                MissionId = missionid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserMissionRecords");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns one record built from the reply, or null on a non-success status.
        /// </summary>
        public async Task<RecordItem> GetUserRecordById(string recordid)
        {
            var item = new RecordItem
            {
                Id = recordid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserRecordById");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<RecordItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }

        /// <summary>
        /// Sends the class id in Id and reads the reply as a list of RecordItem.
        /// </summary>
        public async Task<List<RecordItem>> GetClassUsersStars(string classid)
        {
            var item = new RecordItem
            {
                Id = classid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassUsersStars");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<RecordItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Unlike GetClassUsersStars, this reads a single RecordItem from the reply, so a JSON
        /// array body would make Deserialize throw.
        /// </summary>
        public async Task<RecordItem> GetUserStars(string userid)
        {
            var item = new RecordItem
            {
                UserId = userid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetUserStars");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<RecordItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }
    }
}
