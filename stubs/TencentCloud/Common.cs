// Stand-in for the Tencent Cloud SDK's common types (TencentCloud.Common: Credential, AbstractModel;
// TencentCloud.Common.Profile: ClientProfile, HttpProfile), as the app's TencentSmsService uses them.
using System.Text.Json;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }

    public abstract class AbstractModel
    {
        public static string ToJsonString(AbstractModel model) => JsonSerializer.Serialize(model, model.GetType());
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        /// <summary>Request timeout in seconds.</summary>
        public int Timeout { get; set; } = 60;
        public string Endpoint { get; set; }
    }

    public class ClientProfile
    {
        public HttpProfile HttpProfile { get; set; } = new HttpProfile();
    }
}
