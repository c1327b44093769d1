/*
 * A VIP card offer that supports data binding. Price is stored in fen, and sPrice turns it into
 * yuan text for display. BuyedTimes holds the current user's purchase count and sets it from
 * outside. Its setter also announces sCanBuy, because the limit message is computed from
 * BuyedTimes and MaxBuyTimes. FullPathImageUrl prefixes the relative image path with the file
 * server address. Only BuyedTimes raises change notifications; the other properties are meant to
 * be set once, when the card is loaded.
 */
using cymeNo.Helper;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace cymeNo.Models;

/// <summary>
/// VIP卡
/// </summary>
public class VipCard : INotifyPropertyChanged
{
    public string Id { get; set; }  //唯一id
    public string Name { get; set; }    //名称
    public string Description { get; set; } //说明
    /// <summary>
    /// 价格 分，如 1999 是 19.99 元
    /// </summary>
    public int Price { get; set; }
    /// <summary>
    /// 增加的VIP天数
    /// </summary>
    public int Duration { get; set; }
    /// <summary>
    /// 每个用户最多购买次数
    /// </summary>
    public int MaxBuyTimes { get; set; }
    public string ImageUrl { get; set; } = ""; //图片

    //图片的路径
    public string FullPathImageUrl
    {
        get
        {
            return FtpConstant.FileUrl + ImageUrl;
        }
    }

    /// <summary>
    /// The backing field of BuyedTimes; it starts at 0 until a caller fills it.
    /// </summary>
    private int buyedtimes;
    /// <summary>
    /// 当前用户已购买次数 不保存在数据库里的
    /// </summary>
    public int BuyedTimes
    {
        get
        {
            return buyedtimes;
        }
        set
        {
            buyedtimes = value;
            OnPropertyChanged(nameof(BuyedTimes));
            // sCanBuy depends on BuyedTimes, so it is announced as well so the limit message
            // refreshes.
            OnPropertyChanged(nameof(sCanBuy));
        }
    }

    /// <summary>
    /// 价格 元
    /// </summary>
    public string sPrice
    {
        get
        {
            // Division in double: 1999 gives "19.99" and 1900 gives "19", formatted with the
            // current culture.
            return ((double)Price / (double)100).ToString();
        }
    }
    /// <summary>
    /// 达到购买上限时的提示
    /// </summary>
    public string sCanBuy
    {
        get
        {
            // For example, MaxBuyTimes 1 and BuyedTimes 1 gives the limit message; MaxBuyTimes 0
            // shows it even before any purchase.
            return MaxBuyTimes <= BuyedTimes ? "已达购买上限" : "";
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
