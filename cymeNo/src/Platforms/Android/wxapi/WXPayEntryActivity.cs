/*
 * Receives payment results from the WeChat SDK and forwards them to the app. WeChat starts this
 * activity, or sends it a new intent, and the SDK then calls OnResp. OnResp sends the numeric
 * result code as a string message and closes the activity at once.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Openapi;
using cymeNo.Helper;

namespace cymeNo.wxapi;

/// <summary>
/// 微信支付结果回调：微信按 包名.wxapi.WXPayEntryActivity 启动本页，
/// 把支付结果（0 成功，-1 错误，-2 用户取消）以 "WeChatResp" 消息发给购买页面。
/// </summary>
[Activity(Name = "cymeNo.wxapi.WXPayEntryActivity", Exported = true, LaunchMode = LaunchMode.SingleTop)]
public class WXPayEntryActivity : Activity, IWXAPIEventHandler
{
    private IWXAPI api;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // The API instance is kept so that a later OnNewIntent can pass its intent to the same
        // handler.
        api = WXAPIFactory.CreateWXAPI(this, WeChatConstants.WeChatAppId, true);
        // HandleIntent reads the launch intent and calls back into OnReq or OnResp on this object.
        api.HandleIntent(Intent, this);
    }

    /// <summary>
    /// With SingleTop, a repeat launch while this activity is on top arrives here instead of
    /// creating a new instance, so it is handled the same way.
    /// </summary>
    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        api.HandleIntent(intent, this);
    }

    public void OnReq(BaseReq req)
    {
    }

    public void OnResp(BaseResp resp)
    {
        // The result code is sent as a string with this as sender, so subscribers need the object,
        // string signature and must parse the code themselves.
        MessagingCenter.Send<object, string>(this, "WeChatResp", resp.ErrCode.ToString());
        // Finishing right away ends the activity once the result has been forwarded.
        Finish();
    }
}
