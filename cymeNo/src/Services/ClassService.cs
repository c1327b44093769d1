/*
 * Wraps the server's Class endpoints. Each method builds or takes a ClassItem, serializes it to
 * camel-case JSON and posts it through a RestService bound to the "Class" type, adding a command
 * for the operation, then deserializes the reply. A non-success HTTP status makes a method return
 * null. The raw ResponseInfo of the most recent call stays in the public responseInfo field, so
 * callers can read the status and body after a null. All methods share that field, so overlapping
 * calls on one instance overwrite each other's response.
 */
using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class ClassService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        /// <summary>
        /// Overwritten by every request. It holds the last call's success flag, status code and
        /// body, including exception text when the request threw.
        /// </summary>
        public ResponseInfo responseInfo;

        private string type = "Class";

        public ClassService()
        {
            // The type becomes the route segment that RestService formats into its base URL, so
            // every command here goes to the Class route.
            restService = new RestService(type);
            // Camel case sends a property such as InviteCode as "inviteCode". The same options are
            // used to read replies, so reply fields bind only when the server also writes them in
            // camel case.
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Sends a ClassItem that carries only the invite code; its other properties go out with
        /// their default values. Returns the class the server finds, or null on a non-success
        /// status.
        /// </summary>
        public async Task<ClassItem> QueryInviteCode(string inviteCode)
        {
            var item = new ClassItem
            {
                InviteCode = inviteCode
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "queryinvitecode");
            if (responseInfo.IsSuccess)
            {
                // A success body that is not valid ClassItem JSON makes Deserialize throw, and
                // that exception reaches the caller.
                item = JsonSerializer.Deserialize<ClassItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
            {
                return null;
            }
        }

        public async Task<List<ClassItem>> GetClassesByTeacher(string teacherid)
        {
            var item = new ClassItem
            {
                TeacherId = teacherid
            };


            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassesByTeacher");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<ClassItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
            {
                return null;
            }
        }


        public async Task<List<ClassItem>> GetClassesByUser(string userid)
        {
            var item = new ClassItem
            {
                TeacherId = userid,
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassesByUser");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<ClassItem>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the server's copy as a new object and leaves the argument unchanged, so values
        /// the server assigns appear only on the result. Returns null on failure.
        /// </summary>
        public async Task<ClassItem> CreateClass(ClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "CreateClass");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<ClassItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }

        public async Task<ClassItem> CloseClass(ClassItem item)
        {
            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "CloseClass");
            if (responseInfo.IsSuccess)
            {
                item = JsonSerializer.Deserialize<ClassItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }
    }
}
