/*
 * Handles the login page. It checks the user name and password fields, calls UserViewModel.Login,
 * and on success sends a "login" message and returns to the previous page. Tapping the register or
 * find-password label opens that page. Each time the page appears, an empty user-name field is
 * filled from the shared view model's localUser.
 */
using cymeNo.Helper;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class LoginPage : ContentPage
{
    UserViewModel userViewModel;

    public LoginPage(UserViewModel u)
    {
        userViewModel = u;
        InitializeComponent();

        TapGestureRecognizer tapRegister = new TapGestureRecognizer();
        tapRegister.Tapped += TapRegister_Tapped;
        labRegister.GestureRecognizers.Add(tapRegister);

        TapGestureRecognizer tapFindPsw = new TapGestureRecognizer();
        tapFindPsw.Tapped += TapFindPsw_Tapped;
        labFindPsw.GestureRecognizers.Add(tapFindPsw);

        this.Appearing += LoginPage_Appearing;
    }

    private void LoginPage_Appearing(object sender, EventArgs e)
    {
        // 注册返回后，填入刚注册的手机号码
        if (string.IsNullOrWhiteSpace(entryUserName.Text) && userViewModel.localUser != null)
        {
            // Only an empty field is filled, so a name the user has already typed is never
            // overwritten.
            entryUserName.Text = userViewModel.localUser.PhoneNumber;
        }
    }

    private void TapRegister_Tapped(object sender, TappedEventArgs e)
    {
        Shell.Current.GoToAsync("registerPage", true);
    }

    private void TapFindPsw_Tapped(object sender, TappedEventArgs e)
    {
        Shell.Current.GoToAsync("findPswPage", true);
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(entryUserName.Text))
        {
            labTip.Text = "请输入手机号码或邮箱";
            return;
        }
        // The name may be a phone number or an email address; it is rejected only if it matches
        // neither.
        if (!RegexHelper.IsPhone(entryUserName.Text) && !RegexHelper.IsEmail(entryUserName.Text))
        {
            labTip.Text = "请正确输入手机号码或邮箱!";
            return;
        }
        if (string.IsNullOrWhiteSpace(entryPsw.Text))
        {
            labTip.Text = "请输入密码";
            return;
        }
        // Clears any earlier message before the attempt so an old error is not left showing.
        labTip.Text = "";
        await userViewModel.Login(entryUserName.Text, entryPsw.Text);
        if (userViewModel.isLogin)
        {
            // The message is sent before navigating back, with this page as the sender.
            MessagingCenter.Send<LoginPage>(this, "login");
            await Shell.Current.GoToAsync("..", true);
        }
        else
        {
            // On failure the view model's errInfo text is shown as it is.
            labTip.Text = userViewModel.errInfo;
        }
    }
}
