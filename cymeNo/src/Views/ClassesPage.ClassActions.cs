/*
 * Event handlers for the class actions on the classes page. They read the shared classViewModel
 * and its selectedClassItem. One handler builds a popup with the class details and an invite code
 * that can be copied or shared as a link. Others confirm and delete the selected class, or open
 * other Shell pages and pass them the view model, the selected class or the user as navigation
 * parameters.
 */
using CommunityToolkit.Maui.Views;
using cymeNo.ViewModels;
namespace cymeNo.Views;

public partial class ClassesPage : ContentPage
{
    [Obsolete]
    private async void imgBtnShareClass_Clicked(object sender, EventArgs e)
    {
        // Each missing link in the chain returns silently, because the popup below reads
        // InviteCode, CreateTime and Description from selectedClassItem.
        if (classViewModel == null) { return; }
        if (classViewModel.user == null) { return; }
        if (classViewModel.user.localUser == null) { return; }
        if (classViewModel.selectedClassItem == null) { return; }
        // The popup is square. The display width in pixels is divided by density to get
        // device-independent units, then scaled by 0.8. For example, 1080 px at density 2.75 gives
        // 392.7, so the popup is about 314.2 units on each side. The popup is kept in the page's
        // popup field.
        popup = new Popup
        {
            Size = new()
            {
                Width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.8,
                Height = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.8
            },
            Color = Color.FromRgb(0, 151, 167),
            CanBeDismissedByTappingOutsideOfPopup = true,
        };
        // The four equal star rows split the popup height into quarters: title, invite code,
        // creation time and description.
        Grid g = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition{ Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition{ Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition{ Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition{ Height=new GridLength(1,GridUnitType.Star)},
            },
            Margin = new(10),
        };
        HorizontalStackLayout titleView = new HorizontalStackLayout
        {
            HorizontalOptions=LayoutOptions.Center,
            Margin=new(10),
            Children =
            {
                new Label{Text = "班级信息"},
            }
        };
        Grid.SetRow(titleView, 0);
        g.Add(titleView);
        ImageButton copyButton = new ImageButton
        {
            WidthRequest = 30,
            HeightRequest = 30,
            VerticalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("copy.png"),
            Margin = new Thickness(10,0,10,0),
        };
        // Pressed and Released drive a scale pulse on the button, and Clicked does the actual
        // copy.
        copyButton.Pressed += H1imgbtncopy_Pressed;
        copyButton.Released += H1imgbtncopy_Released;
        copyButton.Clicked += H1imgbtncopy_Clicked;
        ImageButton shareButton = new ImageButton
        {
            WidthRequest = 30,
            HeightRequest = 30,
            VerticalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("wechat.png"),
        };
        shareButton.Clicked += H1imgbtnshare_Clicked;
        HorizontalStackLayout inviteCodeView = new HorizontalStackLayout
        {
            Margin = new(10),
            Children =
            {
                new Label{
                    VerticalOptions=LayoutOptions.Center,
                    Text = "邀请码：",
                },
                new Label{
                    VerticalOptions=LayoutOptions.Center,
                    Text = classViewModel.selectedClassItem.InviteCode,
                },
                copyButton,
                shareButton,
            }
        };
        Grid.SetRow(inviteCodeView, 1);
        g.Add(inviteCodeView);

        // The creation time is shown with zero-padded fields and a 24-hour clock.
        HorizontalStackLayout createTimeView = new HorizontalStackLayout
        {
            Margin = new(10),
            Children =
            {
                new Label{Text =  "创建时间：",},
                new Label{
                    Text = classViewModel.selectedClassItem.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                }
            }
        };
        Grid.SetRow(createTimeView, 2);
        g.Add(createTimeView);
        HorizontalStackLayout ClassDescriptionView = new HorizontalStackLayout
        {
            Margin = new(10),
            Children =
            {
                new Label{Text =  "班级说明：",},
                new Label{
                    Text = classViewModel.selectedClassItem.Description,
                }
            }
        };
        Grid.SetRow(ClassDescriptionView, 3);
        g.Add(ClassDescriptionView);

        popup.Content = g;
        // The awaited call finishes only when the popup closes, which includes a tap outside it.
        await this.ShowPopupAsync(popup);
    }

    /// <summary>
    /// Builds an invite link from the configured web URL with the selected class's invite code as
    /// the invitecode query value. The message names the teacher and puts the class name in
    /// brackets, and it serves as both the share text and the title.
    /// </summary>
    private async void H1imgbtnshare_Clicked(object? sender, EventArgs e)
    {
        if (classViewModel == null) { return; }
        if (classViewModel.user == null) { return; }
        if (classViewModel.user.localUser == null) { return; }
        if (classViewModel.selectedClassItem == null) { return; }

        string username = classViewModel.user.localUser.Name;
        string classname = classViewModel.selectedClassItem.Name;

        string url = Helper.FtpConstant.WebUrl + "/classinvite?invitecode=" + classViewModel.selectedClassItem.InviteCode;
        string text = username + "老师邀请你加入[" + classname + "]";

        await ShareUri(text, url, text);
    }

    /// <summary>
    /// Passes text, link and title to the platform share sheet in a single request.
    /// </summary>
    public async Task ShareUri(string text, string uri, string title)
    {
        await Share.Default.RequestAsync(new ShareTextRequest
        {
            Text = text,
            Uri = uri,
            Title = title,
        });
    }

    private void H1imgbtncopy_Clicked(object? sender, EventArgs e)
    {
        // Reads the invite code from the class selected at click time, not from a value captured
        // when the popup was built.
        Clipboard.Default.SetTextAsync(classViewModel.selectedClassItem.InviteCode);
    }

    /// <summary>
    /// Snaps to 1.5 and then animates back to 1 over 100 ms, which undoes the enlargement from
    /// Pressed.
    /// </summary>
    private void H1imgbtncopy_Released(object? sender, EventArgs e)
    {
        (sender as ImageButton).Scale = 1.5;
        (sender as ImageButton).ScaleTo(1, 100);
    }

    /// <summary>
    /// Starts from scale 1 and grows to 1.5 over 100 ms while the button is held.
    /// </summary>
    private void H1imgbtncopy_Pressed(object? sender, EventArgs e)
    {
        (sender as ImageButton).Scale = 1;
        (sender as ImageButton).ScaleTo(1.5, 100);
    }

    private void imgBtnReviewJoinClass_Clicked(object sender, EventArgs e)
    {
        // The view model instance itself goes under the key ClassesViewModel, so the review page
        // receives it through Shell query parameters.
        var parameters = new Dictionary<string, object>
        {
            {"ClassesViewModel",classViewModel },
        };
        Shell.Current.GoToAsync($"reviewJoinClassPage", true, parameters);
    }

    private void imgBtnAddClass_Clicked(object sender, EventArgs e)
    {
        var parameters = new Dictionary<string, object>
        {
            {"ClassesViewModel",classViewModel },
        };
        // Navigates with animation to the create page, passing the same view model.
        Shell.Current.GoToAsync($"createClassPage", true, parameters);
    }

    private async void imgBtnDeleteClass_Clicked(object sender, EventArgs e)
    {
        if (classViewModel == null) { return; }
        if (classViewModel.selectedClassItem == null) return;
        // The class is deleted only after the user picks the confirm button of the alert.
        if (await DisplayAlert("提醒！", "确认永久删除班级？", "确认", "取消"))
        {
            // The service call is awaited before the local removal. If it throws, the Remove line
            // is skipped and the class stays in ClassItems.
            await classViewModel.classService.CloseClass(classViewModel.selectedClassItem);
            classViewModel.ClassItems.Remove(classViewModel.selectedClassItem);
        }
    }

    private void imgBtnClassTeacherVideos_Clicked(object sender, EventArgs e)
    {
        if (classViewModel == null) { return; }
        if (classViewModel.selectedClassItem == null) { return; }
        // The videos page receives both the selected class and the page's user field.
        var parameters = new Dictionary<string, object>
        {
            {"SelectedClassItem",classViewModel.selectedClassItem },
            {"UserView",user }
        };
        Shell.Current.GoToAsync("classTeacherVideosPage", true, parameters);
    }
}
