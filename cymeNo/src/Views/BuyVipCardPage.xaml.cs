using Com.Tencent.MM.Opensdk.Openapi;
using cymeNo.Services;
using cymeNo.ViewModels;
using System.Text.Json;
using static cymeNo.Helper.WeChatConstants;

namespace cymeNo.Views;

[QueryProperty(nameof(VipCards), nameof(VipCards))]
public partial class BuyVipCardPage : ContentPage
{
    private UserViewModel userViewModel;
    private VipCardsViewModel vipcards;
    public VipCardsViewModel VipCards { 
        get { 
            return vipcards; 
        } 
        set { 
            vipcards = value;
            OnPropertyChanged(nameof(VipCards));
            OnVipCardsChanged();
        } 
    }

    private void OnVipCardsChanged()
    {
        labOrderInfo.Text = VipCards.selectedVipCard.Name;
        double dl = (double)vipcards.selectedVipCard.Price/ (double)100;
        labOrderCost.Text = dl.ToString()+ "元";
        labBuyTip.Text = "1、购买"+VipCards.selectedVipCard.Name+"将增加VIP有效期"+VipCards.selectedVipCard.Duration.ToString() + "天。";
    }

    private string payType = "wechatpay"; //支付方式，wechatpay，alipay和applepay
    private UserVipCardService userVipCardService;
    private global::Com.Tencent.MM.Opensdk.Openapi.IWXAPI wxAPI;
    private WeChatOrderService weChatOrderService;
    private cymeNo.Models.CymeNoCreateOrderRequest? orderRequest;
    private JsonSerializerOptions _serializerOptions; //系列化设置
    public BuyVipCardPage(UserViewModel u)
	{
		InitializeComponent();
        userViewModel = u;
        userVipCardService = new UserVipCardService();
        weChatOrderService = new WeChatOrderService(); 
        

        _serializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };
        Shell.Current.Navigating += Current_Navigating;
        this.radBtnWeChatPay.IsChecked = true;
        this.Loaded += BuyVipCardPage_Loaded;
        this.Unloaded += BuyVipCardPage_Unloaded;
        //接受微信的响应
        MessagingCenter.Subscribe<object, string>(this, "WeChatResp", (sender,arg) =>
        {
            if (arg == "0") //成功
            {
                WeChatQueryOrder();                
                return;
            }
            if (arg == "-1")
            {
                aiWaiting.IsRunning = false;
                aiWaiting.IsVisible = false;
                this.labTip.Text = "-1 错误 签名错误、APPID错误";                
                return;
            }
            if (arg == "-2")
            {
                aiWaiting.IsRunning = false;
                aiWaiting.IsVisible = false;
                this.labTip.Text = "用户取消";
                return;
            }

        }, null);
    }

    private bool isAlerting = false;
    private async void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        //如果弹出提示后，不再执行，避免再次弹出
        if (isAlerting) return;
        if (e.Source == ShellNavigationSource.PopToRoot)
        {
            if (e.Current.Location.OriginalString == "//MyPage/buyVipCardPage")
            {
                if(this.labTip.Text== "正在支付...(支付成功后自动跳转)")
                {
                    e.Cancel();
                    await DisplayAlert("提示", "正在等待支付结果", "确定");                
                }
            }
        }
    }
    private async void WeChatQueryOrder()
    {
        if(orderRequest==null)
        {
            return;
        }
        if (orderRequest.PayId == null || orderRequest.PayId == "")
        {
            return;
        }
        if (orderRequest.PayState!="")
        {
            return;
        }

        if(!this.aiWaiting.IsRunning)
        {
            return;
        }
        //开始查询订单状态，如果查得支付成功，将启用VIP
        var r = await weChatOrderService.QueryOrder(orderRequest.Out_Trade_No);
        if(r!=null)
        {
            if (r.IsSuccess)
            {
                var r2 = System.Text.Json.JsonSerializer.Deserialize<Models.CymeNoQueryOrderRequest>(r.ContentString, _serializerOptions);
                this.orderRequest.PayState = r2.OrderState;
                if(r2.OrderState== "SUCCESS")
                {
                    aiWaiting.IsRunning = false;
                    aiWaiting.IsVisible = false;
                    if (this.userViewModel.localUser.VipTime<DateTime.Now)
                    {
                        this.userViewModel.localUser.VipTime = DateTime.Now.AddDays(this.VipCards.selectedVipCard.Duration);
                    }
                    else
                    {
                        this.userViewModel.localUser.VipTime = this.userViewModel.localUser.VipTime.AddDays(this.VipCards.selectedVipCard.Duration);                        
                    }
                    this.vipcards.selectedVipCard.BuyedTimes++;
                    this.labTip.Text = "支付成功";
                    await DisplayAlert("提示", "支付成功", "确认");
                    await Shell.Current.GoToAsync("..");
                    return;
                }
                if(r2.OrderState == "NOTPAY")
                {
                    aiWaiting.IsRunning = false;
                    aiWaiting.IsVisible = false;
                    this.labTip.Text = "未支付";
                    return;
                }
                if (r2.OrderState == "CLOSED")
                {
                    aiWaiting.IsRunning = false;
                    aiWaiting.IsVisible = false;
                    this.labTip.Text = "已关闭";
                    return;
                }
                if (r2.OrderState == "PAYERROR")
                {
                    aiWaiting.IsRunning = false;
                    aiWaiting.IsVisible = false;
                    this.labTip.Text = "支付失败";
                    return;
                }
            }
            else //不成功
            {
                aiWaiting.IsRunning = false;
                aiWaiting.IsVisible = false;
                this.labTip.Text = string.Format("查询订单失败（状态码：{0}，错误描述：{1}）。", r.StatusCode, r.ContentString);                
            }
        }
    }
    private void BuyVipCardPage_Unloaded(object sender, EventArgs e) 
    { 
        
    }
    private void BuyVipCardPage_Loaded(object sender, EventArgs e)
    {
#if ANDROID
        var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;        
#else
        object activity = null; // no Android activity in this build
#endif
        wxAPI = WXAPIFactory.CreateWXAPI(activity, WeChatAppId, true);
        wxAPI.RegisterApp(WeChatAppId);
    }


    /// <summary>
    /// 支付成功
    /// </summary>
    private async void PaySuccsed(string productid, string paytype, string payid)
    {        
        //添加数据，更新本地数据
        Models.UserVipCard userVipCard = new Models.UserVipCard();
        userVipCard.Id = Guid.NewGuid().ToString();
        userVipCard.UserId = this.userViewModel.localUser.Id;
        userVipCard.VipCardId = this.VipCards.selectedVipCard.Id;
        userVipCard.BuyTime = DateTime.Now;
        userVipCard.PayType = paytype;
        userVipCard.PayId = payid;
        userVipCard.PayState = "SUCCESS";
        userVipCard.Amount = this.VipCards.selectedVipCard.Price;
        userVipCard.Description = VipCards.selectedVipCard.Name;


        //添加数据
        await this.userVipCardService.AddUserVipCard(userVipCard);

        if (this.userViewModel.localUser.VipTime<DateTime.Now)
        {
            this.userViewModel.localUser.VipTime = DateTime.Now.AddDays(this.VipCards.selectedVipCard.Duration);
        }
        else
        {
            this.userViewModel.localUser.VipTime = this.userViewModel.localUser.VipTime.AddDays(this.VipCards.selectedVipCard.Duration);
        }
        this.vipcards.selectedVipCard.BuyedTimes++;
        aiWaiting.IsRunning = false;
        aiWaiting.IsVisible = false;
        this.labTip.Text = "支付成功";
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// 支付失败
    /// </summary>
    /// <param name="reason"></param>
    private void PayFailed(string reason)
    {
        this.labTip.Text = "支付失败(" + reason + ")";
        this.btnPayNow.IsEnabled = false; //防止连续点击                                      
        aiWaiting.IsRunning = false;
        aiWaiting.IsVisible = false;
    }

    private void btnPayNow_Clicked(object sender, EventArgs e)
    {
        labTip.Text = "正在支付...(支付成功后自动跳转)";
        aiWaiting.IsRunning = true;
        aiWaiting.IsVisible = true;
        this.btnPayNow.IsEnabled = false; //防止连续点击  
        //微信支付
        WeChatPay();
    }

    /// <summary>
    /// 微信支付
    /// </summary>
    private async void WeChatPay()
    {
        
        orderRequest = new cymeNo.Models.CymeNoCreateOrderRequest();

        orderRequest.UserId = this.userViewModel.localUser.Id;
        orderRequest.VipCardId = this.VipCards.selectedVipCard.Id;
        orderRequest.BuyTime = DateTime.Now;
        orderRequest.PayType = payType;
        orderRequest.Amount = this.VipCards.selectedVipCard.Price;
        orderRequest.Description = VipCards.selectedVipCard.Name;
        //创建订单
        var response = await weChatOrderService.CreateOrder(orderRequest.UserId, orderRequest.VipCardId,
                   orderRequest.PayType, orderRequest.Amount, orderRequest.Description);

        if (response.IsSuccess)
        {
            //将返回的订单存下来，查询订单用                                           
            orderRequest = System.Text.Json.JsonSerializer.Deserialize<Models.CymeNoCreateOrderRequest>(response.ContentString, _serializerOptions);
            var pay_request = new Com.Tencent.MM.Opensdk.Modelpay.PayReq();
            pay_request.AppId = WeChatAppId;
            pay_request.PartnerId = WeChatMerchantId;
            pay_request.PrepayId = orderRequest.PayId;
            //Sign=WXPay是固定值
            pay_request.PackageValue = "Sign=WXPay";
            //随机字符串 随机字符串，不长于32位
            pay_request.NonceStr = Guid.NewGuid().ToString("N").Substring(0, 30);
            //时间戳
            pay_request.TimeStamp = Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            //签名
            //AppId, TimeStamp, NonceStr, PrepayId
            var msg = pay_request.AppId + "\n" +
                pay_request.TimeStamp + "\n" +
                pay_request.NonceStr + "\n" +
                pay_request.PrepayId + "\n";
            pay_request.Sign = cymeNo.Helper.RSAUtility.SignWithSHA256(CertificatePrivateKey, msg);
            
            if (!this.wxAPI.SendReq(pay_request))
            {
                //调用微信失败
                aiWaiting.IsRunning = false;
                aiWaiting.IsVisible = false;
                this.labTip.Text = "调取微信失败";
                return;
            }
            
        }
        else
        {
            aiWaiting.IsRunning = false;
            aiWaiting.IsVisible = false;
            this.labTip.Text = string.Format("创建订单失败（状态码：{0}，错误描述：{1}）。", response.StatusCode, response.ContentString);
        }
    }

    /// <summary>
    /// 微信支付单选按钮的变化
    /// </summary>
    private void radBtnWeChatPay_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (e.Value)
        {
            this.payType = "wechatpay";
        }
    }

    /// <summary>
    /// 支付宝支付单选按钮变化
    /// </summary>
    private void radBtnAliPay_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (e.Value)
        {
            this.payType = "alipay";
        }
    }

    private void radBtnApplePay_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (e.Value)
        {
            this.payType = "applepay";
        }
    }
}
