/*
 * Drives the app's home screen for a user passed in at construction. It shows either a teacher
 * view (join-class requests and teacher missions) or a student view (missions and week/month/year
 * practice records), and it forces the light theme. The constructor builds the view models, item
 * templates and styling, then subscribes to page lifecycle events and to "login", "logout" and
 * "Resumed" messages. Appearing, the Resumed message and FirstLogin all branch on the same user
 * state (localUser, isLogin, IsTeacher) to choose what to load, and the isDisappear flag stops
 * Resumed from refreshing while the page is hidden. On each navigation to the page, an agreement
 * popup appears unless SQLite already holds an agreement row.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using cymeNo.Controls;
using cymeNo.Data;
using cymeNo.Models;
using cymeNo.ViewModels;
using Microsoft.Maui.Controls.Internals;

namespace cymeNo.Views;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Shared by every handler below; each refresh first checks that it, its localUser and isLogin
    /// are set before loading mission data.
    /// </summary>
    public UserViewModel user; //当前用户
    MainViewModel mainViewModel;
    ClassesViewModel classesViewModel;
    UserVideoViewModel userVideoViewModel;
    public MainPage(UserViewModel u)
    {

        userVideoViewModel = new UserVideoViewModel();
        // Item height is a third of the screen width in device-independent units, e.g. 1080 px at
        // density 3 gives 360 / 3 = 120.
        userVideoViewModel.ItemHeight = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density / 3;
        // The named elements used from here on are created by InitializeComponent, so the
        // template, colour and width setup must stay after it.
        InitializeComponent();
        // The lambda runs once per generated item, and each item template receives this page's
        // name scope.
        listViewUserMissions.ItemTemplate = new DataTemplate(() => new UserMissionTemplate { pageScope = NameScope.GetNameScope(this) }.LoadDataTemplate());
        listViewTeacherMissions.ItemTemplate = new DataTemplate(() => new TeacherMissionTemplate { pageScope = NameScope.GetNameScope(this) }.LoadDataTemplate());
        cvVideos.ItemTemplate = new DataTemplate(LoadDataTemplate);
        // The same teal at 60% opacity goes on the four section borders; the three lists below get
        // a fully transparent background so the border colour shows through.
        borderTeacherMissions.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);
        borderMissionUsersVideos.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);
        borderJoinClass.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);
        borderUserMissions.BackgroundColor = Color.FromArgb("#0097A7").WithAlpha(0.6f);
        listViewUserMissions.Background = Colors.White.WithAlpha(0);
        listViewJoinClass.Background = Colors.White.WithAlpha(0);
        listViewTeacherMissions.Background = Colors.White.WithAlpha(0);
        // The tab control spans the screen width in device-independent units minus 30, e.g. 360 -
        // 30 = 330.
        segTab.WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 30;
        user = u;
        mainViewModel = new MainViewModel(user);
        classesViewModel = new ClassesViewModel(user);
        // The video collection binds to its own view model, while the rest of the page binds to
        // mainViewModel.
        cvVideos.BindingContext = userVideoViewModel;
        this.BindingContext = mainViewModel;
        this.Appearing += MainPage_Appearing;
        this.Disappearing += MainPage_Disappearing;
        this.NavigatedTo += MainPage_NavigatedTo;
        mainViewModel.MissionDetailTappedEvent += MainViewModel_MissionDetailTappedEvent;
        //周数据
        var tap = new TapGestureRecognizer();
        tap.NumberOfTapsRequired = 1;
        // One recognizer instance is shared by all three period borders; the handler tells them
        // apart by the sender's StyleId.
        tap.Tapped += TapGestureRecognizer_Tapped;
        this.borderWeek.GestureRecognizers.Add(tap);
        this.borderMonth.GestureRecognizers.Add(tap);
        this.borderYear.GestureRecognizers.Add(tap);

        //监听登录事件
        MessagingCenter.Subscribe<LoginPage>(this, "login", (sender) =>
        {
            Login();
        });

        //监听退出登录事件
        MessagingCenter.Subscribe<SettingPage>(this, "logout", (sender) =>
        {
            Logout();
        });
        //第一次进入主页时自动登录
        if (user != null)
        {
            FirstLogin();
        }
        //监听从后台切回前台时进入的方法
        MessagingCenter.Subscribe<App>(this, "Resumed", (sender) =>
        {
            SetThemeLight();
            // isDisappear starts true and is cleared only in Appearing, so a resume before the
            // page first appears, or while it is hidden, refreshes nothing.
            if (isDisappear == true)
            {
                return;
            }
            //刷新数据
            if (user != null && user.localUser != null && user.isLogin)
            {
                // This mirrors the Appearing refresh, except that the VIP-days visibility check is
                // not repeated here.
                if (user.localUser.IsTeacher == true)
                {
                    //禁用入班按钮
                    btnReject.IsEnabled = false;
                    btnAgree.IsEnabled = false;
                    mainViewModel.GetTeacherJoinClass();
                    mainViewModel.GetTeacherMissions();
                }
                else
                {
                    mainViewModel.GetUserMissions();
                    mainViewModel.GetUserRecords("week");
                    PressWeek();
                }
            }
        });
        // Any system theme change is switched straight back to light.
        Application.Current.RequestedThemeChanged += (s, a) =>
        {
            SetThemeLight();
        };
        SetThemeLight();

    }

    private void MainPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        //显示同意协议弹出框
        AgreementPopup();
    }

    private bool Agreemented = false;
    /// <summary>
    /// Because this is async void, callers do not wait for it. The flag is set only once a stored
    /// agreement is found, so after an acceptance the next navigation reads the saved row and stops
    /// showing the popup, while a refusal lets the popup appear again next time.
    /// </summary>
    private async void AgreementPopup()
    {
        if (Agreemented)
        {
            return;
        }
        SqliteDatabase sqliteDatabase = new SqliteDatabase();
        var agreements = await sqliteDatabase.GetAgreementItemAsync();
        if (agreements != null && agreements.Count > 0)
        {
            Agreemented = true;
            return;
        }

        AgreementPopup popup = new AgreementPopup();
        // The popup is 90% of the screen width and 70% of its height in device-independent units,
        // e.g. 360 x 800 gives 324 x 560.
        popup.Size = new Size(DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.9, DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.7);
        popup.Color = Colors.White;

        // The user must answer through the popup's own controls.
        popup.CanBeDismissedByTappingOutsideOfPopup = false;
        var result = await this.ShowPopupAsync(popup);
        // Convert.ToBoolean turns a null result into false, so only an explicit true result stores
        // an agreement.
        var status = Convert.ToBoolean(result);
        if (status == true)
        {
            Agreement a = new Agreement();
            a.UserAgreement = true;
            a.PrivateAgreement = true;
            // Each acceptance gets a new random Id; the save keeps this row alone.
            a.Id = Guid.NewGuid().ToString();
            await sqliteDatabase.SaveAgreementItemAsync(a);
        }
    }

    private void SetThemeLight()
    {
        // UserAppTheme overrides the system setting; this runs from the constructor, on resume and
        // on every theme change.
        Application.Current.UserAppTheme = AppTheme.Light;
        StatusBar.SetStyle(StatusBarStyle.LightContent);
    }

    private bool isDisappear = true;
    private void MainPage_Disappearing(object? sender, EventArgs e)
    {
        // The Resumed handler in the constructor reads this flag to skip refreshes while the page
        // is hidden.
        isDisappear = true;
    }

    /// <summary>
    /// Builds the mission detail popup in code each time a mission is tapped: a teal popup sized
    /// 80% by 50% of the screen, holding an eight-row grid of auto-height rows with one label pair
    /// per row.
    /// </summary>
    private async void MainViewModel_MissionDetailTappedEvent(object sender, Mission e)
    {
        var popup = new CommunityToolkit.Maui.Views.Popup();
        popup.Size = new Size(DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.8, DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.5);
        popup.Color = Color.FromRgb(0f, 0.592f, 0.655f);
        popup.CanBeDismissedByTappingOutsideOfPopup = true;
        var grid = new Grid
        {
            Margin = new Thickness(10),
            RowDefinitions = new RowDefinitionCollection          {
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
            },
        };
        grid.Add(new HorizontalStackLayout { //第一行
            HorizontalOptions=LayoutOptions.Center,
            Margin=new Thickness(10),
            Children={
                new Label{ Text="任务详情",},
            }
        }, 0, 0);
        grid.Add(new HorizontalStackLayout{//第二行
            Margin=new Thickness(10),
            Children={
                new Label{
                    VerticalOptions = LayoutOptions.Center,
                    Text="任务名称：",
                },
                new Label{//任务名称
                    VerticalOptions = LayoutOptions.Center,
                    Text="《"+e.Name+"》  ♪"+e.Tempo,
                    LineBreakMode = LineBreakMode.TailTruncation,
                },
            }
        }, 0, 1);
        grid.Add(new HorizontalStackLayout{//第三行
            Margin=new Thickness(10),
            Children={
                new Label{
                    Text="老师班级：",
                },
                new Label{
                    Text=e.TeacherName+" ["+e.ClassName+"]",
                },
            }
        }, 0, 2);
        grid.Add(new HorizontalStackLayout{//第四行
            Margin=new Thickness(10),
            Children={
                new Label{
                    Text="练习内容：",
                },
                new Label{
                    Text=e.NeedScores==0?e.StringMeasures:"整谱练习"+e.NeedScores+"遍",
                    LineBreakMode = LineBreakMode.TailTruncation,
                },
            }
        }, 0, 3);
        grid.Add(new HorizontalStackLayout{ //第五行
            Margin=new Thickness(10),
            Children={
                new Label{
                    VerticalOptions = LayoutOptions.Center,
                    Text="练习模式：",
                },
                new Label{
                    VerticalOptions = LayoutOptions.Center,
                    Text=e.NeedNotes==""?"跟奏练习":"盲奏练习",
                },
            }
        }, 0, 4);
        grid.Add(new HorizontalStackLayout{//第六行
            Margin=new Thickness(10),
            Children={
                new Label{
                    Text="开始时间：",
                },
                new Label{
                    Text=$"{e.CreateTime.ToString("yyyy-MM-dd HH:mm")}",
                },
            }
        }, 0, 5);
        grid.Add(new HorizontalStackLayout{//第七行
            Margin=new Thickness(10),
            Children={
                new Label{
                    Text="结束时间：",
                },
                new Label{
                    Text=$"{e.EndTime.ToString("yyyy-MM-dd HH:mm")}",
                },
            }
        }, 0, 6);
        grid.Add(new HorizontalStackLayout{//第八行
            Margin=new Thickness(10),
            Children={
                new Label{
                    Text="任务描述：",
                },
                new Label{
                    Text=e.Description,
                    LineBreakMode = LineBreakMode.TailTruncation,
                },
            }
        }, 0, 7);
        popup.Content = grid;
        // This popup can be dismissed by tapping outside, and its result is not used.
        await this.ShowPopupAsync(popup);
    }

    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        // Any sender that is not a Border is ignored.
        var v = sender as Border;
        if (v == null)
        {
            return;
        }
        // All three borders are reset first, so at most one ends up highlighted; an unmatched
        // StyleId leaves none highlighted and loads nothing.
        this.borderWeek.BackgroundColor = Colors.WhiteSmoke;
        this.borderMonth.BackgroundColor = Colors.WhiteSmoke;
        this.borderYear.BackgroundColor = Colors.WhiteSmoke;
        if (v.StyleId == "Week")
        {
            // Color(0, 151, 167) takes 0–255 components, the same teal as #0097A7; the period
            // string passed to GetUserRecords matches the tapped border.
            this.borderWeek.BackgroundColor = new Color(0, 151, 167);
            mainViewModel.GetUserRecords("week");
        }
        else if (v.StyleId == "Month")
        {
            this.borderMonth.BackgroundColor = new Color(0, 151, 167);
            mainViewModel.GetUserRecords("month");
        }
        else if (v.StyleId == "Year")
        {
            this.borderYear.BackgroundColor = new Color(0, 151, 167);
            mainViewModel.GetUserRecords("year");
        }
    }

    /// <summary>
    /// Sets the week highlight without a tap; it is called after each path that loads "week"
    /// records, so the tabs match the data shown.
    /// </summary>
    private void PressWeek()
    {
        this.borderWeek.BackgroundColor = new Color(0, 151, 167);
        this.borderMonth.BackgroundColor = Colors.WhiteSmoke;
        this.borderYear.BackgroundColor = Colors.WhiteSmoke;
    }
    //进入主页时刷新任务
    private void MainPage_Appearing(object? sender, EventArgs e)
    {
        // Clearing the flag lets the Resumed handler refresh again.
        isDisappear = false;
        if (user != null && user.localUser != null && user.isLogin)
        {
            if (user.localUser.IsTeacher == true)
            {
                //禁用入班按钮
                btnReject.IsEnabled = false;
                btnAgree.IsEnabled = false;
                mainViewModel.GetTeacherJoinClass();
                mainViewModel.GetTeacherMissions();
            }
            else
            {
                //试用期过期则不获取任务
                if (user.localUser.VipValidDays <= 0)
                {
                    labMissionTip.IsVisible = true;
                    listViewUserMissions.IsVisible = false;
                }
                else
                {
                    labMissionTip.IsVisible = false;
                    listViewUserMissions.IsVisible = true;
                }
                mainViewModel.GetUserMissions();
                mainViewModel.GetUserRecords("week");
                PressWeek();
            }
        }
    }
    //自动登录
    private async void FirstLogin()
    {
        // Visibility is decided only after AutoLogin completes; since this async void method is
        // started from the constructor, the constructor returns first.
        await user.AutoLogin();
        //判断是否是教师账户,是则显示教师页面
        if (user.localUser != null)
        {
            if (user.isLogin)
            {
                if (user.localUser.IsTeacher == true)
                {
                    // gridAD is hidden on every branch; only a logged-in teacher gets the teacher
                    // grid, and only a logged-in user of either kind gets data loaded.
                    gridTeacher.IsVisible = true;
                    gridUser.IsVisible = false;
                    gridAD.IsVisible = false;
                    mainViewModel.GetTeacherJoinClass();
                    mainViewModel.GetTeacherMissions();
                }
                else
                {
                    gridUser.IsVisible = true;
                    gridTeacher.IsVisible = false;
                    gridAD.IsVisible = false;
                    mainViewModel.GetUserMissions();
                    mainViewModel.GetUserRecords("week");
                    PressWeek();
                }
            }
            else
            {
                // A logged-out user, or one with no local user, sees the student grid with nothing
                // loaded.
                gridUser.IsVisible = true;
                gridTeacher.IsVisible = false;
                gridAD.IsVisible = false;
            }
        }
        else
        {
            gridUser.IsVisible = true;
            gridTeacher.IsVisible = false;
            gridAD.IsVisible = false;
        }
    }
}
