/*
 * Asks the server for the current app version of a platform: a VersionItem carrying only Platform
 * is posted to the GetCurVersion action through RestService, and a successful reply is read back
 * as a VersionItem. The outcome of the last call stays in the public responseInfo field, which
 * each call replaces.
 */
using cymeNo.Models;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    /// <summary>
    /// Client for the published app versions.
    /// </summary>
    public class VersionService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "Version";

        public VersionService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// The newest available version for the platform, e.g. "android". Null means the call
        /// failed.
        /// </summary>
        public async Task<VersionItem> GetCurVersion(string platform)
        {
            // Only Platform is set; its value must match what the server expects, for example
            // "android".
            var item = new VersionItem
            {
                Platform = platform
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetCurVersion");
            if (responseInfo.IsSuccess)
            {
                // The request object is replaced by the server's reply; a JSON null body returns
                // null even though responseInfo reports success.
                item = JsonSerializer.Deserialize<VersionItem>(responseInfo.ContentString, _serializerOptions);
                return item;
            }
            else
                return null;
        }
    }
}
