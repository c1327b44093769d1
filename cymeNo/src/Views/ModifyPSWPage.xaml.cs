/*
 * Changes the signed-in user's password: the click handler checks the three entries in order and
 * shows the first failure in labTip, then saves the edited local user through the shared
 * UserViewModel and goes back only on success.
 */
using cymeNo.Models;
using cymeNo.ViewModels;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace cymeNo.Views;

public partial class ModifyPSWPage : ContentPage
{
	/// <summary>
	/// Shared view model from the caller; its localUser is edited in place.
	/// </summary>
	UserViewModel userViewModel;
	public ModifyPSWPage(UserViewModel u)
	{
		userViewModel = u;
		InitializeComponent();
	}

	private async void Button_Clicked(object sender, EventArgs e)
	{
        if (string.IsNullOrWhiteSpace(entryOldPsw.Text))
        {
            labTip.Text = "请输入原密码";
            return;
        }
        else if (string.IsNullOrWhiteSpace(entryPsw.Text))
        {
            labTip.Text = "请输入密码";
            return;
        }
        else if (string.IsNullOrWhiteSpace(entryConfirmPsw.Text))
        {
            labTip.Text = "请输入确认密码";
            return;
        }
        else if (entryPsw.Text != entryConfirmPsw.Text)
        {
            labTip.Text = "新确认密码不统一";
            return;
        }
        else if (entryOldPsw.Text != userViewModel.localUser.Password)
        {
            labTip.Text = "原密码不正确";
            return;
        }
        // The password is set on the shared localUser before saving, so oldPassword is kept for
        // restoring.
        User user = userViewModel.localUser;
        string oldPassword = user.Password;
        user.Password = entryPsw.Text;
        labTip.Text=await userViewModel.ModifyUser(user);
        // Success is judged by an exact match on the returned text; any other message counts as
        // failure.
        if (labTip.Text == "修改成功")
        {
            await Shell.Current.GoToAsync("..", true);
            
        }
        else
        {
            // Not saved on the server: the old password still holds.
            user.Password = oldPassword;
        }

    }
}
