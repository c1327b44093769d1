/*
 * Describes one account for SQLite storage, keyed by Id, together with statistics values that the
 * UI binds to. FullPathImageUrl, VipValidDays and Percent are derived on each read from stored
 * fields and the clock. The statistics properties raise PropertyChanged from their setters through
 * OnPropertyChanged. Setting Progress also notifies Percent, because Percent is derived from it.
 */
using cymeNo.Helper;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace cymeNo.Models;

/// <summary>
/// 用户
/// </summary>
public class User:INotifyPropertyChanged
{
    /// <summary>
    /// 主键（同时也是用户的id）
    /// </summary>
    [PrimaryKey]
    public string Id { get; set; }
    /// <summary>
    /// 邮件
    /// </summary>
    public string Email { get; set; } = "";
    /// <summary>
    /// 手机号 后续注册的用户都用 86这样的
    /// </summary>
    public string PhoneNumber { get; set; } = "";
    /// <summary>
    /// 密码 
    /// </summary>
    
    public string Password { get; set; }
    /// <summary>
    /// 姓名
    /// </summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// 头像URL
    /// </summary>
    public string ImageUrl { get; set; } = "";

    //头像的路径
    public string FullPathImageUrl
    {
        get
        {
            // Plain concatenation of FtpConstant.FileUrl and ImageUrl, with no separator added
            // between them.
            return FtpConstant.FileUrl + ImageUrl;
        }
    }
    /// <summary>
    /// 性别
    /// </summary>
    public string Sex { get; set; } = "";
    /// <summary>
    /// 年龄
    /// </summary>
    public int Age { get; set; }
    /// <summary>
    /// 个人说明
    /// </summary>
    public string Description { get; set; } = "";
    /// <summary>
    /// 身份 true是公司员工  false是注册用户
    /// </summary>
    
    public bool IsTeacher { get; set; }
    /// <summary>
    /// 注册时间
    /// </summary>
    
    public DateTime RegisterTime { get; set; }
    /// <summary>
    /// 会员时间
    /// </summary>
    public DateTime VipTime { get; set; }

    /// <summary>
    /// 剩余会员天数 不保存在数据库里的
    /// </summary>
    public int VipValidDays
    {
        get
        {
            // An expired or exactly-due membership gives 0, anything under one day gives 1, and
            // longer spans are truncated to whole days: 2.9 days left returns 2.
            TimeSpan timeSpan = this.VipTime - DateTime.Now;
            if (timeSpan.TotalDays <= 0)
            {
                return 0;
            }
            else
            {
                if (timeSpan.TotalDays > 0 && timeSpan.TotalDays < 1)
                {
                    return 1;
                }
                else
                {
                    return timeSpan.Days;
                }
            }
        }
    }

    /// <summary>
    /// 地址
    /// </summary>
    public string Address { get; set; } = "";
    /// <summary>
    /// 市
    /// </summary>
    public string City { get; set; } = "";
    /// <summary>
    /// 省
    /// </summary>
    public string Province { get; set; } = "";
    /// <summary>
    /// 区
    /// </summary>
    public string Region { get; set; } = "";
    /// <summary>
    /// 国家
    /// </summary>
    public string Country { get; set; } = "";
    /// <summary>
    /// 噪声阈值
    /// </summary>
    public double NoiseThreshold { get; set; } = 50;




    #region 数据统计
    /// <summary>
    /// 用户完成任务次数
    /// </summary>
    public string missiontimes;
    /// <summary>
    /// 演奏或演唱进度
    /// </summary>
    private double progress;

    /// <summary>
    /// Each statistics property below raises PropertyChanged with its own name on set; the public
    /// backing fields beside them can be written without any notification.
    /// </summary>
    public string MissionTimes
    {
        get
        {
            return missiontimes;
        }
        set
        {
            missiontimes = value;
            OnPropertyChanged(nameof(MissionTimes));
        }
    }
    public double Progress
    {
        get
        {
            return progress;
        }
        set
        {
            progress = value;
            OnPropertyChanged(nameof(Progress));
            // Percent has no setter and is derived from progress, so it must be announced here or
            // bound views would keep showing the old percentage.
            OnPropertyChanged(nameof(Percent));
        }
    }

    public string Percent { get
        {
            // Truncates toward zero: a progress of 0.999 shows "99%".
            return ((int)(progress * 100)).ToString() + '%';
        } }

    /// <summary>
    /// 已花费的分钟数
    /// </summary>
    public int spendmin;
    /// <summary>
    /// 已花多少秒
    /// </summary>
    public double spendsec;
    public int SpendMin
    {
        get
        {
            return spendmin;
        }
        set
        {
            spendmin = value;
            OnPropertyChanged(nameof(SpendMin));
        }
    }



    /// <summary>
    /// 已完成小节数
    /// </summary>
    public int measures;
    public int Measures
    {
        get
        {
            return measures;
        }
        set
        {
            measures = value;
            OnPropertyChanged(nameof(Measures));
        }
    }

    /// <summary>
    /// 已完成评价数
    /// </summary>
    public int scores;
    public int Scores
    {
        get
        {
            return scores;
        }
        set
        {
            scores = value;
            OnPropertyChanged(nameof(Scores));
        }
    }

    /// <summary>
    /// 累计获得的五角星数
    /// </summary>
    public int stars;
    public int Stars
    {
        get
        {
            return stars;
        }
        set
        {
            stars = value;
            OnPropertyChanged(nameof(Stars));
        }
    }
    #endregion


    #region 数据绑定
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // The null-conditional invoke means a set made before any view subscribes does nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
