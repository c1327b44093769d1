// Stand-in for the Tencent Cloud SMS client (TencentCloud.Sms.V20210111.SmsClient and its request/response models).
// Nothing is sent: SendSmsSync appends one line per phone number to the outbox file named by the setting
// CYMENO_SMS_OUTBOX (a file in the temp folder when unset):
//   phone <TAB> template id <TAB> template parameters joined by ','
// and answers each number with Code "Ok", so the code a user must type can be read from the outbox.
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Sms.V20210111.Models;

namespace TencentCloud.Sms.V20210111
{
    public class SmsClient
    {
        static readonly object outboxLock = new();

        public SmsClient(Credential credential, string region, ClientProfile profile)
        {
            ArgumentNullException.ThrowIfNull(credential);
            ArgumentException.ThrowIfNullOrEmpty(region);
        }

        /// <summary>The outbox file: CYMENO_SMS_OUTBOX, or cymeno-sms-outbox.txt in the temp folder.</summary>
        static string OutboxPath =>
            Environment.GetEnvironmentVariable("CYMENO_SMS_OUTBOX") is { Length: > 0 } path ? path : Path.Combine(Path.GetTempPath(), "cymeno-sms-outbox.txt");

        public SendSmsResponse SendSmsSync(SendSmsRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            if (string.IsNullOrEmpty(request.SmsSdkAppId) || string.IsNullOrEmpty(request.TemplateId) || request.PhoneNumberSet is not { Length: > 0 })
                throw new ArgumentException("SmsSdkAppId, TemplateId and PhoneNumberSet are required");
            string parameters = string.Join(",", request.TemplateParamSet ?? Array.Empty<string>());
            var statuses = new List<SendStatus>();
            lock (outboxLock)
            {
                foreach (string phone in request.PhoneNumberSet)
                {
                    File.AppendAllText(OutboxPath, phone + "\t" + request.TemplateId + "\t" + parameters + Environment.NewLine);
                    statuses.Add(new SendStatus { PhoneNumber = phone, Code = "Ok", Message = "send success" });
                }
            }
            return new SendSmsResponse { SendStatusSet = statuses.ToArray(), RequestId = Guid.NewGuid().ToString() };
        }
    }
}

namespace TencentCloud.Sms.V20210111.Models
{
    public class SendSmsRequest : AbstractModel
    {
        public string SmsSdkAppId { get; set; }
        public string SignName { get; set; }
        public string TemplateId { get; set; }
        public string[] TemplateParamSet { get; set; }
        public string[] PhoneNumberSet { get; set; }
    }

    public class SendStatus : AbstractModel
    {
        public string PhoneNumber { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class SendSmsResponse : AbstractModel
    {
        public SendStatus[] SendStatusSet { get; set; }
        public string RequestId { get; set; }
    }
}
