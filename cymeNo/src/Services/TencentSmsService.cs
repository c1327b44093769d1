/*
 * Sends template text messages through the Tencent Cloud SMS SDK. The register and
 * password-recovery helpers add a +86 prefix to the number and pick their own template id. The
 * two-argument overload uses the default template and sends the number unchanged. All of them end
 * in the four-argument SendSms, which builds a new client and request on every call and returns an
 * empty string on success or the exception text on failure.
 */
using System;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Sms.V20210111;
using TencentCloud.Sms.V20210111.Models;

namespace cymeNo.Services
{
    public static class TencentSmsService
    {
        /// <summary>
        /// Account credentials and app id read on every send. A new Credential is built from them
        /// on each call.
        /// </summary>
        static string SecretId = "YOUR_SECRET_ID";
        static string SecretKey = "YOUR_SECRET_KEY";
        static string SDKAppId = "YOUR_SDK_APP_ID";
        static string SignName = "咕嘟练琴";
        static string TempleId = "449739";
        static string RegisterTempleId = "1985919";
        static string FindPswTempleId= "2007585";

        public static string SendSms(string[] msg, string phone)
        {
            return SendSms(msg, phone, SignName, TempleId);
        }

        public static string SendRegisterSms(string[] msg, string phone)
        {
            // For example, "12345" becomes "+8612345" before sending.
            phone = "+86" + phone;
            return SendSms(msg, phone, SignName, RegisterTempleId);
        }
        public static string SendFindPswSms(string[] msg, string phone)
        {
            phone = "+86" + phone;
            return SendSms(msg, phone, SignName, FindPswTempleId);
        }

        public static string SendSms(string[] msg, string phone,string signname,string templeid)
        {
           try
	        {
                /* 必要步骤：
                 * 实例化一个认证对象，入参需要传入腾讯云账户密钥对secretId，secretKey。*/
                Credential cred = new Credential
                {
                    SecretId = SecretId,
                    SecretKey = SecretKey
                };

                // 实例化要请求产品(以sms为例)的client对象
                TencentCloud.Common.Profile.ClientProfile clientProfile = new ClientProfile();
                TencentCloud.Common.Profile.HttpProfile httpProfile = new TencentCloud.Common.Profile.HttpProfile();
                httpProfile.Timeout = 10;
                httpProfile.Endpoint = "sms.tencentcloudapi.com";
                clientProfile.HttpProfile = httpProfile;
                SmsClient client = new SmsClient(cred, "ap-nanjing", clientProfile);

                // 实例化一个请求对象,每个接口都会对应一个request对象
                SendSmsRequest req = new SendSmsRequest();
                string sdkappid = SDKAppId;
                req.SmsSdkAppId = sdkappid;

                req.SignName = signname;

                string templateid = templeid;
                req.TemplateId = templateid;

                // The caller's array is passed through as the template parameters, without
                // checking its length against the template.
                string[] templateParamSet = msg;
                req.TemplateParamSet = templateParamSet;

                string[] phoneNumberSet = { phone };
                req.PhoneNumberSet = phoneNumberSet;

                // A synchronous call. The reply is only printed, not checked, so an empty return
                // means the call finished without an exception, not that the message was
                // delivered.
                SendSmsResponse resp = client.SendSmsSync(req);

                // 输出json格式的字符串回包
                Console.WriteLine(AbstractModel.ToJsonString(resp));
                return "";
	        }
	        catch (Exception e)
	        {
                return e.ToString();
	        }
        }
    }
}
