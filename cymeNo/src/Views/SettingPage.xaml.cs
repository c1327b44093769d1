/*
 * Provides the settings page, which sends the user to other pages, shows support details for
 * teachers and other users, and handles logging out and deleting the account. The page gets the
 * logged-in user through the UserViewModel passed to its constructor. It gets the latest version
 * through the CurVersion navigation query parameter. When that version differs from the installed
 * app version, the version-info cell label changes. The logout and account-deletion handlers both
 * clear the view model's login flag, broadcast "logout" and navigate up two levels.
 */
using CommunityToolkit.Maui.Alerts;
using cymeNo.Data;
using cymeNo.Models;
using cymeNo.ViewModels;
using System.Text.Json;

namespace cymeNo.Views;

[QueryProperty(nameof(CurVersion),"CurVersion")]
public partial class SettingPage : ContentPage
{
    VersionItem curversion;
    UserViewModel viewModel;
    public VersionItem CurVersion
    {
        get => curversion;
        set
        {
            // Null values and the same reference are ignored, so the label update runs only when a
            // different VersionItem arrives.
            if (value != null)
            {
                if (curversion != value)
                {
                    curversion = value;
                    OnPropertyChanged(nameof(CurVersion));
                    OnCurVersionChanged();
                }
            }  
        }
    }
    public void OnCurVersionChanged()
    {
        // Any string difference from the installed version changes the label, not just a higher
        // version; the update is marshalled to the main thread because the setter may run during
        // navigation.
        if (CurVersion != null&& CurVersion.Version != AppInfo.Version.ToString())
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                textCellVerInfo.Text = "版本信息(新版本发布)";
            });
        }
    }
    public SettingPage(UserViewModel u)
	{
		InitializeComponent();
        // The view model must be assigned before InitSupport, which reads viewModel.localUser.
        viewModel = u;

        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.NumberOfTapsRequired = 1;
        tapGestureRecognizer.Tapped += TapFilings_Tapped;
        labFilings.GestureRecognizers.Add(tapGestureRecognizer);

        TapGestureRecognizer tapUserAgreement = new TapGestureRecognizer();
        tapUserAgreement.Tapped += TapUserAgreement_Tapped;
        labUserAgreement.GestureRecognizers.Add(tapUserAgreement);

        TapGestureRecognizer tapPrivateA = new TapGestureRecognizer();
        tapPrivateA.Tapped += TapPrivateA_Tapped;
        labPrivateAgreement.GestureRecognizers.Add(tapPrivateA);

        InitSupport();
    }

    private void TapPrivateA_Tapped(object sender, TappedEventArgs e)
    {
        Dictionary<string, object> keyValuePairs = new()
        {
            { "IsPrivateAgreement",true}
        };
        Shell.Current.GoToAsync("userAgreementPage", true, keyValuePairs);
    }

    private void TapUserAgreement_Tapped(object sender, TappedEventArgs e)
    {
        Dictionary<string, object> keyValuePairs = new()
        {
            { "IsTeacher",viewModel.localUser.IsTeacher}
        };
        Shell.Current.GoToAsync("userAgreementPage", true, keyValuePairs);
    }

    private void InitSupport()
    {
        // Teachers and other users get a different image and different support texts.
        if (viewModel.localUser.IsTeacher)
        {
            imgSupprot.Source = "gudulqcn.png";
            labSupport.Text = "专属客服";
            labSupportTip.Text = "（添加微信gudulqcn提供使用指导及新增乐谱服务）";
        }
        else
        {
            imgSupprot.Source = "gudulianqin.png";
            labSupport.Text = "微信客服";
            labSupportTip.Text = "（关注微信公众号gudulianqin留言）";
        }
    }

    private void TapFilings_Tapped(object sender, TappedEventArgs e)
    {
        Launcher.OpenAsync("https://beian.miit.gov.cn/");
    }

    private void viewCellModifyInfo_Tapped(object sender, EventArgs e)
    {
        Shell.Current.GoToAsync("modifyUserPage",true);
    }

    private void viewCellModifyPsw_Tapped(object sender, EventArgs e)
    {
        Shell.Current.GoToAsync($"modifyPSWPage",true);
    }

    [Obsolete]
    private async void viewCellLogOut_Tapped(object sender, EventArgs e)
    {
        // 删除本地保存的账号，下次启动不再自动登录
        await new SqliteDatabase().DeleteUserItemAsync(viewModel.localUser);
        // The stored user record is deleted first so the next launch does not log in
        // automatically; "../.." then pops two pages.
        viewModel.isLogin = false;
        MessagingCenter.Send(this, "logout");
        Shell.Current.GoToAsync("../..",true);
    }

    private void viewCellVerInfo_Tapped(object sender, EventArgs e)
    {
        var navParam = new Dictionary<string, object>()
        {
            { "CurVersion",CurVersion }
        };
        // CurVersion may still be null here if no version was ever passed to this page.
        Shell.Current.GoToAsync("versionPage", true, navParam);
    }

    private async void tcWriteOff_Tapped(object sender, EventArgs e)
    {
        // Nothing happens unless the user confirms the dialog; after WriteOff the same logout
        // steps follow, except that the local record is not deleted here.
        if (await DisplayAlert("提示", "注销账户将不可恢复，请确实是否注销？", "确认", "取消"))
        {
            await viewModel.WriteOff(viewModel.localUser);
            viewModel.isLogin = false;
            MessagingCenter.Send(this, "logout");
            await Shell.Current.GoToAsync("../..",true);
        }
    }
}
