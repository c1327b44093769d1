using AlohaKit.Controls;
using AlohaKit.Enums;
using Application = Microsoft.Maui.Controls.Application;
using System;
using System.IO.Compression;
using cymeNo.Tools;
using System.Text.Json;
using System.Collections.ObjectModel;
using WeChatSDK;
using System.Data.Common;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace cymeNo.Views;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Static, so every MainPage instance shares the same list of downloading items.
    /// </summary>
    public static  ObservableCollection<HomeWorkItem> DownloadingWorkItems = new ObservableCollection<HomeWorkItem>();
    private List<HomeWorkItem> pendingWorkItems = new List<HomeWorkItem>();
    public List<FileTaskInfo> fileTaskInfos = new List<FileTaskInfo>();
    /// <summary>
    /// Each construction subscribes these handlers again, so a second instance adds a second set of
    /// handlers.
    /// </summary>
    public MainPage()
	{
		InitializeComponent();
        MainPageReadyEvent += SettingPage_SettingPageReadyEvent;
        RefreshMainPageEvent += OnRefreshMainPage;
        RefreshMainPageExtEvent += OnRefreshMainPageExt;

        imgPreview.Source = ImageSource.FromFile("memberqrcodetop.jpg");
    }
    /// <summary>
    /// Applies the multi-series chart style once the page is ready. Both theme branches set the
    /// same values, and any exception is dropped so a styling failure never stops the page.
    /// </summary>
    private void SettingPage_SettingPageReadyEvent()
    {
        try
        {
            var theme = Application.Current.RequestedTheme;
            if (theme == AppTheme.Light)
            {
                this.multiChart.AxisLinesColor = Microsoft.Maui.Graphics.Colors.LightGray;
                this.multiChart.AxisLinesFontSize = 12;
                this.multiChart.AxisLinesStrokeSize = 0.9F;
                this.multiChart.ChartMargin = 0;
                this.multiChart.ChartStyle = AlohaKit.Enums.ChartEnums.LineChartStyle.Line;
                this.multiChart.ShowPointsForCurveStyleProperty = true;
                this.multiChart.FooterLabelsMargin = 10;//横坐标说明文字与图表的距离
                this.multiChart.FooterLabelsTextSize = 10;

                // These are RGBA bytes, so (0, 151, 167, 255) is #009ba7, the same teal used for
                // the chart fonts in the XAML.
                this.multiChart.FooterLabelsFontColor = new Color(0, 151, 167, 255);
                this.multiChart.CurveFactor = 0.5f;
                this.multiChart.PointSize = 3f;
                this.multiChart.StrokeSize = 1.5f;
                this.multiChart.FontColor = new Color(0, 151, 167, 255);
                this.multiChart.HeaderValuesMargin = 0;
                this.multiChart.IsCurveBackgroundFilledProperty = true;
                this.multiChart.PathsColorOpacity = 0.1f;
                this.multiChart.ExpandAndFillBackgroundCurvePathProperty = false;
            }
            else
            {
                this.multiChart.AxisLinesColor = Microsoft.Maui.Graphics.Colors.LightGray;
                this.multiChart.AxisLinesFontSize = 12;
                this.multiChart.AxisLinesStrokeSize = 0.9f;
                this.multiChart.ChartMargin = 0;
                this.multiChart.ChartStyle = AlohaKit.Enums.ChartEnums.LineChartStyle.Line;
                this.multiChart.ShowPointsForCurveStyleProperty = true;
                this.multiChart.FooterLabelsMargin = 10;//横坐标说明文字与图表的距离
                this.multiChart.FooterLabelsTextSize = 10;
                this.multiChart.FooterLabelsFontColor = new Color(0, 151, 167, 255);
                this.multiChart.CurveFactor = 0.5f;
                this.multiChart.PointSize = 3f;
                this.multiChart.StrokeSize = 1.5f;
                this.multiChart.FontColor = new Color(0, 151, 167, 255);
                this.multiChart.HeaderValuesMargin = 0;
                this.multiChart.IsCurveBackgroundFilledProperty = true;
                this.multiChart.PathsColorOpacity = 0.1f;
                this.multiChart.ExpandAndFillBackgroundCurvePathProperty = false;
            }
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Runs the sheet through the dispatcher of the calling thread. The button the user picks is
    /// not passed back to the caller.
    /// </summary>
    public static void ShowReviewEvent(Colors color, string desc)
    {           
        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () =>
        {
            var result = await Shell.Current.DisplayActionSheet("家长（同意或者驳回志愿者任务）",desc,"驳回", "同意");
        });
    }
    /// <summary>
    /// Only the first upload is kept. While pendingWorkItems holds anything, later items passed in
    /// are ignored.
    /// </summary>
    private void OnRefreshMainPage(UploadingPageData upd)
    {
        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () =>
        {
            if(pendingWorkItems.Count == 0)
            {
                pendingWorkItems.Add(upd.uploadingItem);
            }
        });
    }

    /// <summary>
    /// Shows a 5-second snackbar. Only Green and Red are handled; any other colour shows nothing.
    /// </summary>
    public static void ShowToastEvent(Colors color, string desc)
    {
        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () =>
        {
            switch (color)
            {
                case Colors.Green:
                    await Snackbar.Make(desc, null, string.Empty, TimeSpan.FromMilliseconds(5000), new SnackbarOptions() { BackgroundColor = Microsoft.Maui.Graphics.Colors.LightGreen, TextColor = Microsoft.Maui.Graphics.Colors.Red, ActionButtonTextColor = Microsoft.Maui.Graphics.Colors.White, CornerRadius = 10, Font = Microsoft.Maui.Font.SystemFontOfSize(15) }).Show();
                    break;
                case Colors.Red:
                    await Snackbar.Make(desc, null, string.Empty, TimeSpan.FromMilliseconds(5000), new SnackbarOptions() { BackgroundColor = Microsoft.Maui.Graphics.Colors.LightPink, TextColor = Microsoft.Maui.Graphics.Colors.Red, ActionButtonTextColor = Microsoft.Maui.Graphics.Colors.White, CornerRadius = 10, Font = Microsoft.Maui.Font.SystemFontOfSize(15) }).Show();
                    break;
            }
        });
    }
    public static bool ShowConfirmEvent(string msg)
    {
        bool bOK = false;
        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () =>
        {
            // Argument order is title, cancel, destruction, buttons. "取消" is the destruction
            // button, and only the text "确认" counts as confirm.
            string result = await Shell.Current.DisplayActionSheet(msg, "Cliked when an option is selected.","取消","确认");
            if (result == "确认")
            {
                bOK = true;
            }
        });
        return bOK;
    }
    public static bool ShowConfirmEvent(string msg,string alertLeft, string alertCenter,string confirmText)
    {
        bool bOK = false;
        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () =>
        {
            // Here alertLeft is the title, alertCenter the cancel text, confirmText the
            // destruction button and msg the only extra button. Only a result equal to confirmText
            // sets bOK.
            string result = await Shell.Current.DisplayActionSheet(alertLeft, alertCenter, confirmText, msg);
            if (result == confirmText)
            {
                bOK = true;
            }
        });
        return bOK;
    }
    private void btnSum_Clicked(object sender, EventArgs e)
    {
        if(gridNorm.IsVisible == false)
            gridNorm.IsVisible = true;
        else gridNorm.IsVisible = false;
    }
    private async void Button_Clicked(object sender, EventArgs e)
    {
        Settings.NeedRefreshHomePageUploading = true;
        try
        {
            DownloadingWorkItems.Clear();
        }
        catch(Exception ex) { }
    }


    /// <summary>
    /// Only runs while the icon is a file image. Each tap swaps it between message.png and
    /// message1.png and rebuilds the message flyout.
    /// </summary>
    private async void imgBtnMessage_Clicked(object sender, EventArgs e)
    {
        if(imgBtnMessage.Source is FileImageSource)
        {
            try
            {
                await Settings.LoadUserMessageToLocal();
                List<MessageItem>msgItems = new List<MessageItem>();
                if (!String.IsNullOrEmpty(Settings.myMessages))
                {
                    msgItems = JsonSerializer.Deserialize<List<MessageItem>>(Settings.myMessages);
                    // Newest message first, ordered by OperTime.
                    msgItems = msgItems.OrderByDescending(x => x.OperTime).ToList();
                }
                if(imgBtnMessage.Source is FileImageSource img)
                {
                    string file = img.File;
                    if (file == "message.png")
                         imgBtnMessage.Source = ImageSource.FromFile("message1.png");
                    else
                        imgBtnMessage.Source = ImageSource.FromFile("message.png");
                }
                if (msgItems.Count == 0) return;
                var ms = new Microsoft.Maui.Controls.MenuFlyout();
                foreach (MessageItem msg in msgItems)
                {
                    MenuFlyoutItem menuItem = new MenuFlyoutItem { Text = msg.Desc, CommandParameter = msg, WidthRequest =250 };
                    // The membership-expired message gets a QR-code submenu and no click handler.
                    // Every other message is enabled only when the role is teacher, compared
                    // case-insensitively.
                    if (msg.Desc != "您的会员账期已结束")
                    {
                        if (Settings.UserRole.ToLower() == "teacher")
                            menuItem.IsEnabled = true;
                        else menuItem.IsEnabled = false;
                    }
                    else if(msg.Desc == "您的会员账期已结束")
                    {
                        MenuItemSubMessage(Resources, ref menuItem);
                    }
                    if (msg.Desc != "您的会员账期已结束")
                        menuItem.Clicked += (s, e) =>
                        {
                            ProcessMsgType(msg, s, e);
                        };
                    ms.Add(menuItem);
                }
                // The flyout opens on the context (long-press or right-click) gesture, not on the
                // tap that built it.
                FlyoutBase.SetContextFlyout(imgBtnMessage, ms);//为右键单击事件绑定弹出菜单
            }
            catch (Exception ex)
            {

            }
        }
    }
    /// <summary>
    /// The submenu items are added only if the composed QR image already exists in the cache
    /// directory. Otherwise menuItem gets an empty flyout.
    /// </summary>
    public void MenuItemSubMessage(ResourceDictionary r,ref MenuFlyoutItem menuItem)
    {
        try
        {
            var ms = new Microsoft.Maui.Controls.MenuFlyout();
            string filePath = System.IO.Path.Combine(FileSystem.CacheDirectory, "memberqrcodetop.jpg");
            if (File.Exists(filePath))
            {
                ImageSource imgSource;
                // 读取已保存的合成图像
                imgSource = Microsoft.Maui.Controls.ImageSource.FromFile(filePath);
                MenuFlyoutItem menuJpg = new MenuFlyoutItem { Text = "打开会员开通二维码", WidthRequest = 250 };
                menuJpg.Clicked += (ss, ee) =>
                {
                    imgPreview.Source = imgSource;
                    imgPreviewTapGes.CommandParameter = imgSource;
                    imgPreview.IsVisible = true;
                };
                ms.Add(menuJpg);
                MenuFlyoutItem menuPngTitle = new MenuFlyoutItem { Text = "打开会员开通操作指南", WidthRequest = 300 };
                menuPngTitle.Clicked += (ss, ee) =>
                {
                    System.Reflection.Assembly assembly = typeof(MainPage).Assembly;
                    string fullFile = "cymeNo.Images.memberopenguide.png";
                    // 获嵌入式资源流
                    var stream = assembly.GetManifestResourceStream(fullFile);
                    if (stream != null)
                    {
                        // 转换为 ImageSource
                        var sharedImageSource = ImageSource.FromStream(() => stream);

                        imgPreview.Source = sharedImageSource;
                        imgPreviewTapGes.CommandParameter = sharedImageSource;
                        imgPreview.IsVisible = true;
                    }
                };
                ms.Add(menuPngTitle);
            }

            FlyoutBase.SetContextFlyout(menuItem, ms);
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Picks the action from the message text, so the Desc strings here must match what the server
    /// sends, character for character.
    /// </summary>
    private async void ProcessMsgType(MessageItem msg, object? sender, EventArgs e)
    {
        if (msg.Desc != "您的会员账期已结束")
        {
            if(msg.Desc.Contains("有一条新的练琴录音需要审查....."))
            {
                // The class name is the text after the first ':'. A Desc without ':' throws here.
                string classname = msg.Desc.Split(":")[1];
                // The review key has the form "<class name>_<associate token>".
                string classnAssociatetoken = classname + "_" + Settings.AssociateToken;
                await Navigation_GotoUserVideoReview(classnAssociatetoken,classname);
            }
            else if(msg.Desc.Contains("有一个新任务....."))
            {
                if(Settings.UserRole == "teacher")
                {
                    tabOneLabMissions.Text = "待完成任务";
                    await FreshFromCloud(true, true,true);

                    FreshData data = new FreshData();
                    data.Category = "make";
                    data.TeacherMainPageScrollY = 0;
                    data.ListviewItemPosOfCurrentClass = 0;
                    RefreshClassListPage(data);
                    RefreshSettingPage(data);
                }
            }
            else if (msg.Desc.Contains("请确认入班申请....."))
            {
                // Needs at least four children in Tabs, or RemoveAt(3) throws.
                Tabs.Children.RemoveAt(3);
                var oldGroupHomework = Tabs.GroupableItemsView.ItemsSource as ObservableCollection<SectionHeader>;
                var oldGroupTeacherMessage = Msgs.GroupableItemsView.ItemsSource as ObservableCollection<SectionHeader>;
                // new
                var groupHomeworks = oldGroupHomework;
                var groupMsgs = oldGroupTeacherMessage;

                //clear
                ObservableCollection<SectionHeader> groupNewHomework = new ObservableCollection<SectionHeader>(groupHomeworks);
                ObservableCollection<SectionHeader> groupNewMsg = new ObservableCollection<SectionHeader>(groupMsgs);
                // The loop walks the original collection backwards and removes only from the copy,
                // so removing never changes the list being iterated.
                for (int i = groupHomeworks.Count - 1; i >= 0; i--)
                {
                    var section = groupHomeworks[i];
                    if (section.ID == Settings.AssociateTokenTemp)
                    {
                        groupNewHomework.Remove(section);
                        continue;
                    }
                }
                for (int i = groupMsgs.Count - 1; i >= 0; i--)
                {
                    var section = groupMsgs[i];
                    if (section.ID == Settings.AssociateTokenTemp)
                    {
                        groupNewMsg.Remove(section);
                        continue;
                    }
                }
                // The Temp fields describe the applicant. They are read into this header and then
                // cleared, so a second run of this branch finds nothing to add.
                SectionHeader sh = new SectionHeader("审批中..." + Settings.AssociateNickNameTemp, Settings.AssociateTokenTemp);
                if (Settings.myJsonTemp is not null)
                {
                    int totalSeconds = 0;
                    foreach (var todayItem in Settings.myJsonTemp.TodayItems)
                    {
                        if (todayItem.SpendTs is not null)
                            totalSeconds += (int)TimeSpan.Parse(todayItem.SpendTs).TotalSeconds;
                        foreach (var currentWeekHomeWorkItem in todayItem.CurrentWeekHomeWorkItems)
                        {
                            // For example, "01:30:00" with score 85 gives "1.50小时 85".
                            string desc = TimeSpan.Parse(currentWeekHomeWorkItem.SpendTs).TotalHours.ToString("0.00") + "小时" + " " + currentWeekHomeWorkItem.Score;
                            currentWeekHomeWorkItem.OnlyScore = desc;
                            currentWeekHomeWorkItem.OnlyScoreColor = Colors.Black;
                            if (currentWeekHomeWorkItem.SlurDescriptions is not null)
                                currentWeekHomeWorkItem.SlurDescriptionWithScore = currentWeekHomeWorkItem.SlurDescriptions + " " + currentWeekHomeWorkItem.Score;
                            else currentWeekHomeWorkItem.SlurDescriptionWithScore = "";
                        }
                    }
                    // The division truncates to whole minutes: 5459 seconds gives "90".
                    Settings.myJsonTemp.SpendMin = ((int)(totalSeconds / 60)).ToString();
                    sh.TodayRecord = Settings.myJsonTemp;
                }
                Settings.AssociateNickNameTemp = "";
                Settings.AssociateUserTemp = "";
                Settings.AssociateTokenTemp = "";
                Settings.myJsonTemp = null;
                groupNewHomework.Add(sh);
                groupNewMsg.Add(sh);
                var newGroup = new ObservableCollection<SectionHeader>(groupNewHomework);
                Tabs.GroupableItemsView.ItemsSource = newGroup;
                var newGroupMsgs = new ObservableCollection<SectionHeader>(groupNewMsg);
                Msgs.GroupableItemsView.ItemsSource = newGroupMsgs;
            }
        }
        else
        {
            // For the expired-membership message, the view changes back only if it currently shows
            // the teacher check list.
            if(tabOneLabMissions.Text == "待检查任务")
            {
                //顶层切成学生界面
                tabOneLabMissions.Text = "待完成任务";
                await FreshFromCloud(true, true);
                FreshData data = new FreshData();
                data.Category = "make";
                data.TeacherMainPageScrollY = 0;
                data.ListviewItemPosOfCurrentClass = 0;
                RecalcuVipLeftDay();
                data.vipPeriod = Settings.UserExpire;
                RefreshClassListPage(data);
            }
        }
    }
    /// <summary>
    /// Refreshes once now, then every 5 seconds in read-only review mode. The timer stops itself on
    /// the first tick after isFocusFresh becomes false.
    /// </summary>
    public void Focus()
    {
        _ = FreshFromCloud(true, true,true);//只读温习模式

        var uiTimer = this.Dispatcher.CreateTimer();
        uiTimer.IsRepeating = true;
        uiTimer.Interval = TimeSpan.FromSeconds(5);
        uiTimer.Tick += (sender, e) =>
        {
            if (isFocusFresh == false)
            {
                uiTimer.Stop();
            }
            else _ = FreshFromCloud(true,true,true);
        };
        uiTimer.Start();
    }
    /// <summary>
    /// Returns early with no UI change if the time limit blocks the refresh, user info fails to
    /// load, or missions fail to load. Any exception after that is dropped, which can leave the
    /// tabs part-way rebuilt.
    /// </summary>
    public async Task FreshFromCloud(bool allowTimeLimit, bool isReadMode,bool mainPageFresh = false)
    {
        List<UserInfoJson> userinfoJsonsCloud = new List<UserInfoJson>();
        UserInfoJson? myJsonTemp = null;
        LearnSessionTodayMemory? learnSessionTodayMemory = null;
        string? userInfoFullPath = null;
        List<MessageItem> msgItems = new List<MessageItem>();
        List<UserMissionFrontItem> userMissions = new List<UserMissionFrontItem>();
        List<UserMissionFrontItem> teacherMissions = new List<UserMissionFrontItem>();
        try
        {
            if (TodayService.AllowRefresh(allowTimeLimit) == false) return;


            if (await Function.GetUserInfo2(userinfoJsonsCloud, learnSessionTodayMemory, myJsonTemp,userInfoFullPath))
            {
                // The increment is postfix, so the report runs on calls 0, 10, 20 and so on.
                if (Settings.GetUserInfoCounter++ % 10 == 0)
                {
                    await Settings.TodayReport();
                }
            }
            else return;
            if (await Function.GetUserMissions(userMissions, teacherMissions, msgItems) == false)
            {
                return;
            }
           
            //检查任务是否过期
            if(Settings.bEverCheckExpireMission == false && Settings.UserRole.ToLower() == "teacher")
            {
                Settings.bEverCheckExpireMission = true;
                foreach (var userMission in teacherMissions)
                {
                    // AbortDate is parsed with the current culture. An unparsable date throws and
                    // ends the whole refresh.
                    DateTime abortDatetime = DateTime.Parse(userMission.AbortDate);
                    if (abortDatetime<DateTime.Now)
                    {
                        await Function.TeacherMissionIsOver(userMission.MissionId);
                        break;
                    }   
                }

            }

            List<MessageItem> myMessages = new List<MessageItem>();
            if (!String.IsNullOrEmpty(Settings.myMessages))
            {
                myMessages = JsonSerializer.Deserialize<List<MessageItem>>(Settings.myMessages);
            }
            bool bNew = false;
            foreach(MessageItem msg in msgItems)
            {
                // A message with a UserId is skipped unless it is addressed to the current user. A
                // null UserId applies to everyone.
                if(msg.UserId is not null && Settings.UserId != msg.UserId) continue;
                var same = myMessages.Where(x => x.FullId == msg.FullId).FirstOrDefault();
                // A message counts as new if its FullId has never been seen or its OperTime has
                // changed. Each new message raises one local notification.
                if(same == null || same.OperTime != msg.OperTime)
                {
                    bNew = true;
                    SendLocalNotification(msg.Type, msg.Desc, msg.FullId);
                }
            }
            // An empty message list also counts as new, so the tabs are rebuilt after the server
            // clears all messages.
            if(msgItems.Count == 0) bNew = true;
            bool isSomeoneJoinApply = false;
            bool isTeacherCheckMissionApply = false;

            if(userMissions.Count == 0 || myMessages.Count != msgItems.Count || bNew == true)
            {
                if(myMessages.Count != msgItems.Count || bNew == true)
                {
                    if(msgItems.Count > 0)
                    {
                        // Only the type of the newest message decides which flag is set.
                        var firstMsgType = msgItems.OrderByDescending(x => x.OperTime).First().Type;

                        // The type is the role with "joinclass" appended, e.g. "teacherjoinclass"
                        // when the user's role is "teacher".
                        if (firstMsgType == Settings.UserRole + "joinclass")//入班申请，学生申请入班或者老师接收到申请
                        {
                            isSomeoneJoinApply = true;
                        }
                        else if (firstMsgType == "checkmission")
                        {
                            if(Settings.UserRole == "teacher")
                                tabOneLabMissions.Text = "待检查任务";
                            isTeacherCheckMissionApply = true;
                        }
                        else if (firstMsgType == "student")
                        {
                        }
                    }
                }
                // The server's list replaces the stored copy here, before the rebuild. The next
                // refresh compares against this copy.
                string key = "myMessage";
                string value = JsonSerializer.Serialize(msgItems);
                Settings.myMessages = value;
                Function.SendLocalStore(key, value);
                
                if(imgBtnMessage is not null)
                {
                    if (imgBtnMessage.Source is FileImageSource img)
                    {
                        string file = img.File;
                        if (file == "message.png" && msgItems.Count > 0)
                            imgBtnMessage.Source = ImageSource.FromFile("message1.png");
                    }
                }

                string errStr = "";
                if (await Function.GetSomeOneUserMissionsFromCloud(userMissions, teacherMissions, learnSessionTodayMemory, myJsonTemp, errStr) == false)
                {
                    MainPage.ShowToastEvent(Colors.Red, "连接服务器失败，请退出如意琴房重新尝试." + errStr);
                }
                // && binds tighter than ||, so a join or check-mission flag forces a rebuild even
                // when myJsonTemp is null.
                if (Settings.myJsonTemp != null && 
                    (Settings.myHashCode != Settings.myJsonTemp.GetHashCode() || (userMissions.Count != Settings.UserMissions.Count))
                    || isSomeoneJoinApply == true || isTeacherCheckMissionApply == true)
                {
                    Tabs.Children.RemoveAt(3);
                    var oldGroupHomework = Tabs.GroupableItemsView.ItemsSource as ObservableCollection<SectionHeader>;
                    var oldGroupTeacherMessage = Msgs.GroupableItemsView.ItemsSource as ObservableCollection<SectionHeader>;

                    // new
                    var groupHomeworks = oldGroupHomework;
                    var groupMsgs = oldGroupTeacherMessage;

                    //clear
                    ObservableCollection<SectionHeader> groupNewHomework = new ObservableCollection<SectionHeader>(groupHomeworks);
                    ObservableCollection<SectionHeader> groupNewMsg = new ObservableCollection<SectionHeader>(groupMsgs);
                    for (int i = groupHomeworks.Count - 1; i >= 0; i--)
                    {
                        var section = groupHomeworks[i];
                        // Drops the old sections for this user and the associate token, so
                        // re-adding them does not create duplicates.
                        if (section.ID == Settings.UserId || section.ID == Settings.AssociateToken)
                        {
                            groupNewHomework.Remove(section);
                            continue;
                        }
                    }
                    for (int i = groupMsgs.Count - 1; i >= 0; i--)
                    {
                        var section = groupMsgs[i];
                        if (section.ID == Settings.UserId || section.ID == Settings.AssociateToken)
                        {
                            groupNewMsg.Remove(section);
                            continue;
                        }
                    }
                    // add
                    if (Settings.myJsonTemp is not null)
                    {
                        int totalSeconds = 0;
                        foreach (var todayItem in Settings.myJsonTemp.TodayItems)
                        {
                            if (todayItem.SpendTs is not null)
                                totalSeconds += (int)TimeSpan.Parse(todayItem.SpendTs).TotalSeconds;
                            foreach (var currentWeekHomeWorkItem in todayItem.CurrentWeekHomeWorkItems)
                            {
                                string desc = TimeSpan.Parse(currentWeekHomeWorkItem.SpendTs).TotalHours.ToString("0.00") + "小时" + " " + currentWeekHomeWorkItem.Score;
                                currentWeekHomeWorkItem.OnlyScore = desc;
                                currentWeekHomeWorkItem.OnlyScoreColor = Colors.Black;
                                if (currentWeekHomeWorkItem.SlurDescriptions is not null)
                                    currentWeekHomeWorkItem.SlurDescriptionWithScore = currentWeekHomeWorkItem.SlurDescriptions + " " + currentWeekHomeWorkItem.Score;
                                else currentWeekHomeWorkItem.SlurDescriptionWithScore = "";
                            }
                        }
                        Settings.myJsonTemp.SpendMin = ((int)(totalSeconds / 60)).ToString();
                        // The stored hash is compared on the next refresh to decide whether
                        // today's record has changed.
                        Settings.myHashCode = Settings.myJsonTemp.GetHashCode();// reset hashcode 
                        SectionHeader sh = new SectionHeader(Settings.UserNickName, Settings.UserId, Settings.UserHeadImgUrl, Settings.UserQRCodeUrl);
                        sh.TodayRecord = Settings.myJsonTemp;
                        groupNewHomework.Add(sh);
                        groupNewMsg.Add(sh);
                    }
                    foreach (var userMission in userMissions) { 
                        // One "作业-" header per user mission. Start and abort dates come from the
                        // teacher mission with the same MissionId, if there is one.
                        SectionHeader sh = new SectionHeader("作业-" + userMission.MissionTitle, userMission.MissionId);
                        if (userMission.UserMissionItemCollection is not null)
                        {
                            foreach (UserMissionFrontItem item in userMission.UserMissionItemCollection)
                            {
                                sh.AssociateUserUidUids.Add(item.UserId);
                            }
                        }
                        var teacherInfo = teacherMissions.Where(x => x.MissionId == userMission.MissionId).FirstOrDefault();
                        if(teacherInfo is not null)
                        {
                            sh.AbortDate = teacherInfo.AbortDate;
                            sh.StartDate = teacherInfo.StartDate;
                        }
                        groupNewHomework.Add(sh);
                    }
                    foreach (var teacherMission in teacherMissions)
                    {
                        // The title is the text after the last '/'. An id with no '/' gives -1 + 1
                        // = 0, so the whole id becomes the title.
                        var slash7 = teacherMission.MissionId.LastIndexOf("/");//获取最后一个斜杠
                        string strTitle = teacherMission.MissionId.Substring(slash7 + 1);
                        if (Settings.myJsonTemp is not null)
                        {
                            // Teacher check headers are added only when today's record exists.
                            SectionHeader sh = new SectionHeader("检查-" + strTitle, teacherMission.MissionId);
                            sh.MissionTitle = "我的班级";
                            if (teacherMission.UserMissionItemCollection is not null)
                            {
                                foreach (UserMissionFrontItem item in teacherMission.UserMissionItemCollection)
                                {
                                    sh.AssociateUserUidUids.Add(item.UserId);
                                }
                            }
                            groupNewHomework.Add(sh);
                        }
                    }


                    // Removes every child, so the grouped views built below become the only
                    // content.
                    for (int i = Tabs.Children.Count - 1; i >= 0; i--) 
                    {
                        Tabs.Children.RemoveAt(i);
                    }

                    for (int i = Msgs.Children.Count - 1; i >= 0; i--)
                    {
                        Msgs.Children.RemoveAt(i);
                    }

                    CommunityToolkit.Maui.Markup.DataTemplateCell cell = new CommunityToolkit.Maui.Markup.DataTemplateCell(typeof(MyBindableObject));
                    Microsoft.Maui.Controls.DataTemplate dataTemplate = new Microsoft.Maui.Controls.DataTemplate(() => cell);

                    GroupableItemsView groupableHomeworks = new GroupableItemsView
                    {
                        SelectionMode = SelectionMode.None,
                        IsGrouped = true,
                        ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                        ItemTemplate = dataTemplate,
                        Margin = 2,
                        IsVisible = false,
                        HasUnevenRows = true,
                        ItemsSource = groupNewHomework
                    };
                    // The binding to UserInfoJsons on the binding context replaces the ItemsSource
                    // set in the initializer once that context supplies the property.
                    groupableHomeworks.SetBinding(GroupableItemsView.ItemsSourceProperty, new Binding("UserInfoJsons"));

                    CommunityToolkit.Maui.Markup.DataTemplateCell cell2 = new CommunityToolkit.Maui.Markup.DataTemplateCell(typeof(MyBindableObjectMessage));
                    Microsoft.Maui.Controls.DataTemplate dataTemplate2 = new Microsoft.Maui.Controls.DataTemplate(() => cell2);
                    GroupableItemsView groupableTeacherMessage = new GroupableItemsView
                    {
                        SelectionMode = SelectionMode.None,
                        IsGrouped = true,
                        ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                        ItemTemplate = dataTemplate2,
                        Margin = 2,
                        IsVisible = false,
                        ItemsSource = groupNewMsg
                    };
                    groupableTeacherMessage.SetBinding(GroupableItemsView.ItemsSourceProperty, new Binding("UserInfoJsons"));

                    // Inserted at index 1, because Tabs.GroupableItemsView is read from the
                    // children.
                    Tabs.Children.Insert(1, groupableHomeworks);
                    Tabs.GroupableItemsView.IsVisible = true;
                    Msgs.Children.Add(groupableTeacherMessage);
                    RecalcuVipLeftDay();
                    FreshData data = new FreshData();
                    data.Category = "make";
                    data.TeacherMainPageScrollY = 0;
                    data.ListviewItemPosOfCurrentClass = 0;
                    data.vipPeriod = Settings.UserExpire;
                    RefreshClassListPage(data);
                    RefreshSettingPage(data);
                }
            }
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Same rebuild as FreshFromCloud, but with no refresh time limit, no check for expired
    /// missions and no message-type flags. The tabs are rebuilt only when the message count changes
    /// or a message is new.
    /// </summary>
    public async Task FreshFromCloudForCheckMission(bool mainPageFresh = false)
    {
        List<UserInfoJson> userinfoJsonsCloud = new List<UserInfoJson>();
        UserInfoJson? myJsonTemp = null;
        LearnSessionTodayMemory? learnSessionTodayMemory = null;
        string? userInfoFullPath = null;
        List<MessageItem> msgItems = new List<MessageItem>();
        List<UserMissionFrontItem> userMissions = new List<UserMissionFrontItem>();
        List<UserMissionFrontItem> teacherMissions = new List<UserMissionFrontItem>();
        try
        {


            if (await Function.GetUserInfo2(userinfoJsonsCloud, learnSessionTodayMemory, myJsonTemp, userInfoFullPath))
            {
                if (Settings.GetUserInfoCounter++ % 10 == 0)
                {
                    await Settings.TodayReport();
                }
                
            }
            else return;
            if (await Function.GetUserMissions(userMissions, teacherMissions, msgItems) == false)
            {
                return;
            }
            List<MessageItem> myMessages = new List<MessageItem>();
            if (!String.IsNullOrEmpty(Settings.myMessages))
            {
                myMessages = JsonSerializer.Deserialize<List<MessageItem>>(Settings.myMessages);
            }
            bool bNew = false;
            foreach(MessageItem msg in msgItems)
            {
                if (msg.UserId is not null && Settings.UserId != msg.UserId) continue;
                var same = myMessages.Where(x => x.FullId == msg.FullId).FirstOrDefault();
                if (same == null || same.OperTime != msg.OperTime)
                {
                    bNew = true;
                    SendLocalNotification(msg.Type, msg.Desc, msg.FullId);
                }
            }
            if (msgItems.Count == 0) bNew = true;
            if (userMissions.Count == 0 || myMessages.Count != msgItems.Count || bNew == true)
            {
                if (myMessages.Count != msgItems.Count || bNew == true)
                {
                    Tabs.Children.RemoveAt(3);
                    var oldGroupHomework = Tabs.GroupableItemsView.ItemsSource as ObservableCollection<SectionHeader>;
                    var oldGroupTeacherMessage = Msgs.GroupableItemsView.ItemsSource as ObservableCollection<SectionHeader>;

                    // new
                    var groupHomeworks = oldGroupHomework;
                    var groupMsgs = oldGroupTeacherMessage;

                    //clear
                    ObservableCollection<SectionHeader> groupNewHomework = new ObservableCollection<SectionHeader>(groupHomeworks);
                    ObservableCollection<SectionHeader> groupNewMsg = new ObservableCollection<SectionHeader>(groupMsgs);
                    for (int i = groupHomeworks.Count - 1; i >= 0; i--)
                    {
                        var section = groupHomeworks[i];
                        if (section.ID == Settings.UserId || section.ID == Settings.AssociateToken)
                        {
                            groupNewHomework.Remove(section);
                            continue;
                        }
                    }
                    for (int i = groupMsgs.Count - 1; i >= 0; i--)
                    {
                        var section = groupMsgs[i];
                        if (section.ID == Settings.UserId || section.ID == Settings.AssociateToken)
                        {
                            groupNewMsg.Remove(section);
                            continue;
                        }
                    }
                    // add
                    if (Settings.myJsonTemp is not null)
                    {
                        int totalSeconds = 0;
                        foreach (var todayItem in Settings.myJsonTemp.TodayItems)
                        {
                            if (todayItem.SpendTs is not null)
                                totalSeconds += (int)TimeSpan.Parse(todayItem.SpendTs).TotalSeconds;
                            foreach (var currentWeekHomeWorkItem in todayItem.CurrentWeekHomeWorkItems)
                            {
                                string desc = TimeSpan.Parse(currentWeekHomeWorkItem.SpendTs).TotalHours.ToString("0.00") + "小时" + " " + currentWeekHomeWorkItem.Score;
                                currentWeekHomeWorkItem.OnlyScore = desc;
                                currentWeekHomeWorkItem.OnlyScoreColor = Colors.Black;
                                if (currentWeekHomeWorkItem.SlurDescriptions is not null)
                                    currentWeekHomeWorkItem.SlurDescriptionWithScore = currentWeekHomeWorkItem.SlurDescriptions + " " + currentWeekHomeWorkItem.Score;
                                else currentWeekHomeWorkItem.SlurDescriptionWithScore = "";
                            }
                        }
                        Settings.myJsonTemp.SpendMin = ((int)(totalSeconds / 60)).ToString();
                        SectionHeader sh = new SectionHeader(Settings.UserNickName, Settings.UserId, Settings.UserHeadImgUrl, Settings.UserQRCodeUrl);
                        sh.TodayRecord = Settings.myJsonTemp;
                        groupNewHomework.Add(sh);
                        groupNewMsg.Add(sh);

                    }
                    foreach (var userMission in userMissions)
                    {
                        SectionHeader sh = new SectionHeader("作业-" + userMission.MissionTitle, userMission.MissionId);
                        if (userMission.UserMissionItemCollection is not null)
                        {
                            foreach (UserMissionFrontItem item in userMission.UserMissionItemCollection)
                            {
                                sh.AssociateUserUidUids.Add(item.UserId);
                            }
                        }
                        groupNewHomework.Add(sh);
                    }
                    foreach (var teacherMission in teacherMissions)
                    {
                        var slash7 = teacherMission.MissionId.LastIndexOf("/");
                        string strTitle = teacherMission.MissionId.Substring(slash7 + 1);
                        if (Settings.myJsonTemp is not null)
                        {
                            SectionHeader sh = new SectionHeader("检查-" + strTitle, teacherMission.MissionId);
                            if (teacherMission.UserMissionItemCollection is not null)
                            {
                                foreach (UserMissionFrontItem item in teacherMission.UserMissionItemCollection)
                                {
                                    sh.AssociateUserUidUids.Add(item.UserId);
                                }
                            }
                            groupNewHomework.Add(sh);
                        }
                    }


                    for (int i = Tabs.Children.Count - 1; i >= 0; i--)
                    {
                        Tabs.Children.RemoveAt(i);
                    }

                    for (int i = Msgs.Children.Count - 1; i >= 0; i--)
                    {
                        Msgs.Children.RemoveAt(i);
                    }

                    CommunityToolkit.Maui.Markup.DataTemplateCell cell = new CommunityToolkit.Maui.Markup.DataTemplateCell(typeof(MyBindableObject));
                    Microsoft.Maui.Controls.DataTemplate dataTemplate = new Microsoft.Maui.Controls.DataTemplate(() => cell);

                    GroupableItemsView groupableHomeworks = new GroupableItemsView
                    {
                        SelectionMode = SelectionMode.None,
                        IsGrouped = true,
                        ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                        ItemTemplate = dataTemplate,
                        Margin = 2,
                        IsVisible = false,
                        HasUnevenRows = true,
                        ItemsSource = groupNewHomework
                    };
                    groupableHomeworks.SetBinding(GroupableItemsView.ItemsSourceProperty, new Binding("UserInfoJsons"));

                    CommunityToolkit.Maui.Markup.DataTemplateCell cell2 = new CommunityToolkit.Maui.Markup.DataTemplateCell(typeof(MyBindableObjectMessage));
                    Microsoft.Maui.Controls.DataTemplate dataTemplate2 = new Microsoft.Maui.Controls.DataTemplate(() => cell2);
                    GroupableItemsView groupableTeacherMessage = new GroupableItemsView
                    {
                        SelectionMode = SelectionMode.None,
                        IsGrouped = true,
                        ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                        ItemTemplate = dataTemplate2,
                        Margin = 2,
                        IsVisible = false,
                        ItemsSource = groupNewMsg
                    };
                    groupableTeacherMessage.SetBinding(GroupableItemsView.ItemsSourceProperty, new Binding("UserInfoJsons"));

                    Tabs.Children.Insert(1, groupableHomeworks);
                    Tabs.GroupableItemsView.IsVisible = true;
                    Msgs.Children.Add(groupableTeacherMessage);
                    RecalcuVipLeftDay();
                    FreshData data = new FreshData();
                    data.Category = "make";
                    data.TeacherMainPageScrollY = 0;
                    data.ListviewItemPosOfCurrentClass = 0;
                    data.vipPeriod = Settings.UserExpire;
                    RefreshClassListPage(data);
                    RefreshSettingPage(data);
                }
            }
        }
        catch (Exception ex) { }
    }

    private async Task Tabs_GroupableItemsView_RemainingItemsThresholdReached(object? sender, EventArgs e)
    {
    }

    private void RefreshMainPage()
    {
    }
    private async void imgBtnCreate_Clicked(object sender, EventArgs e)
    {
        // The chosen text is used directly in the mission id and type. If the sheet is dismissed,
        // action is the cancel text or null, and no case below matches.
        var action = await Shell.Current.DisplayActionSheet("请选择新任务内容", "Cliked when an option is selected.", null, "练琴", "课程", "游戏");

        // create time string.
        DateTime currentTime = DateTime.Now;
        String strTime = currentTime.ToString("yyyyMMddHHmmss");
        // create uid string.
        String strUid = Guid.NewGuid().ToString().Substring(0, 16);
        // The id is the user id, then "MISSION", then a 14-digit yyyyMMddHHmmss stamp, then the
        // first 16 characters of a GUID (which include one hyphen), then the action text.
        String strMissionId = Settings.UserId + "MISSION" + strTime + strUid + action;//创建任务Id
        string missionDesc = action;
        switch(action)
        {
            case "练琴":
                missionDesc = "曲谱练习";
                break;
            case "课程":
                missionDesc = "上课";
                break;
            case "游戏":
                missionDesc = "游戏";
                break;
        }
        // The title is the description plus the short local date, e.g. "曲谱练习(<date>)".
        string title = missionDesc + "(" + currentTime.ToLocalTime().ToShortDateString() + ")";
        Settings.TeacherMissions.Add(new MissionTeacherItem()
        {
            MissionId = strMissionId,
            MissionTitle = title,
            MissionType = action,
            CreateDate = currentTime,
            StartDate = currentTime,
            AbortDate = currentTime.AddDays(7).Add(new TimeSpan(23, 59, 0)),
        });
        tabOneLabMissions.Text = "待检查任务";
        string value = JsonSerializer.Serialize(Settings.TeacherMissions);
        string key = "TeacherMissions";
        // Saved to the cloud first, then to the local store.
        await Function.SaveBlock2Cloud(key, value);
        Function.SendLocalStore2(key, value);
        // MainPage Item refresh
        await FreshFromCloud(true,true);
        // Class List Page refresh
        FreshData data = new FreshData();
        data.Category = "make";
        data.TeacherMainPageScrollY = 0;
        data.ListviewItemPosOfCurrentClass = 0;
        RefreshClassListPage(data);
    }
    
    private async void imgBtnClose_Clicked(object sender, EventArgs e)
    {
        // Returns when the button is hidden, so a call made from code does nothing in that state.
        if(imgBtnClose.IsVisible==false)
                return ;
        // "是" is passed as the destruction button and "否" as an extra button. Anything other than
        // "是" cancels.
        var action = await Shell.Current.DisplayActionSheet("确认关闭学生任务列表?", "Cliked when an option is selected.", "是", "否");
        if (action == "是")
        {

            // Only the first mission whose id equals the current tid is closed. If none matches,
            // the unchanged list is still saved.
            foreach (MissionTeacherItem item in Settings.TeacherMissions)
            {
                if(item.id == Settings.myjson.tid)
                {
                    item.AbortDate = DateTime.Now;
                    break;
                }
            }
            string value = JsonSerializer.Serialize(Settings.TeacherMissions);
            string key = "TeacherMissions";
            await Function.SaveBlock2Cloud(key, value);
            Function.SendLocalStore2(key, value);
        }
        else
        {
            return;
        }

        tabOneLabMissions.Text = "待完成任务";
        // MainPage Item refresh
        await FreshFromCloud(true, true);
        // Class List Page refresh
        FreshData data = new FreshData();
        data.Category = "make";
        data.TeacherMainPageScrollY = 0;
        data.ListviewItemPosOfCurrentClass = 0;
        RefreshClassListPage(data);
    }

    public void listViewUserMissions_ItemTapped(object? sender, ItemTappedEventArgs e)
    {
        try
        {
            if(e.Item is UserMissionFrontItem item)
            {
                // 3 is passed through to NavigationOpenLocalWuzhi together with the mission id.
                NavigationOpenLocalWuzhi(item.MissionId,3);
            }
        }
        catch(Exception ex) { }
    }

    private void listViewBriefRecords_Finish(object? sender, EventArgs e)
    {
    }

    private void listViewBriefRecords_ItemPan(object? sender, ItemPanEventArgs e)
    {
        // Scrolling is turned off while a row is being panned and turned back on when the pan
        // ends, so the two gestures do not fight.
        summaryPageScrollView.IsEnabled = false;
    }

    private void listViewBriefRecords_PanCompleted(object? sender, EventArgs e)
    {
        summaryPageScrollView.IsEnabled = true;
    }
    private async void imgBtnTeacherMissions_Clicked(object? sender, EventArgs e)
    {
        listViewTeacherMissions.ItemsSource = Settings.TeacherMissions;
        await FreshFromCloud(true, false);
        listViewTeacherMissions.SelectedItem = Settings.SelectedTeacherMission;
        gridTeacher.IsVisible = true;
    }
    private async void listViewTeacherMissions_ItemSelected(object? sender, SelectedItemChangedEventArgs e)
    {
        // SelectedItemIndex is -1 when the selection is cleared, including when this handler
        // resets SelectedItem itself.
        if(e.SelectedItemIndex==-1) return;
        // check is it a call back from check mission refresh ?
        var selectedCheckMission = Settings.TeacherMissions.Where(x=>x.MissionId== Settings.SelectedTeacherMission.MissionId).FirstOrDefault();
        if (selectedCheckMission is not null)
        {
            // If the stored completed count differs from the fresh list, the lists are refreshed
            // and reloaded. The method returns without opening the mission.
            if (Settings.SelectedTeacherMission.CompletedUserCount != selectedCheckMission.CompletedUserCount)
            {
                // 刷新作业头数据
                tabOneLabMissions.Text = "待检查任务";
                await FreshFromCloud(true, true);

                // reset listview data
                imgBtnTeacherMissions_Clicked(null, null);

                return;
            }
        }

        listViewTeacherMissions.SelectedItem = e.SelectedItem;
        if(e.SelectedItem is MissionTeacherItem item)
        {
            Settings.SelectedTeacherMission = item;
            // get mission users videos
            if (item.CompletedUserCount == "0")
            {
                imgBtnCreate.Source = ImageSource.FromFile("newmission.png");
                cvVideos.ItemsSource = new List<VideoItem>();
                NavigationOpenCheckMission(item.MissionId);
            }
            else
            {
                cvVideos.ItemsSource = await Function.GetMissionUsersVideos(Settings.SelectedTeacherMission.MissionId);
                gridTeacher.IsVisible = false;
                imgBtnCreate.Source = ImageSource.FromFile("watchmission.png");
                NavigationOpenCheckMission(item.MissionId);
            }
        }
    }

    private void listViewJoinClass_ItemTapped(object? sender, ItemTappedEventArgs e)
    {

    }

    private void btnAgree_Clicked(object? sender, EventArgs e)
    {

    }

    private void btnReject_Clicked(object? sender, EventArgs e)
    {

    }

    private void imgBtnMissionUsersVideos_Clicked(object? sender, EventArgs e)
    {
        // Toggles between exactly 35 and 400. Any other height switches to 35.
        if (borderMissionUsersVideos.HeightRequest == 35)
            borderMissionUsersVideos.HeightRequest = 400;
        else borderMissionUsersVideos.HeightRequest = 35;
    }

    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        // A tap does nothing while a preview is already showing. Tapping the preview hides it.
        if (imgPreview.IsVisible == false)
        {
            if (sender is Microsoft.Maui.Controls.Image img)
            {
                imgPreview.Source = img.Source;
                imgPreviewTapGes.CommandParameter = img.Source;
                imgPreview.IsVisible = true;
            }
        }
    }

    private async void imgBtnCreate2_Clicked(object? sender, EventArgs e)
    {
        imgBtnCreate_Clicked(null, null);
    }

    private async void imgBtnCloseMission_Clicked(object? sender, EventArgs e)
    {
        imgBtnClose_Clicked(null, null);
    }

    public void listViewTeacherCheckMissions_ItemTapped(object? sender, ItemTappedEventArgs e)
    {
    }

    private void CheckMission_BtnNewTask_Clicked(object? sender, EventArgs e)
    {
    }

    private void CheckMission_btnReturn_Clicked(object? sender, EventArgs e)
    {
        Shell.Current.FlyoutIsPresented = false;
    }

    private void imgPreview_SizeChanged(object? sender, EventArgs e)
    {

    }

    private void imgPreviewTapGes_Tapped(object? sender, TappedEventArgs e)
    {
        imgPreview.IsVisible = false;
    }

    private void itemBtnLeft_Clicked(object? sender, EventArgs e)
    {
        Settings.HomeWorkType = (int)HomeWorkType.WorkTypePractice;
        Settings.NeedReloadPracticeYue = true;
        NavigationOpenWuzhi(false);
    }
    private void itemBtnLeft2_Clicked(object? sender, EventArgs e)
    {
        // Only non-teachers are checked. A null or past expiry date blocks the course action
        // without any message.
        if (Settings.UserRole.ToLower() != "teacher")
        {
            if (Settings.UserExpire == null)
            {
                return;
            }
            DateTime dateTime = (DateTime)Settings.UserExpire;
            if (DateTime.Compare(dateTime, DateTime.Now) < 0)
            {
                return;
            }
        }

        Settings.HomeWorkType = (int)HomeWorkType.WorkTypeSimpleCurriculum;
        Settings.NeedReloadSimpleCurriculumYue = true;
        NavigationOpenWuzhi(false);
    }

    private void itemBtnLeft3_Clicked(object? sender, EventArgs e)
    {
        Settings.HomeWorkType = (int)HomeWorkType.WorkTypeSimpleGame;
        Settings.NeedReloadSimpleGameYue = true;
        NavigationOpenWuzhi(false);
    }

    public void itemBtnRight_Clicked(object? sender, EventArgs e)
    {
        // 删除作业 任务
        if(sender is Button btn)
        {
            // Acts only when the button's CommandParameter is a MissionTeacherItem. The currently
            // selected mission is marked deleted before the selection switches to the tapped item.
            if(btn.CommandParameter is MissionTeacherItem item)
            {
                MissionTeacherItem missionTeacherItem = Settings.SelectedTeacherMission;
                missionTeacherItem.IsDeleted = true;
                missionTeacherItem.DeleteTime = DateTime.Now;
                if (item is not null)
                {
                    Settings.SelectedTeacherMission = item;
                }
                else Settings.SelectedTeacherMission = missionTeacherItem;
                // The confirmation runs without being awaited, so the list reload below starts
                // before the user answers.
                itemBtnRight_Clicked2(null, null);

                if (item is not null)
                {
                    imgBtnTeacherMissions_Clicked(null, null);
                }
            }
        }
    }
    public async void itemBtnRight_Clicked2(object? sender, EventArgs e)
    {
        string missionTitle = Settings.SelectedTeacherMission.MissionTitle;
        var action = await Shell.Current.DisplayActionSheet("警告：确认删除题目【" + missionTitle + "】及其所有视频?请注意，此操作无法撤消！", "Cliked when an option is selected.", "确认删除", "取消");
        if (action != "确认删除")
        {
            return;
        }
        Settings.NeedRefreshMainPage = true;
        // The mission is closed on the server only after the user picks "确认删除".
        await Function.TeacherMissionIsOver(Settings.SelectedTeacherMission.MissionId);
    }
    public async void NavigationOpenCheckMission(string missionId)
    {
        // The "///" absolute route replaces the navigation stack. The mission id goes into the
        // query without escaping.
        await Shell.Current.GoToAsync($"///CheckMissionPage?id={missionId}");
    }
}
