using cymeNo.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    /// <summary>
    /// 用户服务的返回值：请求结果和服务器返回的用户（只有登录成功时有）
    /// </summary>
    public class UserResponse
    {
        public ResponseInfo responseInfo;
        public User user;
    }

    /// <summary>
    /// Client for the "User" resource: login, register, profile changes and class members.
    /// </summary>
    public class UserService
    {
        private RestService restService;
        private JsonSerializerOptions _serializerOptions;
        public ResponseInfo responseInfo;

        private string type = "User";

        public UserService()
        {
            restService = new RestService(type);
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// Logs in by phone number or e-mail and password. On success user is the account the
        /// server holds.
        /// </summary>
        public async Task<UserResponse> Login(User user)
        {
            var ur = await Send(user, "Login");
            if (ur.responseInfo.IsSuccess)
            {
                ur.user = JsonSerializer.Deserialize<User>(ur.responseInfo.ContentString, _serializerOptions);
            }
            return ur;
        }

        public async Task<UserResponse> Register(User user)
        {
            return await Send(user, "Register");
        }

        public async Task<UserResponse> ModifyInfo(User user)
        {
            return await Send(user, "ModifyInfo");
        }

        public async Task<UserResponse> ModifyPswByPhone(User user)
        {
            return await Send(user, "ModifyPswByPhone");
        }

        public async Task<UserResponse> WriteOff(User user)
        {
            return await Send(user, "WriteOff");
        }

        /// <summary>
        /// The approved members of a class. The class id travels in id. Null means the call failed.
        /// </summary>
        public async Task<List<User>> GetClassUser(string classid)
        {
            var item = new User
            {
                Id = classid
            };

            var dataJson = JsonSerializer.Serialize(item, _serializerOptions);
            responseInfo = await restService.Post(dataJson, "GetClassUser");
            if (responseInfo.IsSuccess)
            {
                var list = JsonSerializer.Deserialize<List<User>>(responseInfo.ContentString, _serializerOptions);
                return list;
            }
            else
                return null;
        }

        private async Task<UserResponse> Send(User user, string command)
        {
            var dataJson = JsonSerializer.Serialize(user, _serializerOptions);
            responseInfo = await restService.Post(dataJson, command);
            return new UserResponse
            {
                responseInfo = responseInfo
            };
        }
    }
}
