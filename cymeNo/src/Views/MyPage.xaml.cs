/*
 * Runs the user's profile page. On Appearing, and on an App "Resumed" message while the page is
 * shown, it shows either a login button or the VIP card list, then fills the nickname, head
 * picture, star count and VIP validity from userViewModel. The settings cell is flagged when the
 * server reports a different app version. Tapping the head picture opens an overlay where a photo
 * is taken or picked, shrunk to a 200×200 PNG in the cache directory and uploaded by FTP. The
 * photo is then saved on the account, and only after that is the old server file deleted.
 * Navigation cells and card selection go through Shell, most of them only for a logged-in user.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class MyPage : ContentPage
{
	/// <summary>
	/// Holds the login state and localUser, is supplied by the caller, and is read by nearly every
	/// handler below.
	/// </summary>
	private UserViewModel userViewModel;
	/// <summary>
	/// Cards the user already bought, fetched in LoadUserVipCard and used only to count purchases
	/// per card.
	/// </summary>
	private List<UserVipCard> userVipCards;
	private UserVipCardService userVipCardService;
	/// <summary>
	/// Bound to cvVipCards in the constructor and passed whole to the purchase page when a card is
	/// chosen.
	/// </summary>
	private VipCardsViewModel vipCardsViewModel { get; set; }

	/// <summary>
	/// Photo chosen in the overlay; cleared whenever the overlay opens, so Confirm acts only on a
	/// photo picked during this opening.
	/// </summary>
	private FileResult pickedPhoto;

	/// <summary>
	/// Current version reported by the server; stays null until GetCurVersion's request returns,
	/// and is forwarded to the settings page.
	/// </summary>
	private VersionItem curVersion;
	/// <summary>
	/// Starts true so a "Resumed" message that arrives before the first Appearing changes nothing.
	/// </summary>
	private bool isDisappear = true;
	public MyPage(UserViewModel u)
	{
		InitializeComponent();
		userVipCardService = new UserVipCardService();
		// Alpha 0 makes the table background fully transparent.
		tableView.Background = Colors.White.WithAlpha(0);
        userViewModel = u;
        vipCardsViewModel = new VipCardsViewModel();
        cvVipCards.BindingContext = vipCardsViewModel;
        this.Appearing += MyPage_Appearing;
		this.Disappearing += MyPage_Disappearing;

		// Runs once here, so the card size follows the display as it is at construction.
		ResizeVipCard();

		var tapGestureRecognizer = new TapGestureRecognizer();
		tapGestureRecognizer.Tapped += HeadTapGestureRecognizer_Tapped;
		imgHeadPic.GestureRecognizers.Add(tapGestureRecognizer);

		// Not awaited; construction finishes while the version request is still running.
		GetCurVersion();

		// The handler body repeats MyPage_Appearing's refresh, so a change to one should be
		// mirrored in the other.
		MessagingCenter.Subscribe<App>(this, "Resumed", (sender) =>
		{
			// While the page is hidden the refresh is skipped; the next Appearing performs it
			// instead.
			if(isDisappear)
			{ return; }
			if (userViewModel.isLogin)
			{
				btnLogin.IsVisible = false;
				cvVipCards.IsVisible = true;
				UpdateVipValidDays();
				LoadUserVipCard();
			}
			else
			{
				btnLogin.IsVisible = true;
				vipCardsViewModel.GetVipCards();
				cvVipCards.IsVisible = false;
			}

			if (userViewModel != null && userViewModel.localUser != null)
			{
				labNickName.Text = userViewModel.localUser.Name;
				if (Uri.IsWellFormedUriString(userViewModel.localUser.FullPathImageUrl, UriKind.Absolute))
				{
					imgHeadPic.Source = ImageSource.FromUri(new Uri(userViewModel.localUser.FullPathImageUrl));
				}
				LoadUserStars();
			}
		});
	}

    private void MyPage_Disappearing(object sender, EventArgs e)
    {
		isDisappear = true;
    }

    private async void GetCurVersion()
	{
		// Versions are compared as plain strings, so any difference from curVersion.Version, older
		// or newer, counts as a new version.
		string appversion = Microsoft.Maui.ApplicationModel.AppInfo.Version.ToString();
		string appinfoStr = "android";
		VersionService vs = new VersionService();
		curVersion = await vs.GetCurVersion(appinfoStr);
        if (curVersion != null)
        {
            if (appversion != curVersion.Version)
			{
				// The code after the await may not run on the UI thread, so the cell text is set
				// through the main thread.
				MainThread.BeginInvokeOnMainThread(new Action(() =>
				{
					textCellSetting.Text = "设置(发现新版本)";
				}));
			}
		}
	}

	private async void HeadTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{
		if (sender as Image == imgHeadPic)
		{
			pickedPhoto = null;
			imgHeadPicFull.Source = imgHeadPic.Source;
			gridHeadPicFull.IsVisible = true;
			// The overlay grows from scale 0 to full size in 200 ms; Confirm and Cancel run the
			// same animation in reverse.
			gridHeadPicFull.Scale = 0;
			await gridHeadPicFull.ScaleTo(1, 200);
        }
    }
    public void ResizeVipCard()
    {
        // Pixels divided by density give device-independent units. For example, 1080 px at density
        // 3 gives 360, so the card becomes 340 wide and 340*220/380 ≈ 196.8 high. Only portrait (w
        // < h) resizes; in landscape the card keeps its XAML size.
        var w = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Width / Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density;
        var h = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Height / Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density;
        if (w < h)
        {
            borderVipCard.WidthRequest = w - 20;
            borderVipCard.HeightRequest = (w - 20) * 220 / 380;
        }
    }
	private void UpdateVipValidDays()
	{
        if (userViewModel == null || userViewModel.localUser == null)
            return;
        // Non-teachers see their VIP days and end date. Teachers get the unlimited text with the
        // card grid hidden.
        if(!userViewModel.localUser.IsTeacher)
        {
            gridVIPCard.IsVisible = true;
            labVipValidDays.Text = "VIP有效期还剩" + userViewModel.localUser.VipValidDays.ToString() + "天";
            labVipEndDay.Text = "有效期至：" + userViewModel.localUser.VipTime.ToString("yyyy年MM月dd日");
            // Zero or negative remaining days show the expired style and suffix.
            if (userViewModel.localUser.VipValidDays > 0)
            {
                borderVipCard.BackgroundColor = Colors.Goldenrod;
                labVIP.TextColor = Colors.Blue;
            }
            else
            {
                borderVipCard.BackgroundColor = Colors.LightBlue;
                labVipValidDays.Text = labVipValidDays.Text + "（已失效）";
                labVIP.TextColor = Colors.Gray;
            }
        }
        else
        {
            borderVipCard.BackgroundColor = Colors.Goldenrod;
            labVipValidDays.Text = "";
            labVipEndDay.Text = "有效期至：无限期";
            gridVIPCard.IsVisible = false;
        }
    }

    private void MyPage_Appearing(object sender, EventArgs e)
	{
		isDisappear = false;
		// When logged in, the cards are shown with purchase counts. When logged out, the card list
		// is still loaded, though it stays hidden behind the login button.
		if (userViewModel.isLogin)
		{
			btnLogin.IsVisible = false;
			cvVipCards.IsVisible = true;
            UpdateVipValidDays();
			LoadUserVipCard();
		}
		else
		{
			btnLogin.IsVisible = true;
			vipCardsViewModel.GetVipCards();
			cvVipCards.IsVisible = false;
        }

        if (userViewModel != null && userViewModel.localUser != null)
        {
            labNickName.Text = userViewModel.localUser.Name;
            // The head picture changes only when FullPathImageUrl is a well-formed absolute URI;
            // otherwise the current source is kept.
            if (Uri.IsWellFormedUriString(userViewModel.localUser.FullPathImageUrl, UriKind.Absolute))
            {
                imgHeadPic.Source = ImageSource.FromUri(new Uri(userViewModel.localUser.FullPathImageUrl));
            }
            LoadUserStars();
        }
    }

	/// <summary>
	/// Nothing is loaded for teachers or logged-out users, so BuyedTimes keeps its previous values.
	/// </summary>
	private async void LoadUserVipCard()
	{
		if (userViewModel == null || userViewModel.localUser == null || !userViewModel.isLogin)
			return;
        if (userViewModel.localUser.IsTeacher)
        {
            return;
        }
        userVipCards = await userVipCardService.GetUserVipCards(userViewModel.localUser.Id);
        // The card list is reloaded on every call so BuyedTimes is computed on fresh objects.
        await vipCardsViewModel.GetVipCards();
        if (userVipCards != null)
        {
            if ((userVipCards.Count > 0) && (vipCardsViewModel.vipCards != null) && (vipCardsViewModel.vipCards.Count > 0))
            {
                // Each card's BuyedTimes is the number of user records whose VipCardId matches it.
                // For example, three records, two with VipCardId 5, give card 5 a count of 2 and
                // the others 0. Counts are set only when the user has at least one record.
                foreach (var vipCard in vipCardsViewModel.vipCards)
				{ vipCard.BuyedTimes = userVipCards.Where(p => p.VipCardId == vipCard.Id).ToList().Count; }
            }
        }
    }

    private async void LoadUserStars()
    {
		RecordItemService recordItemService = new RecordItemService();
		// The record's Notes value is shown as the star count; a null record leaves the label
		// unchanged.
		RecordItem recordItem = await recordItemService.GetUserStars(userViewModel.localUser.Id);
		if (recordItem == null)
			return;
		labStars.Text = recordItem.Notes.ToString();
    }
    private void btnLogin_Clicked(object sender, EventArgs e)
    {
        Shell.Current.GoToAsync("loginPage");
    }

    /// <summary>
    /// This and the following navigation cells silently do nothing for a logged-out user.
    /// </summary>
    private void viewCellUserVideo_Tapped(object sender, EventArgs e)
    {
		if (!userViewModel.isLogin)
		{
			return;
		}
		Shell.Current.GoToAsync("userVideoPage");
    }

	private void viewCellUserManual_Tapped(object sender, EventArgs e)
	{
        if (!userViewModel.isLogin)
        {
            return;
        }
        Shell.Current.GoToAsync("userManualPage");
    }

    private void viewCellSetting_Tapped(object sender, EventArgs e)
    {
        if (!userViewModel.isLogin)
        {
            return;
        }
        // curVersion goes to the settings page as "CurVersion"; it is null if the version request
        // has not finished.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "CurVersion", curVersion }
        };
        Shell.Current.GoToAsync("settingPage", true, parameters);
    }

	private void viewCellTools_Tapped(object sender, EventArgs e)
    {
        if (!userViewModel.isLogin)
        {
            return;
        }
        Shell.Current.GoToAsync("tunerPage");
    }
    private async Task<FileResult> PickPhoto()
    {
        FileResult result = await MediaPicker.PickPhotoAsync(
            new MediaPickerOptions
            {
                Title = "请选择图片"
            });
        if (result == null)
        { return null; }
        // Only these four content types are accepted; any other shows an alert and yields null,
        // the same as a cancelled pick.
        if (result.ContentType != "image/png" && result.ContentType != "image/jpeg"
            && result.ContentType != "jpeg" && result.ContentType != "png")
        {
            await DisplayAlert("图片类型错误", "请选择新的图片", "确定");
            return null;
        }
        return result;
    }
    private async Task<string> CompressPhoto(FileResult result)
    {
        //压缩文件
        using var stream = await result.OpenReadAsync();
        using var image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream);
        var ext = ".png"; // Save below writes PNG, whatever the picked file was
        // A GUID name gives a new file on each confirm; this name becomes both the uploaded file
        // name and part of ImageUrl.
        var filename = Guid.NewGuid().ToString() + ext;
        var localPath = Path.Combine(FileSystem.Current.CacheDirectory, filename);
        if (image != null)
        {
            // Resizes to 200×200 in Bleed mode; the false argument keeps the source image, which
            // the using statement disposes.
            var newImage = image.Resize(200, 200, ResizeMode.Bleed, false);
            using var memoryStream = new MemoryStream();
            newImage.Save(memoryStream);

            // 将MemoryStream中的数据写出到本地文件
            using var fileStream = File.Create(localPath);
            byte[] imageData = memoryStream.ToArray();
            fileStream.Write(imageData, 0, imageData.Length);
        }
        // An empty string tells the caller the picked file could not be decoded and no file was
        // written.
        return image != null ? localPath : "";
    }
    public async Task<bool> RequestCameraPermissions()
    {
        string s = "";
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        // Only when camera access is not yet granted: a popup explaining its use stays open during
        // the system request and is closed after the answer.
        if (status != PermissionStatus.Granted)
        {
            Popup popup = new Popup
            {
                // Width and Height properties are measured in device-independent points.
                Size = new Microsoft.Maui.Graphics.Size(Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Width / Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Density * 0.9,
                        Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Height / Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Density * 0.2),
                Color = Colors.White,
                VerticalOptions = LayoutAlignment.Center,
                Content = new VerticalStackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Margin = new Thickness(20),
                            Text = "相机权限的使用说明",
                            FontAttributes = FontAttributes.Bold,
                        },
                        new Label
                        {
							Margin = new Thickness(20,0,20,0),
                            Text = "我们将调用相机权限进行练琴视频录制。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。",
                        }
                    }
                }
            };
            this.ShowPopupAsync(popup);
            status = await Permissions.RequestAsync<Permissions.Camera>();
            popup.Close();
            // On denial the user is pointed to the system settings and the caller gets false, so
            // no capture starts.
            if (status != PermissionStatus.Granted)
            {
                s = "没有照相机权限，请在[设置>应用>权限管理>照相机]添加使用权限";
                await DisplayAlert("通知", s, "确认");
                return false;
            }

        }
        return true;
    }
    private async Task<FileResult> TakePhoto()
    {
        //照相机
        if (!await RequestCameraPermissions())
            return null;
        // On devices that cannot capture, null is returned without any message.
        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult photo = await MediaPicker.Default.CapturePhotoAsync();

            if (photo == null)
                return null;
            return photo;
        }
        return null;
    }

    /// <summary>
    /// Returns "" on success and an error text otherwise; callers treat exactly "" as success.
    /// Missing or empty files are rejected before any connection.
    /// </summary>
    public string FtpUploadImage(string fullpath)
    {
        try
        {
            FileInfo fileInfo = new FileInfo(fullpath);
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                // Uploads into FtpConstant.HeadPicPath under the local file's own name.
                FTPClient ftpClient = new FTPClient(FtpConstant.FtpIP, FtpConstant.HeadPicPath,
					FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);
                ftpClient.Put(fullpath, fileInfo.Name);
                return "";
            }
            else
                return "上传文件不存在";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Same return convention as FtpUploadImage; path is the directory part of the old ImageUrl.
    /// </summary>
    public string FtpDeleteFile(string path, string filename)
    {
        try
        {
			FTPClient ftpClient = new FTPClient(FtpConstant.FtpIP, path,
				FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);
			ftpClient.Delete(filename);
            return "";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    private async void btnTakePhoto_Clicked(object sender, EventArgs e)
    {
        pickedPhoto = await TakePhoto();
        if (pickedPhoto != null)
        {
            // Only the overlay preview changes; the page's head picture waits for Confirm.
            imgHeadPicFull.Source = ImageSource.FromFile(pickedPhoto.FullPath);
        }
    }

    private async void btnPickPhoto_Clicked(object sender, EventArgs e)
    {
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
            string localPath = await CompressPhoto(pickedPhoto);
            // The upload runs only if compression produced a file, and the account is changed only
            // if the upload returned "".
            if ((localPath != "") && (FtpUploadImage(localPath) == ""))
            {
                string oldpath;
                string oldfilename;
                // The old URL is read before ImageUrl is overwritten so its directory and name can
                // be used for deletion.
                string oldimageurl = userViewModel.localUser.ImageUrl;
                oldpath = Path.GetDirectoryName(oldimageurl);
                oldfilename = Path.GetFileName(oldimageurl);
                // The header shows the local file at once, before ModifyUser returns.
                imgHeadPic.Source = ImageSource.FromFile(localPath);
                // ImageUrl becomes a relative path under /image/headpic/ with the uploaded file
                // name.
                userViewModel.localUser.ImageUrl = "/image/headpic/" + Path.GetFileName(localPath);
                // The old picture goes only once the new one is saved on the account.
                if (await userViewModel.ModifyUser(userViewModel.localUser) == "修改成功"
                    && !string.IsNullOrEmpty(oldpath) && !string.IsNullOrEmpty(oldfilename))
                {FtpDeleteFile(oldpath, oldfilename);}
            }
        }
        // The overlay closes whether or not anything was saved.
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

    /// <summary>
    /// Every path clears SelectedItem so the same card can be tapped again.
    /// </summary>
    private void cvVipCards_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
		if (cvVipCards.SelectedItem == null)
			return;
        if (!userViewModel.isLogin)
        {
            cvVipCards.SelectedItem = null;
            return;
        }
        vipCardsViewModel.selectedVipCard = (VipCard)cvVipCards.SelectedItem;
        // A card whose purchase count has reached MaxBuyTimes cannot be opened.
        if (vipCardsViewModel.selectedVipCard.MaxBuyTimes <= vipCardsViewModel.selectedVipCard.BuyedTimes)
        {
            cvVipCards.SelectedItem = null;
            return;
        }
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "VipCards", vipCardsViewModel }
        };
        // The purchase page receives the whole view model with selectedVipCard already set.
        Shell.Current.GoToAsync("buyVipCardPage", true, parameters);
        cvVipCards.SelectedItem = null;
    }
}
