/*
 * Loads one agreement into the page's web view, chosen by two navigation query parameters: the
 * privacy agreement when IsPrivateAgreement is true, otherwise the teacher or the general user
 * agreement according to IsTeacher.
 */
using cymeNo.Helper;

namespace cymeNo.Views;

[QueryProperty(nameof(IsPrivateAgreement), "IsPrivateAgreement")]
[QueryProperty(nameof(IsTeacher), "IsTeacher")]
public partial class UserAgreementPage : ContentPage
{
    bool isPrivateAgreement;
    bool isTeacher;

    /// <summary>
    /// Both setters call ShowAgreement. When navigation passes both parameters, the view loads
    /// twice, and the later load, made with both values in place, is the one that stays. A
    /// parameter left out keeps its default of false.
    /// </summary>
    public bool IsPrivateAgreement
    {
        get => isPrivateAgreement;
        set
        {
            isPrivateAgreement = value;
            OnPropertyChanged(nameof(IsPrivateAgreement));
            ShowAgreement();
        }
    }

    public bool IsTeacher
    {
        get => isTeacher;
        set
        {
            isTeacher = value;
            OnPropertyChanged(nameof(IsTeacher));
            ShowAgreement();
        }
    }

    public UserAgreementPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 协议页面与操作说明一样放在网站上：隐私协议，或老师/学生的用户协议。
    /// </summary>
    private void ShowAgreement()
    {
        // Privacy comes first. When IsPrivateAgreement is true, the value of IsTeacher is ignored.
        if (IsPrivateAgreement)
        {
            Title = "隐私协议";
            webViewAgreement.Source = FtpConstant.WebUrl + "/agreement/private.html";
        }
        else if (IsTeacher)
        {
            Title = "用户协议";
            webViewAgreement.Source = FtpConstant.WebUrl + "/agreement/teacher.html";
        }
        else
        {
            Title = "用户协议";
            webViewAgreement.Source = FtpConstant.WebUrl + "/agreement/user.html";
        }
    }
}
