/*
 * Resets a password by phone. Tapping the send label makes a four-digit code, texts it along with
 * its validity in minutes, and locks the label behind a 120-second countdown driven by a
 * one-second timer. Submitting checks each field in turn and writes the first problem to labTip.
 * The entered code and phone must match the ones the text was sent to before
 * UserViewModel.ModifyPswByPhone is asked to change the password. The page goes back only when
 * that call answers "修改成功".
 */
using System.Security.Cryptography;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class FindPswPage : ContentPage
{
    UserViewModel userViewModel;
    System.Timers.Timer timerCountDown;
    string confirmCode;
    string confirmPhone;

    /// <summary>
    /// Counts down from 120 after each send and is set back to 120 when it reaches zero; the tap
    /// handler and the timer share it.
    /// </summary>
    int countDownNum = 120;//倒计时秒数

    public FindPswPage(UserViewModel u)
    {
        this.userViewModel = u;
        InitializeComponent();

        TapGestureRecognizer sendSmsGesture = new TapGestureRecognizer();
        sendSmsGesture.Tapped += SendSmsTapGestureRecognizer_Tapped;
        labSendSms.GestureRecognizers.Add(sendSmsGesture);

        timerCountDown = new System.Timers.Timer();
        // Elapsed fires once a second on a timer thread, so every label update is posted to the
        // main thread.
        timerCountDown.Interval = 1000;
        timerCountDown.Elapsed += TimerCountDown_Elapsed;
    }

    private void SendSmsTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(entryPhone.Text) || !RegexHelper.IsPhone(entryPhone.Text))
        {
            DisplayAlert("提示!", "请输入正确手机号码", "确定");
            return;
        }
        //产生验证码并发送短信
        confirmCode = GetConfirmCode();
        confirmPhone = entryPhone.Text;

        // The second template value is the countdown in whole minutes: 120 / 60 gives "2".
        TencentSmsService.SendFindPswSms(new string[] { confirmCode, (countDownNum / 60).ToString() }, entryPhone.Text);

        labSendSms.TextColor = Colors.Gray;
        labSendSms.IsEnabled = false;
        labCountDown.IsVisible = true;
        labCountDown.Text = "(" + countDownNum.ToString() + ")";
        timerCountDown.Start();
    }

    private string GetConfirmCode()
    {
        string chars = "1234567890";
        string randomString = "";
        for (int i = 0; i < 4; i++)
        {
            // GetInt32's upper bound is exclusive, so each pick is one of the ten digit
            // characters; leading zeros are kept, as in "0381".
            randomString += chars[RandomNumberGenerator.GetInt32(0, chars.Length)];
        }
        return randomString;
    }

    private void TimerCountDown_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (countDownNum > 0)
        {
            countDownNum--;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                labCountDown.Text = "(" + countDownNum.ToString() + ")";
            });
        }
        else
        {
            // At zero the timer stops and the count is reset before the label is enabled again, so
            // the next tap starts a fresh 120-second run.
            timerCountDown.Stop();
            countDownNum = 120;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                labCountDown.IsVisible = false;
                labSendSms.IsEnabled = true;
                labSendSms.TextColor = Colors.Blue;
            });
        }
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(entryPhone.Text))
        {
            labTip.Text = "请输入手机号码";
            return;
        }
        if (!RegexHelper.IsPhone(entryPhone.Text))
        {
            labTip.Text = "请正确输入手机号码!";
            return;
        }
        if (string.IsNullOrWhiteSpace(entryCode.Text))
        {
            labTip.Text = "请输入验证码";
            return;
        }
        // 验证码只对收到短信的号码有效
        if (entryCode.Text != confirmCode || entryPhone.Text != confirmPhone)
        {
            // Before any text has been sent, confirmCode and confirmPhone are null, so every entry
            // fails here.
            labTip.Text = "验证码不正确";
            return;
        }
        if (string.IsNullOrWhiteSpace(entryPsw.Text))
        {
            labTip.Text = "请输入新密码";
            return;
        }
        if (string.IsNullOrWhiteSpace(entryConfirmPsw.Text))
        {
            labTip.Text = "请输入确认密码";
            return;
        }
        if (entryPsw.Text != entryConfirmPsw.Text)
        {
            labTip.Text = "确认密码不统一";
            return;
        }

        User user = new User();
        user.PhoneNumber = entryPhone.Text;
        user.Password = entryPsw.Text;
        labTip.Text = await userViewModel.ModifyPswByPhone(user);
        // Going back depends on this exact success text; any other reply stays on screen as the
        // tip.
        if (labTip.Text == "修改成功")
        {
            await Shell.Current.GoToAsync("..", true);
        }
    }
}
