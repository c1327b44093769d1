// Billing stand-in for the WeChat open SDK (Com.Tencent.MM.Opensdk.Openapi: WXAPIFactory, IWXAPI, IWXAPIEventHandler;
// Com.Tencent.MM.Opensdk.Modelbase: BaseReq, BaseResp; Com.Tencent.MM.Opensdk.Modelpay.PayReq). There is no WeChat
// app here: SendReq accepts a complete pay request for the registered app id (returns true) and nothing ever pays it;
// no intent ever carries a WeChat answer, so HandleIntent reports nothing (no OnResp). The order stays unpaid unless
// a test's own call marks it paid on the server.
using Com.Tencent.MM.Opensdk.Modelbase;

namespace Com.Tencent.MM.Opensdk.Modelbase
{
    public abstract class BaseReq
    {
        /// <summary>True when the request carries every field the SDK needs.</summary>
        public abstract bool CheckArgs();
    }

    public abstract class BaseResp
    {
        /// <summary>0 paid, -1 error, -2 cancelled by the user.</summary>
        public int ErrCode { get; set; }
    }
}

namespace Com.Tencent.MM.Opensdk.Modelpay
{
    public class PayReq : BaseReq
    {
        public string AppId { get; set; }
        public string PartnerId { get; set; }
        public string PrepayId { get; set; }
        public string PackageValue { get; set; }
        public string NonceStr { get; set; }
        public string TimeStamp { get; set; }
        public string Sign { get; set; }

        public override bool CheckArgs() =>
            !string.IsNullOrEmpty(AppId) && !string.IsNullOrEmpty(PartnerId) && !string.IsNullOrEmpty(PrepayId)
            && !string.IsNullOrEmpty(PackageValue) && !string.IsNullOrEmpty(NonceStr) && !string.IsNullOrEmpty(TimeStamp)
            && !string.IsNullOrEmpty(Sign);
    }
}

namespace Com.Tencent.MM.Opensdk.Openapi
{
    public interface IWXAPI
    {
        bool RegisterApp(string appId);

        bool SendReq(BaseReq req);

        /// <summary>Hands the WeChat answer carried by <paramref name="intent"/> to <paramref name="handler"/>; false when it carries none.</summary>
        bool HandleIntent(object intent, IWXAPIEventHandler handler);
    }

    public interface IWXAPIEventHandler
    {
        void OnReq(BaseReq req);

        void OnResp(BaseResp resp);
    }

    public static class WXAPIFactory
    {
        /// <param name="context">the Android context (the current activity)</param>
        public static IWXAPI CreateWXAPI(object context, string appId, bool checkSignature) => new WXApi(appId);

        sealed class WXApi : IWXAPI
        {
            readonly string appId;
            string registered;

            public WXApi(string appId) => this.appId = appId;

            public bool RegisterApp(string appId)
            {
                if (string.IsNullOrEmpty(appId) || (!string.IsNullOrEmpty(this.appId) && appId != this.appId)) return false;
                registered = appId;
                return true;
            }

            public bool SendReq(BaseReq req)
            {
                if (registered == null || req == null || !req.CheckArgs()) return false;
                if (req is Modelpay.PayReq pay && pay.AppId != registered) return false;
                Console.WriteLine("WeChat: request accepted" + (req is Modelpay.PayReq p ? " for prepay id " + p.PrepayId : "") + "; not paid (no WeChat app here)");
                return true;
            }

            // Only the WeChat app puts an answer into an intent, and there is none here.
            public bool HandleIntent(object intent, IWXAPIEventHandler handler) => false;
        }
    }
}

// WeChatSDK is imported by the app (Views/MainPage.3.xaml.cs) without anything from it being used: an internal type makes it exist.
namespace WeChatSDK { internal static class NamespaceMarker { } }
