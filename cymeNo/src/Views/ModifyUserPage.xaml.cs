/*
 * Lets the signed-in user change their name and head picture. The constructor fills the entries
 * and the small image from userViewModel.localUser. Tapping that image opens a full-size overlay,
 * where a photo is taken or picked into pickedPhoto. Confirming resizes that photo to a cached
 * PNG, uploads it over FTP, points localUser.ImageUrl at it and saves through ModifyUser. Only
 * after that save succeeds is the old picture deleted from the server. Results travel as strings:
 * the FTP helpers return an empty string on success, and ModifyUser returns a fixed success text
 * when the save took effect.
 */
using CommunityToolkit.Maui.Views;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class ModifyUserPage : ContentPage
{
    UserViewModel userViewModel;
    /// <summary>
    /// The photo chosen in the overlay, waiting for confirmation; it is cleared each time the
    /// overlay opens, so a choice from an earlier visit is never uploaded.
    /// </summary>
    FileResult pickedPhoto;

	public ModifyUserPage(UserViewModel u)
	{
        userViewModel = u;
		InitializeComponent();

        entryPhone.Text = userViewModel.localUser.PhoneNumber;
        entryNickName.Text = userViewModel.localUser.Name;
        // A missing or relative URL leaves the image at its XAML default instead of making the Uri
        // constructor throw.
        if (Uri.IsWellFormedUriString(userViewModel.localUser.FullPathImageUrl, UriKind.Absolute))
        {
            imgHeadPic.Source = ImageSource.FromUri(new System.Uri(userViewModel.localUser.FullPathImageUrl));
        }

        // 为 Image 添加点击事件处理程序
        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += HeadTapGestureRecognizer_Tapped;
        imgHeadPic.GestureRecognizers.Add(tapGestureRecognizer);
    }

    private async void HeadTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Only taps on imgHeadPic open the overlay.
        if (sender is not Image image || !ReferenceEquals(image, imgHeadPic))
            return;

        pickedPhoto = null;
        imgHeadPicFull.Source = imgHeadPic.Source;
        gridHeadPicFull.IsVisible = true;
        // Starting at scale 0 makes the overlay grow from nothing to full size over 200 ms.
        gridHeadPicFull.Scale = 0;
        await gridHeadPicFull.ScaleTo(1, 200);
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(entryNickName.Text))
        {
            labTip.Text = "请输入姓名";
            return;
        }

        // localUser is edited in place, so the old name is kept to roll back if the save does not
        // report success.
        User user = userViewModel.localUser;
        string oldName = user.Name;
        user.Name = entryNickName.Text;
        labTip.Text = await userViewModel.ModifyUser(user);
        // Any other returned text stays in labTip and is shown to the user as the reason.
        if (labTip.Text == "修改成功")
        {
            await Shell.Current.GoToAsync("..", true);
        }
        else
        {
            // Not saved on the server: the account keeps its name.
            user.Name = oldName;
        }
    }

    async Task<FileResult> PickPhoto()
    {
        var photo = await MediaPicker.PickPhotoAsync(
            new MediaPickerOptions { Title= "请选择图片" });
        if(photo == null)
        {
            return null;
        }
        // Accepts both full MIME types and the bare "jpeg"/"png" forms; any other type shows an
        // alert and counts as no pick.
        if (photo.ContentType == "image/png" || photo.ContentType == "image/jpeg" || photo.ContentType == "jpeg" || photo.ContentType == "png")
        {
            return photo;
        }
        else
        {
            await DisplayAlert("图片类型错误", "请选择新的图片", "确定");
            return null;
        }
    }

    /// <summary>
    /// Returns the path of the cached file, or an empty string when the stream cannot be decoded;
    /// the name is a new GUID, so every upload gets a distinct file name on the server.
    /// </summary>
    async Task<string> CompressPhoto(FileResult result)
    {
        using Stream stream = await result.OpenReadAsync();
        Microsoft.Maui.Graphics.IImage image;
        string ext = ".png"; // Save below writes PNG, whatever the picked file was
        string filename = Guid.NewGuid().ToString() + ext;
        string path = Path.Combine(FileSystem.Current.CacheDirectory, filename);
        image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream);
        if (image != null)
        {

            // Every head picture ends up 200 by 200, whatever the size of the source photo.
            var resizedImage = image.Resize(200, 200, ResizeMode.Bleed, false);
            using (var memoryStream = new MemoryStream())
            {
                // The image is encoded into memory first, then written whole to the cache file.
                resizedImage.Save(memoryStream);
                using (var fileStream = File.Create(path))
                {
                    byte[] bytes = memoryStream.ToArray();
                    fileStream.Write(bytes, 0, bytes.Length);
                }
            }
        }
        return image != null ? path : "";
    }
    async Task<FileResult> TakePhoto()
    {
        if (MediaPicker.Default.IsCaptureSupported)
        {
            var photo = await MediaPicker.Default.CapturePhotoAsync();
            if (photo != null)
            {
                return photo;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Uploads the file under its own name into FtpConstant.HeadPicPath. Returns "" on success and
    /// a message otherwise, including any exception text, so callers test for the empty string.
    /// </summary>
    public string FtpUploadImage(string fullpath)
    {
        try
        {
            var file = new FileInfo(fullpath);
            if (file.Exists && file.Length > 0)
            {
                FTPClient fc = new FTPClient(FtpConstant.FtpIP,
                                                FtpConstant.HeadPicPath,
                                                FtpConstant.FtpUserName,
                                                FtpConstant.FtpPassword,
                                                FtpConstant.FtpPort);
                fc.Put(fullpath, file.Name);
                return "";
            }
            else
            {
                return "上传文件不存在";
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }


    /// <summary>
    /// 删除ftp文件服务器的指定文件
    /// </summary>
    /// <param name="path">要删除的文件所在的ftp路径</param>
    /// <param name="filename">要删除的文件名称</param>
    public string FtpDeleteFile(string path, string filename)
    {
        try
        {
            // path is the server directory taken from the old ImageUrl, so the client is opened
            // there rather than at HeadPicPath.
            FTPClient client = new FTPClient(FtpConstant.FtpIP,
                                             path,
                                             FtpConstant.FtpUserName,
                                             FtpConstant.FtpPassword,
                                             FtpConstant.FtpPort);
            client.Delete(filename);
            return "";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Returns true at once when camera permission is already granted. Otherwise it shows an
    /// explanation popup while the system prompt is open and closes the popup afterwards. On
    /// refusal it alerts the user and returns false.
    /// </summary>
    public async Task<bool> RequestCameraPermissions()
    {
        string returnmsg = string.Empty;
        if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
        {
            // The popup is 90% of the screen width and 20% of its height in device-independent
            // units, found by dividing pixels by density.
            var popup = new CommunityToolkit.Maui.Views.Popup
            {
                Size = new Size(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.9, DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.2),
                Color = Colors.White,
                VerticalOptions = LayoutAlignment.Center
            };
            var popupStack = new VerticalStackLayout();
            var lab = new Label
            {
                Margin = new Thickness(20),
                Text = "相机权限的使用说明",
                FontAttributes = FontAttributes.Bold
            };
            var lab2 = new Label()
            {
                Margin = new Thickness(20, 0, 20, 0),
                Text = "我们将调用相机权限进行练琴视频录制。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。"
            };
            popupStack.Children.Add(lab);
            popupStack.Children.Add(lab2);
            popup.Content = popupStack;
            this.ShowPopupAsync(popup);
            var status = await Permissions.RequestAsync<Permissions.Camera>();
            popup.Close();
            if (status != PermissionStatus.Granted)
            {
                returnmsg = "没有照相机权限，请在[设置>应用>权限管理>照相机]添加使用权限";
                await DisplayAlert("通知", returnmsg, "确认");
                return false;
            }
        }
        return true;

    }

    private async void btnTakePhoto_Clicked(object sender, EventArgs e)
    {
        if (!await RequestCameraPermissions())
            return;
        // A null result, from cancelling or from a device without capture, keeps the overlay's
        // current picture.
        pickedPhoto = await TakePhoto();
        if (pickedPhoto != null)
            imgHeadPicFull.Source = ImageSource.FromFile(pickedPhoto.FullPath);
    }

    private async void btnPickPhoto_Clicked(object sender, EventArgs e)
    {
        pickedPhoto = await PickPhoto();
        if (pickedPhoto != null)
            imgHeadPicFull.Source = ImageSource.FromFile(pickedPhoto.FullPath);
    }

    private async void btnConfirmPhoto_Clicked(object sender, EventArgs e)
    {
        if (pickedPhoto != null)
        {
            var headpic = await CompressPhoto(pickedPhoto);

            // The upload runs only if compression produced a file; if either step fails, the
            // account and the old picture are left untouched and the overlay just closes.
            if (headpic != "" && FtpUploadImage(headpic) == "")
            {
                string oldfilename = userViewModel.localUser.ImageUrl;
                // For example, "/image/headpic/a.png" splits into the directory "/image/headpic"
                // and the name "a.png", which FtpDeleteFile takes as its two arguments.
                string oldpath = Path.GetDirectoryName(oldfilename);
                oldfilename = Path.GetFileName(oldfilename);

                imgHeadPic.Source = ImageSource.FromFile(headpic);
                //db更新users表中登陆者的image属性
                userViewModel.localUser.ImageUrl = "/image/headpic/" + Path.GetFileName(headpic);
                //删除原照片，只在新照片已存入账号之后
                if (await userViewModel.ModifyUser(userViewModel.localUser) == "修改成功"
                    && !string.IsNullOrEmpty(oldpath) && !string.IsNullOrEmpty(oldfilename))
                {
                    // This runs only after the save has succeeded and the old URL had both a
                    // directory and a file name, so a failed save never leaves the account
                    // pointing at a removed file.
                    FtpDeleteFile(oldpath, oldfilename);
                }
            }
        }

        // The overlay closes the same way whether or not a new picture was saved.
        gridHeadPicFull.Scale = 1;
        await gridHeadPicFull.ScaleTo(0, 200);
        gridHeadPicFull.IsVisible = false;
    }

    private async void btnCancelPhoto_Clicked(object sender, EventArgs e)
    {
        gridHeadPicFull.Scale = 1;
        await gridHeadPicFull.ScaleTo(0, 200);
        gridHeadPicFull.IsVisible = false;
    }
}
