/*
 * Holds the signed-in user state for the UI and drives sign-in, registration and account changes
 * through UserService, caching the user in a local SQLite store. AutoLogin first loads the cached
 * user through LoadLocalUser, then sends it to the service. Successful Login, AutoLogin, Register
 * and ModifyUser calls replace localUser and save it back to the store. Failed Login and AutoLogin
 * calls leave the response text and status code in errInfo and errStatusCode, while the other
 * methods return the response text instead.
 */
using cymeNo.Data;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;
using System;
using System.Threading.Tasks;

namespace cymeNo.ViewModels
{
    public class UserViewModel
    {
        /// <summary>
        /// Current user: it stays null until it is loaded from the store or returned by a
        /// successful call, and AutoLogin uses that null to decide whether to try at all.
        /// </summary>
        public User localUser;
        public bool isLogin;
        public string errInfo;  //错误信息
        public string errStatusCode;    //错误代码
        private readonly SqliteDatabase db;
        private readonly UserService userService;
        public UserViewModel()
        {
            db = new SqliteDatabase();
            userService = new UserService();
        }
        #region private method

        /// <summary>
        /// 读取本地数据
        /// </summary>
        public async Task LoadLocalUser()
        {
            var result = await db.GetUserItemsAsync();
            // Only the first stored row is used; a null or empty result leaves localUser as it
            // was.
            if (result != null && result.Count > 0)
            {
                localUser = result[0];
            }
        }
        #endregion

        #region public Method
        /// <summary>
        /// 自动登录
        /// </summary>
        public async Task AutoLogin()
        {
            //加载本地数据
            await LoadLocalUser();

            //如果本地数据为空
            if (localUser == null)
            {
                // With no cached user there is nothing to send, so isLogin keeps its previous
                // value.
                return;
            }

            //否则尝试登录
            var ur = await userService.Login(localUser);
            if (!ur.responseInfo.IsSuccess)
            {
                errInfo = ur.responseInfo.ContentString;
                errStatusCode = ur.responseInfo.StatusCode;
                isLogin = false;
            }
            else
            {
                // The user returned by the server replaces the cached one, so the saved copy
                // matches what the service sent back.
                localUser = ur.user;
                await db.SaveUserItemAsync(localUser);
                isLogin = ur.responseInfo.IsSuccess;
            }
          
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public async Task Login(string username, string password)
        {

            var user = new User();
            // The name is tested as a phone number and then as an email; if it matches neither,
            // only the password is sent, and a name matching both fills both fields.
            if (RegexHelper.IsPhone(username))
            {
                user.PhoneNumber = username;
            }
            if (RegexHelper.IsEmail(username))
            {
                user.Email = username;
            }
            user.Password = password;   

            UserResponse ur = await userService.Login(user);

            if (!ur.responseInfo.IsSuccess)
            {
                errInfo = ur.responseInfo.ContentString;
                errStatusCode = ur.responseInfo.StatusCode;
                isLogin = false;
            }
            else
            {
                localUser = ur.user;
                await db.SaveUserItemAsync(localUser);
                isLogin = ur.responseInfo.IsSuccess;
            }
        }


        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<string> Register(User user)
        {
            // A new GUID string is assigned before sending, so any Id the caller set is
            // overwritten, and this same Id is the one stored locally.
            user.Id = Guid.NewGuid().ToString();
            var ur = await userService.Register(user);
            if (ur.responseInfo.IsSuccess)
            {
                // The caller's own object, not a copy returned by the server, becomes localUser.
                localUser = user;
                await db.SaveUserItemAsync(localUser);
                return "注册成功";
            }
            else
            {
                return ur.responseInfo.ContentString;
            }
        }

        /// <summary>
        /// 修改信息
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<string> ModifyUser(User user)
        {
            var ur = await userService.ModifyInfo(user);
            if (ur.responseInfo.IsSuccess)
            {
                localUser = user;
                db.SaveUserItemAsync(localUser);
                return "修改成功";
            }
            else
            {
                return ur.responseInfo.ContentString;
            }
        }


        /// <summary>
        /// Unlike ModifyUser, a success here leaves localUser and the local store untouched.
        /// </summary>
        public async Task<string> ModifyPswByPhone(User user)
        {
            var ur = await userService.ModifyPswByPhone(user);
            if (ur.responseInfo.IsSuccess)
            {
                return "修改成功";
            }
            else
            {
                return ur.responseInfo.ContentString;
            }
        }
        
        /// <summary>
        /// On success neither localUser nor the local store is changed; only the service is called.
        /// </summary>
        public async Task<string> WriteOff(User user)
        {
            var ur = await userService.WriteOff(user);
            if (ur.responseInfo.IsSuccess)
            {
                return "修改成功";
            }
            else
            {
                return ur.responseInfo.ContentString;
            }
        }

        #endregion

    }
}
