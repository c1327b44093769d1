/*
 * Shows a user's classes, the members and the missions of a class, with a teacher layout or a
 * student layout once the shared UserViewModel reports a logged-in user. Login builds a new
 * ClassesViewModel, makes it the binding context and hooks its mission-detail event; Logout drops
 * it and hides the class buttons. The class list is reloaded by the App "Resumed" message while
 * the page is shown and by Shell navigation to this page from three top-level routes. Selections
 * and button taps hand the view model or the selected item to other Shell routes as navigation
 * parameters.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using cymeNo.ViewModels;
using cymeNo.Models;

namespace cymeNo.Views;

public partial class ClassesPage : ContentPage
{
    UserViewModel user;
    ClassesViewModel? classViewModel;
    /// <summary>
    /// Starts true so a Resumed message before the first Appearing does no reload; Appearing clears
    /// it and Disappearing sets it again.
    /// </summary>
    bool isDisappear = true;
    Popup popup;
    [Obsolete]
    public ClassesPage(UserViewModel u)
    {
        InitializeComponent();

        borderClassMissions.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);
        borderClassUsers.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);
        borderJoinClass.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);

        // Alpha 0 makes the list background fully transparent, so the border colour behind it
        // shows through.
        listViewMission.Background = Colors.White.WithAlpha(0);

        user = u;
        cvClassUsers.SelectionChanged += CvClassUsers_SelectionChanged;
        cvClasses.SelectionChanged += CvClasses_SelectionChanged;
        this.Appearing += ClassesPage_Appearing;
        this.Disappearing += ClassesPage_Disappearing;
        // Fires on every Shell navigation; Current_Navigated filters for arrivals at this page.
        Shell.Current.Navigated += Current_Navigated;
        // The login and logout messages switch the page between its two states.
        MessagingCenter.Subscribe<LoginPage>(this, "login", (sender) =>
        {
            Login();
        });
        MessagingCenter.Subscribe<SettingPage>(this, "logout", (sender) =>
        {
            Logout();
        });
        // Reloads only while the page is visible and a view model exists, that is, after Login.
        MessagingCenter.Subscribe<App>(this, "Resumed", (sender) =>
        {
            if (this.isDisappear)
                return;
            if (classViewModel == null)
                return;
            classViewModel.GetUserClasses();
        });

        // A user already logged in when the page is built gets no login message, so the view model
        // is built here.
        if (user != null && user.localUser != null && user.isLogin)
        {
            Login();
        }
    }

    private void Current_Navigated(object sender, ShellNavigatedEventArgs e)
    {
        // The exact string is compared, so only the absolute route counts. A previous location
        // outside the three listed routes, such as a route pushed on top of this page, leaves the
        // list as it is.
        if (e.Current.Location.OriginalString != "//ClassesPage")
            return;

        if (e.Previous.Location.OriginalString == "//MainPage" ||
            e.Previous.Location.OriginalString == "//BooksPage" ||
            e.Previous.Location.OriginalString == "//MyPage")
        {
            if (classViewModel == null)
                return;
            classViewModel.GetUserClasses();
        }
    }

    private void ClassesPage_Disappearing(object? sender, EventArgs e)
    {
        this.isDisappear = true;
    }

    private void ClassesPage_Appearing(object? sender, EventArgs e)
    {
        this.isDisappear = false;

        // Teachers skip this block, so their mission list keeps the visibility it already had.
        if (user != null && user.localUser != null && user.isLogin && !user.localUser.IsTeacher)
        {
            // VipValidDays of 0 or less shows the tip instead of the list; for example, 0 hides
            // the list and 1 shows it. The check runs on every Appearing, so a change is picked up
            // the next time the page is shown.
            if (user.localUser.VipValidDays <= 0)
            {
                labMissionTip.IsVisible = true;
                listViewMission.IsVisible = false;
            }
            else
            {
                labMissionTip.IsVisible = false;
                listViewMission.IsVisible = true;
            }
        }
    }
    private void Logout()
    {
        this.BindingContext = null;
        // The handlers that check classViewModel for null rely on this reset to do nothing after
        // logout.
        this.classViewModel = null;
        imgBtnShareClass.IsVisible = false;
        imgBtnReviewJoinClass.IsVisible = false;

        imgBtnAddClass.IsVisible = false;
        imgBtnDeleteClass.IsVisible = false;
        imgBtnJoinClass.IsVisible = false;
        cvClasses.EmptyView = "先加入班级";
    }
    private void Login()
    {
        if (user != null && user.localUser != null && user.isLogin)
        {
            // Each login builds a new view model, so a second login message replaces the binding
            // context with a fresh one.
            this.classViewModel = new ClassesViewModel(user);
            classViewModel.MissionDetailTappedEvent += ClassViewModel_MissionDetailTappedEvent;
            this.BindingContext = this.classViewModel;
            // Teachers get share, review, add and delete but not join. The student branch sets
            // only the join button, so the other buttons stay as Logout or the layout left them.
            if (user.localUser.IsTeacher)
            {
                imgBtnShareClass.IsVisible = true;
                imgBtnReviewJoinClass.IsVisible = true;
                imgBtnAddClass.IsVisible = true;
                imgBtnDeleteClass.IsVisible = true;
                imgBtnJoinClass.IsVisible = false;
                cvClasses.EmptyView = "先创建班级\r\n分享班级，邀请学生";
            }
            else
            {
                imgBtnJoinClass.IsVisible = true;
                cvClasses.EmptyView = "先加入班级\r\n请向你的老师获取邀请码";
            }
        }
    }

    private async void ClassViewModel_MissionDetailTappedEvent(object? sender, Mission e)
    {
        // A new popup is built for each tap; this local shadows the popup field.
        Popup popup = new Popup();
        // Pixel size divided by density gives device-independent units. For example, 1080 by 2400
        // pixels at density 3 is 360 by 800 units, giving a popup 288 wide and 400 high.
        popup.Size =
           new Size(DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.8,
           DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.5);
        // The double overload takes components from 0 to 1. Here 151/255 ≈ 0.592 and 167/255 ≈
        // 0.655, the same teal as "#0097A7" on the borders.
        popup.Color =
            Color.FromRgb(0, 0.592, 0.655);
        popup.CanBeDismissedByTappingOutsideOfPopup = true;
        // Eight equal star rows, one per detail line; each grid.Add below puts its line in column 0
        // at the matching row index 0 to 7.
        var grid = new Grid()
        {
            RowDefinitions =
            {
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Star)},
            }
        };

        grid.Margin = new Thickness(10);

        var horStackLayout1 = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            Margin= new Thickness(10),
            Children =
            {
                new Label(){ Text="任务详情"}
            }
        };

        grid.Add(horStackLayout1, 0, 0);

        //任务名称
        var horStackLayout2 = new HorizontalStackLayout
        {
            
            Margin = new Thickness(10),
            Children =
            {
                new Label(){ VerticalOptions=LayoutOptions.Center, Text="任务名称："},
                new Label(){VerticalOptions=LayoutOptions.Center, Text="《"+e.Name+"》  ♪"+e.Tempo.ToString(),LineBreakMode=LineBreakMode.MiddleTruncation}
            }
        };

        grid.Add(horStackLayout2, 0, 1);

        //老师班级
        var horStackLayout3 = new HorizontalStackLayout
        {

            Margin = new Thickness(10),
            Children =
            {
                new Label(){ Text="老师班级："},
                new Label(){ Text=e.TeacherName+" ["+e.ClassName+"]"}
            }
        };

        grid.Add(horStackLayout3, 0, 2);

        //练习内容
        var horStackLayout4 = new HorizontalStackLayout
        {
            Margin = new Thickness(10),
            Children =
            {
                new Label(){ Text="练习内容："},
                new Label(){ LineBreakMode = LineBreakMode.MiddleTruncation }
            }
        };
        // A NeedScores of 0 shows the measure string. Any other value shows a whole-score repeat
        // count; for example, 3 puts "3" into the label.
        if (e.NeedScores == 0)
        {
            (horStackLayout4.Children[1] as Label).Text = e.StringMeasures;
        }
        else
        {
            (horStackLayout4.Children[1] as Label).Text = "整谱练习" + e.NeedScores.ToString() + "遍";
        }

        grid.Add(horStackLayout4, 0, 3);

        //练习模式
        var horStackLayout5 = new HorizontalStackLayout
        {
            Margin = new Thickness(10),
            Children =
            {
                new Label(){VerticalOptions=LayoutOptions.Center, Text="练习模式："},
                new Label(){ VerticalOptions=LayoutOptions.Center }
            }
        };

        // An empty NeedNotes picks the first mode label. Any other value picks the second,
        // including null, because null does not equal "".
        if (e.NeedNotes == "")
        {
            (horStackLayout5.Children[1] as Label).Text = "跟奏练习";
        }
        else
        {
            (horStackLayout5.Children[1] as Label).Text = "盲奏练习";
        }

        grid.Add(horStackLayout5, 0, 4);

        //开始时间
        var horStackLayout6 = new HorizontalStackLayout
        {
            Margin = new Thickness(10),
            Children =
            {
                new Label(){ Text="开始时间："},
                new Label(){ Text=e.CreateTime.ToString("yyyy-MM-dd HH:mm")}
            }
        };

        grid.Add(horStackLayout6, 0, 5);

        //结束时间
        var horStackLayout7 = new HorizontalStackLayout
        {
            Margin = new Thickness(10),
            Children =
            {
                new Label(){ Text="结束时间："},
                new Label(){ Text=e.EndTime.ToString("yyyy-MM-dd HH:mm")}
            }
        };

        grid.Add(horStackLayout7, 0, 6);

        //任务描述
        var horStackLayout8 = new HorizontalStackLayout
        {
            Margin = new Thickness(10),
            Children =
            {
                new Label(){ Text="任务描述："},
                new Label(){ Text=e.Description,LineBreakMode=LineBreakMode.MiddleTruncation}
            }
        };

        grid.Add(horStackLayout8, 0, 7);


        popup.Content = grid;
        // The await completes when the popup is dismissed, which tapping outside it allows.
        await this.ShowPopupAsync(popup);
    }

    private async void CvClasses_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is ClassItem item)
        {
            // Members load first and are awaited, then the mission load starts without being
            // awaited.
            await classViewModel.GetClassUser(item.Id);
            classViewModel.GetClassMissions(item.Id);
        }
    }

    private void CvClassUsers_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is User user)
        {
            // The target page reads the selected member under the key "UserItem".
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object> { { "UserItem", user } };
            // The navigation is not awaited, so the selection is cleared at once.
            Shell.Current.GoToAsync("userRecordsPage", true, keyValuePairs);
            // Clearing the selection lets the same member be tapped again. The SelectionChanged it
            // raises carries no User, so the pattern match ignores it.
            cvClassUsers.SelectedItem = null;
        }
    }

    private void imgBtnClassMissions_Clicked(object sender, EventArgs e)
    {
        // Only the login flag is checked; classViewModel is passed on as it is.
        if (user == null || !user.isLogin)
            return;
        Dictionary<string, object> keyValuePairs = new Dictionary<string, object> {
            { "ClassesViewModel", classViewModel}
            };
        Shell.Current.GoToAsync("classMissionsPage", true, keyValuePairs);
    }

    private void imgBtnClassUsers_Clicked(object sender, EventArgs e)
    {
        if (user == null || !user.isLogin)
            return;
        Dictionary<string, object> keyValuePairs = new Dictionary<string, object> {
            { "ClassesViewModel", classViewModel}
        };
        Shell.Current.GoToAsync("classUsersPage", true, keyValuePairs);
    }

    private void imgBtnUserClasses_Clicked(object sender, EventArgs e)
    {
        if (user == null || !user.isLogin)
            return;
        Dictionary<string, object> keyValuePairs = new Dictionary<string, object> {
            { "ClassesViewModel", classViewModel }
            };
        Shell.Current.GoToAsync("userClassesPage", true, keyValuePairs);
    }

    private void listViewMission_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Any change of mission selection reloads progress; the event arguments are not read.
        classViewModel.LoadClassUserMissionProgress();
    }

    private void imgBtnJoinClass_Clicked(object sender, EventArgs e)
    {
        // No parameters and no login check; Login shows this button only to logged-in students.
        Shell.Current.GoToAsync("joinClassPage", true);
    }

    private void imgBtnChart_Clicked(object sender, EventArgs e)
    {
        // Chart and video pages both need a selected class as well as a view model.
        if (classViewModel == null || classViewModel.selectedClassItem == null)
            return;
        Dictionary<string, object> keyValuePairs = new Dictionary<string, object> {
            { "ClassesViewModel", classViewModel }
            };
        Shell.Current.GoToAsync("classRecordsPage", true, keyValuePairs);
    }

    private void imageTapGes_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is Image image)
        {
            imgPreview.Source = image.Source;
            imgPreview.IsVisible = true;
            // The preview starts at scale 0 and grows to full size over 200 ms; the animation is
            // not awaited.
            imgPreview.Scale = 0;
            imgPreview.ScaleTo(1.0, 200);
        }
    }

    private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
    {
        // Resets to full size before shrinking; visibility is turned off once the shrink is seen.
        imgPreview.Scale = 1;
        await imgPreview.ScaleTo(0, 200);
        // Hidden only after the await, so the shrink animation stays visible until it ends.
        imgPreview.IsVisible = false;
    }

    private void imgBtnClassUserVideos_Clicked(object sender, EventArgs e)
    {
        if (classViewModel == null || classViewModel.selectedClassItem == null)
            return;
        // Only the selected class item is passed here, not the whole view model.
        Dictionary<string, object> keyValuePairs = new Dictionary<string, object> {
            { "SelectedClassItem", classViewModel.selectedClassItem }
            };
        Shell.Current.GoToAsync("usersVideosPage", true, keyValuePairs);
    }
}
