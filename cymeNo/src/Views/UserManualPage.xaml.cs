/*
 * Shows a web-hosted manual in a WebView, picking the teacher or user page once, at construction,
 * from the local user's teacher flag.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using cymeNo.Helper;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class UserManualPage : ContentPage
{
 
    UserViewModel viewModel = null;
	public UserManualPage(UserViewModel userView)
	{
        InitializeComponent();
        viewModel = userView;
        // The passed view model's localUser must already be set, because it is read here.
        if (viewModel.localUser.IsTeacher)
        {
            webViewManual.Source = FtpConstant.WebUrl + "/manual/teacher.html";
        }
        else
        {
            webViewManual.Source = FtpConstant.WebUrl + "/manual/user.html";
        }
        webViewManual.Reload();
    }
}
