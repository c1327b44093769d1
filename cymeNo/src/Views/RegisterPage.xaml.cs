/*
 * Runs a registration page where the user enters a phone number, password and nickname, asks for
 * an SMS verification code and can set an avatar before submitting. A four-digit code is made on
 * the device, sent by SMS and remembered together with the phone number it went to. A
 * once-a-second timer disables the send link for the countdown. The avatar flow opens a full-size
 * overlay, takes or picks a photo into pickedPhoto, and on confirm compresses it into a PNG in the
 * cache directory whose path is kept in ImageUrl. On submit the fields are checked in order, the
 * avatar is uploaded by FTP, and a User is passed to the view model; on success it becomes the
 * local user and the page navigates back.
 */
using System.Security.Cryptography;
using AlohaKit.Animations;
using CommunityToolkit.Maui.Views;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class RegisterPage : ContentPage
{
    /// <summary>
    /// View model that performs the registration and afterwards holds the registered user as
    /// localUser.
    /// </summary>
    UserViewModel userViewModel;
    /// <summary>
    /// Photo chosen in the overlay but not yet confirmed; it is cleared each time the overlay
    /// opens, so confirming without a new choice keeps the current avatar.
    /// </summary>
    FileResult pickedPhoto;
    /// <summary>
    /// Elapsed is raised on a thread-pool thread, which is why the countdown handler marshals every
    /// label change onto the main thread.
    /// </summary>
    System.Timers.Timer timerCountDown;
    /// <summary>
    /// Last generated code; it stays null until the first send, so no typed code can match before
    /// then.
    /// </summary>
    string confirmCode;
    string confirmPhone; //验证码发送到的手机号码

    /// <summary>
    /// Local cache path of the compressed avatar; empty means no avatar was set, and the user is
    /// then registered with an empty ImageUrl.
    /// </summary>
    string ImageUrl = "";

    /// <summary>
    /// Seconds left before the send link is enabled again; it also gives the validity stated in the
    /// SMS, 120 / 60 = 2 minutes by integer division.
    /// </summary>
    int countDownNum = 120;//倒计时秒数

    public RegisterPage(UserViewModel u)
	{
        this.userViewModel = u;
        InitializeComponent();

        // 创建用户协议点击事件并关联
        TapGestureRecognizer tapUserA = new TapGestureRecognizer();
        tapUserA.Tapped += TapUserA_Tapped;
        labUserAgreement.GestureRecognizers.Add(tapUserA);

        // 创建隐私协议点击事件并关联
        TapGestureRecognizer tapPrivateA = new TapGestureRecognizer();
        tapPrivateA.Tapped += TapPrivateA_Tapped;
        labPrivateAgreement.GestureRecognizers.Add(tapPrivateA);

        //头像点击事件
        TapGestureRecognizer headTapGesture = new TapGestureRecognizer();
        headTapGesture.Tapped += HeadTapGestureRecognizer_Tapped;
        imgHeadPic.GestureRecognizers.Add(headTapGesture);

        TapGestureRecognizer sendSmsGesture = new TapGestureRecognizer();
        sendSmsGesture.Tapped += SendSmsTapGestureRecognizer_Tapped;
        labSendSms.GestureRecognizers.Add(sendSmsGesture);

        // One-second interval; the timer only starts once a code has been sent.
        timerCountDown = new System.Timers.Timer();
        timerCountDown.Interval = 1000;
        timerCountDown.Elapsed += TimerCountDown_Elapsed;
    }

    private void TapPrivateA_Tapped(object sender, TappedEventArgs e)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "IsPrivateAgreement",true},
        };
        // The navigation task is not awaited; the parameter asks the agreement page for the
        // privacy text.
        Shell.Current.GoToAsync("userAgreementPage", true, parameters);
    }

    private void SendSmsTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(entryPhone.Text))
        {
            DisplayAlert("提示!", "请输入正确手机号码", "确定");
            return;
        }
        if (!RegexHelper.IsPhone(entryPhone.Text))
        {
            DisplayAlert("提示!", "请输入正确手机号码", "确定");
            return;
        }
        //产生验证码并发送短信
        confirmCode = GetConfirmCode();
        confirmPhone = entryPhone.Text;

        TencentSmsService.SendRegisterSms(new string[] { confirmCode, (countDownNum / 60).ToString() }, entryPhone.Text);

        
        labSendSms.TextColor = Colors.Gray;
        // Disabling the link blocks a second send until the countdown finishes and the link is
        // enabled again.
        labSendSms.IsEnabled = false;
        labCountDown.IsVisible = true;
        labCountDown.Text = "(" + countDownNum.ToString() +")";
        timerCountDown.Start();
    }

    /// <summary>
    /// Each of the four characters is drawn from the cryptographic random generator with an
    /// exclusive upper bound of 10, so every digit, including a leading zero as in "0471", is
    /// possible; the code is kept as a string.
    /// </summary>
    private string GetConfirmCode() {
        string chars = "1234567890";
        string randomString = "";
        for (int i = 0; i < 4; i++)
        {
            randomString += chars[RandomNumberGenerator.GetInt32(0, chars.Length)];
        }
        return randomString;
    }

    private void TimerCountDown_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Ticks count 120 down to 0, and the following tick stops the timer, resets the count and
        // re-enables the link, so the link returns after about 121 seconds.
        if (countDownNum > 0) {
            countDownNum--;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                labCountDown.Text = "(" + countDownNum.ToString() + ")";
            });
        }
        else
        {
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

    async private void HeadTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Only a tap on the small avatar opens the full-size overlay.
        if ((sender as Image) == imgHeadPic)
        {
            pickedPhoto = null;
            imgHeadPicFull.Source = imgHeadPic.Source;
            gridHeadPicFull.IsVisible = true;

            // Starting at scale 0 makes the overlay grow to full size over 200 ms.
            gridHeadPicFull.Scale = 0;
            await gridHeadPicFull.ScaleTo(1, 200);
        }
    }

    private void TapUserA_Tapped(object sender, EventArgs e)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "IsTeacher",switchIsTeacher.IsToggled },
        };
        Shell.Current.GoToAsync("userAgreementPage", true, parameters);
    }
    /// <summary>
    /// Checks run in a fixed order; the first one that fails writes its message to labTip and
    /// stops, so only one problem is shown at a time.
    /// </summary>
    async private void Button_Clicked(object sender, EventArgs e)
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
        if (string.IsNullOrWhiteSpace(entryPsw.Text))
        {
            labTip.Text = "请输入密码";
            return;
        }
        // An empty confirmation and a confirmation that differs from the password are reported
        // separately.
        if (string.IsNullOrWhiteSpace(entryConfirmPsw.Text))
        {
            labTip.Text = "请输入确认密码";
            return;
        }
        else if (entryPsw.Text != entryConfirmPsw.Text)
        {
            labTip.Text = "确认密码不统一";
            return;
        }
        if (string.IsNullOrWhiteSpace(entryCode.Text))
        {
            labTip.Text = "请输入验证码";
            return;
        }
        // The code holds only for the phone number it was sent to.
        if (entryCode.Text != confirmCode || entryPhone.Text != confirmPhone)
        {
            labTip.Text = "验证码不正确";
            return;
        }
        if (string.IsNullOrWhiteSpace(entryNickName.Text))
        {
            labTip.Text = "请输入昵称";
            return;
        }
        // IsChecked is compared with true, so an unchecked box blocks registration.
        if (chkAgreement.IsChecked != true)
        {
            labTip.Text = "请先同意用户协议和隐私协议";
            return;
        }
        string sex = "";

        // ImageUrl stays the local file, so a registration refused by the server uploads it again.
        string imageUrl = ImageUrl;
        // A failed upload shows its error text and stops before any user is created.
        if (ImageUrl != "") { 
            string err = FtpUploadImage(ImageUrl);
            if (err != "")
            {
                labTip.Text = err;
                return;
            }
            // The stored path is server-relative and reuses the cache file name, so "abc.png"
            // becomes "/image/headpic/abc.png", the same name FtpUploadImage uploaded under.
            imageUrl = "/image/headpic/" + Path.GetFileName(ImageUrl);
        }

        
        User user = new User();
        user.PhoneNumber = entryPhone.Text;
        user.Password = entryPsw.Text;
        user.Name = entryNickName.Text;
        user.ImageUrl = imageUrl;
        user.IsTeacher = switchIsTeacher.IsToggled;
        user.Sex = sex;
        user.RegisterTime = DateTime.Now;
        // The VIP time starts equal to the registration time.
        user.VipTime = user.RegisterTime;
        // The returned text is always shown, and only an exact match with the success message
        // counts as success.
        labTip.Text = await userViewModel.Register(user);
        if (labTip.Text == "注册成功")
        {
            userViewModel.localUser = user;

            // ".." pops this page and returns to the one that opened it.
            await Shell.Current.GoToAsync("..", true);
        }
    }

    async private void switchIsTeacher_Toggled(object sender, ToggledEventArgs e)
    {
        if (switchIsTeacher.IsToggled)
        {
            // Declining sets the switch back to false; the Toggled event that this raises does
            // nothing because the switch is then off.
            var p =await DisplayAlert("提醒！", "确认是否为老师，一旦注册完成不可更改。", "是的", "不是");
            if (!p)
            {
                switchIsTeacher.IsToggled = false;
            }
        }
    }

    private async Task<FileResult?> PickPhoto()
    {
        // 调用图片选择器
        FileResult result = await MediaPicker.PickPhotoAsync(new MediaPickerOptions
        {
            Title = "请选择图片"
        });
        if (result == null)
        {
            return null;
        }
        // Only these four content types are accepted; any other type shows an alert and yields
        // null.
        if (result.ContentType == "image/png" || result.ContentType == "image/jpeg" || result.ContentType == "jpeg" || result.ContentType == "png")
        {
            return result;
        }
        else
        {
            await this.DisplayAlert("图片类型错误", "请选择新的图片", "确定");
            return null;
        }
    }
    /// <summary>
    /// Decodes the photo, fits it within 200 x 200 while keeping its aspect ratio (800 x 600
    /// becomes 200 x 150), and writes it to a new GUID-named file in the cache. It returns that
    /// path, or an empty string when the image can't be decoded.
    /// </summary>
    private async Task<string> CompressPhoto(FileResult result)
    {
        using Stream stream = await result.OpenReadAsync();
        Microsoft.Maui.Graphics.IImage? image;
        string extension = ".png"; // Save below writes PNG, whatever the picked file was
        string filename = Guid.NewGuid().ToString() + extension;
        string filePath = System.IO.Path.Combine(FileSystem.Current.CacheDirectory, filename);
        image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream);
        if (image != null)
        {
            Microsoft.Maui.Graphics.IImage newImg = image.Resize(200, 200, ResizeMode.Fit);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                newImg.Save(memoryStream);
                using (FileStream fs = System.IO.File.Create(filePath))
                {
                    byte[] bytes = memoryStream.ToArray();
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
        }

        // Nothing is written for an image that can't be decoded.
        return image != null ? filePath : "";
    }
    /// <summary>
    /// 请求访问相机权限　说明会使用录像功能
    /// </summary>
    /// <returns></returns>
    public async Task<bool> RequestCameraPermissions()
    {
        string str = string.Empty;
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        if (status != PermissionStatus.Granted)
        {
            var popup = new Popup();
            // Pixels divided by density give device-independent units: a 1080-pixel-wide screen at
            // density 3 is 360 units, so the popup is 324 wide and a fifth of the screen high.
            popup.Size = new Size(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.9, DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.2);
            popup.Color = Colors.White;
            popup.VerticalOptions = LayoutAlignment.End;

            VerticalStackLayout layout = new VerticalStackLayout();
            layout.Children.Add(new Label() { Margin = new(20), Text = "相机权限的使用说明", FontAttributes = FontAttributes.Bold });
            layout.Children.Add(new Label() { Margin = new(20, 0, 20, 0), Text = "我们将调用相机权限进行练琴视频录制。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。" });

            popup.Content = layout;
            // The popup task is not awaited, so the explanation stays on screen while the system
            // permission prompt runs, and it is closed once the prompt returns.
            Task task = this.ShowPopupAsync(popup);

            // 用户不允许授予访问相机权限，请求访问权限。
            PermissionStatus cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            popup.Close();
            // On denial the user is told where to enable the permission and false is returned; an
            // already granted permission skips the popup entirely.
            if (cameraStatus != PermissionStatus.Granted)
            {
                str += @"没有照相机权限，请在[设置>应用>权限管理>照相机]添加使用权限";
                await this.DisplayAlert("通知", $"{str}", "确认");
                return false;
            }
        }
        return true;
    }
    private async Task<FileResult?> TakePhoto()
    {
        // Without camera permission, or on a device that can't capture, null is returned and the
        // caller keeps the previous preview.
        if (!await RequestCameraPermissions())
            return null;
        // 调用 相机拍摄 来获取图片
        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult? photo = await MediaPicker.Default.CapturePhotoAsync();

            if (photo != null)
            {
                return photo;
            }
            return null;
        }
        else
        {
            return null;
        }
    }
    ///上传头像
    public String FtpUploadImage(String fullpath)
    {
        try
        {
            FileInfo file_info = new FileInfo(fullpath);
            // A missing or zero-length file is reported as an error without connecting to the
            // server.
            if (file_info.Exists && file_info.Length > 0)
            {
                FTPClient ftpclient = new FTPClient(FtpConstant.FtpIP, FtpConstant.HeadPicPath, FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);
                // The remote name is the local file name, which Button_Clicked relies on when it
                // builds the stored path.
                ftpclient.Put(fullpath, file_info.Name);
                return "";
            }
            else
            {
                return "上传文件不存在";
            }
        }
        catch (Exception ex)
        {
            // Any exception becomes its message text, so an empty string is the only success
            // result.
            return ex.Message;
        }

    }
    private async void btnTakePhoto_Clicked(object sender, EventArgs e)
    {
        // 拍照
        pickedPhoto = await TakePhoto();
        if (pickedPhoto != null)
        {
            // Only the overlay preview changes; the page avatar keeps its image until the photo is
            // confirmed.
            imgHeadPicFull.Source = ImageSource.FromFile(pickedPhoto.FullPath);
        }
    }

    private async void btnPickPhoto_Clicked(object sender, EventArgs e)
    {
        //选择图片
        pickedPhoto = await PickPhoto();
        if (pickedPhoto != null)
        {
            imgHeadPicFull.Source = ImageSource.FromFile(pickedPhoto.FullPath);
        }
    }

    private async void btnConfirmPhoto_Clicked(object sender, EventArgs e)
    {
        if (pickedPhoto != null)
        {
            // An empty path means decoding failed, and ImageUrl and the avatar then stay as they
            // were.
            string compressPath = await CompressPhoto(pickedPhoto);
            if (compressPath != "")
            {
                ImageUrl = compressPath;

                imgHeadPic.Source = ImageSource.FromFile(ImageUrl);
            }
        }
        // The overlay closes whether or not a photo was chosen or compressed.
        gridHeadPicFull.Scale = 1;
        await gridHeadPicFull.ScaleTo(0, 200);
        gridHeadPicFull.IsVisible = false;
    }

    async private void btnCancelPhoto_Clicked(object sender, EventArgs e)
    {
        // Cancel leaves pickedPhoto set, but nothing uses it, since opening the overlay again
        // clears it.
        gridHeadPicFull.Scale = 1;
        await gridHeadPicFull.ScaleTo(0, 200);
        gridHeadPicFull.IsVisible = false;
    }
}
