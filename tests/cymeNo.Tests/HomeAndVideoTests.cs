/*
 * Drives the started app's home tab and video pages the way a user would, against the shared
 * server from ServerFixture, and checks what the pages show and what the server and the phone's
 * SQLite database end up holding. Every touch of the UI goes through Run, Do or OnMain so it
 * happens on the main thread, and Until waits for the page loads and saves that follow. Helpers
 * build the data first: NewUser registers users, LocalVideo writes a recorded video's files and
 * row, CloudVideo uploads one, and MissionVideo ties one to a mission's practice record. SignIn
 * and GoTo leave the shell on a known tab with no modal open, so each test starts from the home
 * tab whatever the one before left behind.
 */
using System.Reflection;
using Android.App;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;
using cymeNo.Views;
using static cymeNo.Tests.TestApp;

namespace cymeNo.Tests;

/// <summary>
/// The home tab (agreement popup, a student's practice and missions, a teacher's requests and missions,
/// creating and ending missions) and the video pages (my videos, upload, delete, save, review, comment, pick),
/// driven through the started app as a user drives them.
/// </summary>
[Collection("Server")]
public class HomeAndVideoTests
{
    /// <summary>
    /// Kept so tests can remove or restore rows in server.Store and delete files under FilesDir,
    /// making the server fail on purpose.
    /// </summary>
    readonly CymenoServer.StandInServer server;

    /// <summary>
    /// xUnit supplies the shared ServerFixture because the class is in the Server collection, so
    /// these tests never run in parallel with others in that collection.
    /// </summary>
    public HomeAndVideoTests(ServerFixture server)
    {
        this.server = server.Server;
        // Started is read before the database is opened; its value is not needed here.
        _ = StartTests.Started;
        // The user agreed at the first start (the agreement test starts over without it).
        using var db = new SQLite.SQLiteConnection(Data.SqliteConstants.DatabasePath);
        // Inserted only when the table is empty, so the table keeps a single row across tests and
        // the home tab does not offer the agreement popup over the pages the other tests drive.
        if (db.Table<Agreement>().Count() == 0)
            db.Insert(new Agreement { Id = Guid.NewGuid().ToString(), UserAgreement = true, PrivateAgreement = true });
    }

    static Window Window => StartTests.Started;
    static AppShell Shell => (AppShell)Window.Page;
    /// <summary>
    /// StartTests.OnMain takes an async function, so synchronous work is wrapped in a completed
    /// task; Run and Do return a dummy 0 only to fit that signature.
    /// </summary>
    static Task<T> OnMain<T>(Func<T> work) => StartTests.OnMain(() => Task.FromResult(work()));
    static Task Run(Action work) => OnMain(() => { work(); return 0; });
    static Task Do(Func<Task> work) => StartTests.OnMain(async () => { await work(); return 0; });

    /// <summary>Closes what other tests left open and goes to a tab.</summary>
    static Task GoTo(string route) => Do(async () =>
    {
        // Pops every modal without animation, so a popup an earlier or failed test left open
        // cannot sit over the tab being opened.
        while (Window.Navigation.ModalStack.Count > 0)
            await Window.Navigation.PopModalAsync(false);
        // A route starting with // replaces the shell's navigation stack, which also drops pushed
        // pages such as LoginPage or ScorePage.
        await Shell.GoToAsync(route, false);
    });

    static Page Current => Shell.CurrentPage;
    /// <summary>
    /// Null when no modal is open; tests use this to wait for popups to appear or close.
    /// </summary>
    static Page Modal => Window.Navigation.ModalStack.LastOrDefault();
    /// <summary>
    /// Walks the element's whole visual tree and keeps the parts of type T, so controls without an
    /// x:Name can still be found by their Text.
    /// </summary>
    static IEnumerable<T> All<T>(Element root) => ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>();

    /// <summary>Signs in on LoginPage, as 我的 → 登录 does.</summary>
    static async Task SignIn(User user)
    {
        await GoTo("//MyPage");
        await Do(() => Shell.GoToAsync("loginPage", false));
        await Run(() =>
        {
            var login = (LoginPage)Current;
            login.FindByName<Entry>("entryUserName").Text = user.PhoneNumber;
            login.FindByName<Entry>("entryPsw").Text = user.Password;
            // Single throws if the page has no button, or more than one, with this text, failing
            // the test instead of pressing the wrong one.
            All<Button>(login).Single(b => b.Text == "登录").SendClicked();
        });
        // Sign-in is asynchronous; the page leaving LoginPage is the sign that it finished and
        // navigated back.
        await Until(() => Current is not LoginPage);
        // Ends on the home tab, which every caller reads next.
        await GoTo("//MainPage");
    }

    /// <summary>A user registered on the server, with VIP for vipDays more days.</summary>
    static async Task<User> NewUser(bool isTeacher, string name, double vipDays = 30)
    {
        // The number is 139 plus eight random digits, so each test gets a fresh account; VipTime
        // is vipDays from now, so a negative vipDays gives a user whose VIP has already lapsed,
        // for example -3 is three days ago.
        var user = new User { PhoneNumber = "139" + Random.Shared.Next(10000000, 99999999), Password = "pw123456", Name = name, Sex = "", ImageUrl = "", IsTeacher = isTeacher, RegisterTime = DateTime.Now.AddDays(-60), VipTime = DateTime.Now.AddDays(vipDays) };
        // Registration must answer 注册成功, otherwise the test fails here rather than later at
        // sign-in.
        Assert.Equal("注册成功", await new UserViewModel().Register(user));
        return user;
    }

    /// <summary>The row the list shows for its index-th item (as the platform realises it).</summary>
    static Cell Row(ListView list, int index) => ((ITemplatedItemsView<Cell>)list).TemplatedItems[index];

    /// <summary>The view a CollectionView's template makes for an item.</summary>
    static View Row(CollectionView cv, object item)
    {
        // A fresh view from the template, not the one on screen; bound to the same item, its
        // bindings and commands act on that item as the shown row would.
        var view = (View)cv.ItemTemplate.CreateContent();
        view.BindingContext = item;
        return view;
    }

    /// <summary>A tap on a view: each of its tap recognizers fires (command and Tapped).</summary>
    static void Tap(View view)
    {
        foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(g, new object[] { view, null });
    }

    /// <summary>
    /// Goes through IButtonController so Clicked and the button's Command fire as for a real press.
    /// </summary>
    static void Click(ImageButton button) => ((IButtonController)button).SendClicked();

    /// <summary>A tap on a CollectionView row: on the part of it that carries the row's tap command.</summary>
    static void TapRow(CollectionView cv, object item) =>
        Tap(All<View>(Row(cv, item)).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command != null)));

    /// <summary>我的 → 我的视频, signed in as the user: the page once its list has loaded.</summary>
    static async Task<(UserVideoPage page, CollectionView list)> MyVideos(User user, int count)
    {
        // Signing in ends on the home tab, so 我的 is opened again afterwards.
        await SignIn(user);
        await GoTo("//MyPage");
        // TextCell has no public way to raise a tap, so Cell.OnTapped is called by reflection on
        // the one 我的视频 cell of the page's only TableView, which runs its tap handlers.
        await Run(() => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(All<TableView>(Current).Single().Root.SelectMany(section => section).OfType<TextCell>().Single(c => c.Text == "我的视频"), null));
        // Waits for both the page and its load: count is the number of videos the caller set up,
        // phone and cloud together, so the test goes on only once all are listed.
        await Until(() => Current is UserVideoPage && (Current.FindByName<CollectionView>("cvVideos").ItemsSource as IList<UserVideo>)?.Count == count);
        return await OnMain(() => ((UserVideoPage)Current, Current.FindByName<CollectionView>("cvVideos")));
    }

    /// <summary>
    /// The cast holds only once the list has loaded, which MyVideos waits for.
    /// </summary>
    static IList<UserVideo> Videos(CollectionView list) => (IList<UserVideo>)list.ItemsSource;

    /// <summary>The row's 删除 / 保存 swipe item.</summary>
    static void Swipe(CollectionView list, string id, string text) =>
        ((Microsoft.Maui.ISwipeItem)((SwipeView)Row(list, Videos(list).Single(v => v.Id == id))).RightItems.OfType<SwipeItem>().Single(i => i.Text == text)).OnInvoked();

    /// <summary>
    /// Each video row has exactly one ImageButton, its upload button.
    /// </summary>
    static void Upload(CollectionView list, string id) =>
        Click(All<ImageButton>(Row(list, Videos(list).Single(v => v.Id == id))).Single());

    /// <summary>
    /// Reads the home page through the first shell item's first content, so it is reachable even
    /// while another tab or page is current.
    /// </summary>
    static MainPage Home => (MainPage)((IShellContentController)Shell.Items[0].Items[0].Items[0]).Page;

    [Fact]
    public async Task AgreementPopup_NotAgreedComesBack_AgreedIsSavedAndStaysAway()
    {
        // A first start on this device: no agreement saved (the page keeps what it has seen only in memory).
        using (var db = new SQLite.SQLiteConnection(Data.SqliteConstants.DatabasePath))
            db.DeleteAll<Agreement>();
        // MainPage keeps what it has seen in the private field Agreemented; setting it false makes
        // the page check again instead of trusting what it saw before the rows were deleted.
        await Run(() => typeof(MainPage).GetField("Agreemented", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Home, false));

        // Each time the user comes back to the home tab, the popup shows until it is agreed to.
        async Task<Page> ComeHome()
        {
            // Leaving for another tab and coming back makes the home page appear again, which is
            // when the popup is offered.
            await GoTo("//ClassesPage");
            await Do(() => Shell.GoToAsync("//MainPage", false));
            // Gives the popup up to 20 × 50 ms, one second, to show; after that a null modal means
            // no popup.
            for (int i = 0; i < 20 && await OnMain(() => Modal) == null; i++) await Task.Delay(50);
            return await OnMain(() => Modal);
        }
        async Task Answer(Page popup, string text)
        {
            // Answers by the button's text and waits for the popup to close before the database is
            // read.
            await Run(() => All<Button>(popup).Single(b => b.Text == text).SendClicked());
            await Until(() => Modal == null);
        }

        await Answer(await ComeHome(), "不同意");
        // Declining saves nothing, so the popup comes back on the next visit.
        Assert.Empty(await new Data.SqliteDatabase().GetAgreementItemAsync());

        await Answer(await ComeHome(), "同意");
        // The row is saved after the popup closes, hence the wait before reading it.
        await Until(async () => (await new Data.SqliteDatabase().GetAgreementItemAsync()).Count > 0);
        var saved = Assert.Single(await new Data.SqliteDatabase().GetAgreementItemAsync());
        Assert.True(saved.UserAgreement && saved.PrivateAgreement);

        // Once agreed, the popup stays away for the whole one-second wait.
        Assert.Null(await ComeHome());
    }

    [Fact]
    public async Task Student_SeesTodaysPractice_AndTheChartByWeekMonthAndYear()
    {
        var student = await NewUser(false, "小芳");
        // Twelve minutes and four pauses today; SpendMin and Suspends are what the home labels
        // below show.
        var record = new RecordItem { UserId = student.Id, ScoreId = "score-twinkle", StartTime = DateTime.Now.AddMinutes(-12), EndTime = DateTime.Now, SpendSec = 720, SpendMin = 12, Scores = 1, Measures = 8, Notes = 30, Suspends = 4 };
        await SaveRecord(record);

        await SignIn(student);
        var home = await OnMain(() => Home);
        // Waits for the home page to load the signed-in student's practice; gridUser is the
        // student's part of the page.
        await Until(() => All<Label>(home).Any(l => l.Text == "今日练琴12分钟"));
        Assert.True(await OnMain(() => All<Label>(home).Any(l => l.Text == "停顿4次") && home.FindByName<Grid>("gridUser").IsVisible));
        var bars = await OnMain(() => home.FindByName<AlohaKit.Controls.BarChart>("barChart"));
        string[] week = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };
        // DayOfWeek numbers Sunday as 0, matching the order of the week array, so today's bar
        // carries the 12 minutes.
        Assert.Equal(12, bars.Entries.Single(e => e.Label == week[(int)DateTime.Today.DayOfWeek]).Value);

        // 月: the bars are the weeks of this month; 年: the months.
        async Task Press(string border) => await Run(() => Tap(home.FindByName<Border>(border)));
        await Press("borderMonth");
        // The week of the month today falls in: the days before the 1st in its week, counted by
        // the 1st's day of week, are added before dividing by 7; for a month starting on a
        // Wednesday (3), the 15th gives (14 + 3) / 7 = 2, the third bar.
        int weekOfMonth = (DateTime.Today.Day - 1 + (int)new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).DayOfWeek) / 7;
        // A month has at least four week bars; the first label shows the month view replaced the
        // week view.
        await Until(() => bars.Entries.Count >= 4 && bars.Entries[0].Label == "第一周");
        Assert.Equal(12, bars.Entries[weekOfMonth].Value);
        await Press("borderYear");
        // Twelve bars, one per month with index 0 for January, so today's month sits at Month - 1.
        await Until(() => bars.Entries.Count == 12);
        Assert.Equal(12, bars.Entries[DateTime.Today.Month - 1].Value);

        // 练琴时间 shows the bar chart in place of the growth curve.
        await Run(() => home.FindByName<AlohaKit.Controls.SegmentedControl>("segTab").SelectedIndex = 1);
        Assert.True(await OnMain(() => bars.IsVisible && !home.FindByName<View>("multiChart").IsVisible));
        await Run(() => home.FindByName<AlohaKit.Controls.SegmentedControl>("segTab").SelectedIndex = 0);
    }

    [Fact]
    public async Task Student_TapsAPendingMission_ScorePageOpensWithIt_AndItsDetailPopupTellsIt()
    {
        // The first mission comes from ServiceTests.ClassWithMission; a second one for the same
        // class and student is made below.
        var (teacher, student, classItem, mission) = await ServiceTests.ClassWithMission();
        // A second mission with the teacher's demo video, played at bar 1 two seconds in.
        var demo = await LocalVideo(teacher, "score-twinkle");
        // MeasuresPosition holds a measure index, '@' and the playing time with milliseconds; here
        // measure 0 starts two seconds after RecordTime.
        demo.MeasuresPosition = $"0@{demo.RecordTime.AddSeconds(2):yyyy-MM-dd HH:mm:ss.fff}";
        // Uploaded first so the mission can point to the demo through TeacherVideoId.
        await new UserVideoViewModel().UploadVideo(demo);
        // NeedUsers names the student, so the mission shows on their list; NeedMeasures holds
        // index:times pairs, here measure 0 once.
        var withDemo = await new MissionService().CreateMission(new Mission { Name = "小星星", TeacherId = teacher.Id, ClassId = classItem.Id, ScoreId = "score-twinkle", Tempo = 100, NeedUsers = student.Id, NeedMeasures = "0:1", NeedScores = 0, NeedNotes = "", CreateTime = DateTime.Now, EndTime = DateTime.Now.AddDays(7), TeacherVideoId = demo.Id });
        await SignIn(student);
        var list = await OnMain(() => Home.FindByName<ListView>("listViewUserMissions"));
        // Both missions must be listed before any index is taken from ItemsSource.
        await Until(() => list.IsVisible && (list.ItemsSource as IEnumerable<Mission>)?.Count() == 2);
        // Looked up by id each time, so nothing depends on the order the list shows the missions
        // in.
        int Index(Mission m) => ((IList<Mission>)list.ItemsSource).Select(x => x.Id).ToList().IndexOf(m.Id);

        // The row's detail icon opens the 任务详情 popup.
        await Run(() => All<ImageButton>(((ViewCell)Row(list, Index(mission))).View).Single().SendClicked());
        await Until(() => Modal != null);
        var texts = await OnMain(() => All<Label>(Modal).Select(l => l.Text).ToList());
        Assert.Contains("任务详情", texts);
        Assert.Contains("《小星星》  ♪100", texts);
        Assert.Contains("李老师 [二班]", texts);
        Assert.Contains("整谱练习2遍", texts);
        Assert.Contains("跟奏练习", texts);

        // Tapping the row opens the score page on the mission.
        await GoTo("//MainPage");
        // NotifyRowTapped raises the list's item-tapped event as a finger on that row would.
        await Run(() => list.NotifyRowTapped(Index(mission), null));
        await Until(() => Current is ScorePage);
        // The first mission has no TeacherVideoId, so the score page hides its video button.
        Assert.Equal((mission.Id, false), await OnMain(() => (((ScorePage)Current).MissionItem.Id, Field<ImageButton>(Current, "imgBtnVideo").IsVisible)));

        // The one with a demo video brings it: the video button shows, with a jump for bar 1.
        await GoTo("//MainPage");
        await Run(() => list.NotifyRowTapped(Index(withDemo), null));
        await Until(() => Current is ScorePage page && page.MissionItem.Id == withDemo.Id);
        Assert.Equal((demo.Id, true), await OnMain(() => (((ScorePage)Current).UserVideoItem?.Id, Field<ImageButton>(Current, "imgBtnVideo").IsVisible)));
        // dicVideoForward has one key per measure with a jump point; the demo's MeasuresPosition
        // names only measure 0.
        Assert.Equal(new[] { 0 }, await OnMain(() => Field<Dictionary<int, Grid>>(Current, "dicVideoForward").Keys.ToArray()));
        await GoTo("//MainPage");
    }

    [Fact]
    public async Task StudentWithoutVip_GetsTheTipInPlaceOfTheMissions()
    {
        // VIP ended three days ago.
        var student = await NewUser(false, "小军", vipDays: -3);
        await SignIn(student);
        // labMissionTip shown and the mission list hidden is how the home page answers a student
        // without VIP.
        await Until(() => Home.FindByName<Label>("labMissionTip").IsVisible);
        Assert.False(await OnMain(() => Home.FindByName<ListView>("listViewUserMissions").IsVisible));
    }

    /// <summary>A student's practice video of the mission, uploaded as J51 does it.</summary>
    static async Task<UserVideo> MissionVideo(User student, Mission mission)
    {
        // MissionId ties the practice, and through the record id the video, to the mission, so it
        // is listed among the mission's videos.
        var record = new RecordItem { UserId = student.Id, ScoreId = mission.ScoreId, MissionId = mission.Id, StartTime = DateTime.Now.AddMinutes(-5), EndTime = DateTime.Now, SpendSec = 300, SpendMin = 5, Notes = 20, Suspends = 2, Measures = 2, MeasureDone = "0:1", NoteSuspend = "0:0:2" };
        await SaveRecord(record);
        return await CloudVideo(student, record.Id);
    }

    static async Task SaveRecord(RecordItem record)
    {
        // SaveDataAsync is not awaited here; the next line waits until the record can be read back
        // through the same service before going on.
        new RecordItemService().SaveDataAsync(record);
        await Until(async () => await new RecordItemService().GetUserRecordById(record.Id) != null);
    }

    /// <summary>A cloud video: recorded on the phone, then uploaded.</summary>
    static async Task<UserVideo> CloudVideo(User user, string recordId = "")
    {
        // The same recorded files as a phone video, of the twinkle score.
        var video = await LocalVideo(user, "score-twinkle", recordId);
        await new UserVideoViewModel().UploadVideo(video);
        // UploadVideo sets IsUpload on this same object when it succeeds; false means the upload
        // failed.
        Assert.True(video.IsUpload);
        return video;
    }

    /// <summary>A video the score page recorded and kept on the phone: its files in the app's folder and its SQLite row.</summary>
    static async Task<UserVideo> LocalVideo(User user, string scoreId = "score-ode", string recordId = "")
    {
        // Any id other than score-ode gets the twinkle name and file, so callers pass only those
        // two ids unless they overwrite the score fields afterwards.
        var (scoreName, scoreFile) = scoreId == "score-ode" ? ("欢乐颂", "ode_to_joy.musicxml") : ("小星星", "twinkle.musicxml");
        // A GUID without dashes names both files, so no two videos share a file.
        string name = Guid.NewGuid().ToString("N");
        // pipa.mp4 from the server project's seed files is the video content; its size becomes
        // VideoLength below.
        File.Copy(Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "video", "pipa.mp4"), Path.Combine(FileSystem.Current.AppDataDirectory, name + ".mp4"));
        // A tiny snapshot file, so the row's image path exists.
        File.WriteAllBytes(Path.Combine(FileSystem.Current.AppDataDirectory, name + ".jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        var video = new UserVideo
        {
            Id = Guid.NewGuid().ToString(), UserId = user.Id, ScoreId = scoreId, ScoreName = scoreName, ScoreFileName = scoreFile, Tempo = 90, RecordItemId = recordId,
            VideoUrl = name + ".mp4", VideoSnapUrl = name + ".jpg", RecordTime = DateTime.Now.AddSeconds(-30), EndTime = DateTime.Now,
        };
        // FullVideoUrl must point at the copied file, otherwise FileInfo.Length throws.
        video.VideoLength = new FileInfo(video.FullVideoUrl).Length;
        // The SQLite row is what makes the video appear in 我的视频 as a phone video.
        await new Data.SqliteDatabase().SaveUserVideoAsync(video);
        return video;
    }

    [Fact]
    public async Task Teacher_ApprovesOneJoinRequestAndRejectsAnother_OnTheHomePage()
    {
        var teacher = await NewUser(true, "周老师");
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "三班", Description = "", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name, TeacherImageUrl = "" });
        var (a, b, c) = (await NewUser(false, "小甲"), await NewUser(false, "小乙"), await NewUser(false, "小丙"));
        foreach (var s in new[] { a, b, c })
            await new JoinClassService().JoinClass(new JoinClassItem { UserId = s.Id, ClassId = classItem.Id, TeacherId = teacher.Id, TeacherName = teacher.Name, TeacherImageUrl = "", ClassName = classItem.Name, JoinTime = DateTime.Now, ReviewStatus = "等待审核" });

        await SignIn(teacher);
        var home = await OnMain(() => Home);
        var list = await OnMain(() => home.FindByName<ListView>("listViewJoinClass"));
        // gridTeacher is the teacher's part of the home page; waiting for all three requests
        // avoids tapping rows of a half-loaded list.
        await Until(() => home.FindByName<Grid>("gridTeacher").IsVisible && (list.ItemsSource as IList<JoinClassItem>)?.Count == 3);
        // 同意/拒绝 wait for a request to be picked.
        Assert.False(await OnMain(() => home.FindByName<Button>("btnAgree").IsEnabled || home.FindByName<Button>("btnReject").IsEnabled));

        async Task Review(User student, string button)
        {
            await Run(() =>
            {
                // Finds the student's row by user id, because rows leave the list as they are
                // reviewed and the indexes shift.
                list.NotifyRowTapped(((IList<JoinClassItem>)list.ItemsSource).ToList().FindIndex(j => j.UserId == student.Id), null);
                // Picking a row is what enables the button.
                Assert.True(home.FindByName<Button>(button).IsEnabled);
                home.FindByName<Button>(button).SendClicked();
            });
            // A reviewed request leaves the list; waiting for that keeps the next review from
            // tapping a stale index.
            await Until(() => ((IList<JoinClassItem>)list.ItemsSource).All(j => j.UserId != student.Id));
        }
        await Review(a, "btnAgree");
        await Review(b, "btnReject");

        // A request the server no longer has: the review is not saved, so it stays waiting in the list.
        server.Store.Joins.RemoveAll(j => j.UserId == c.Id);
        // Index 0 is c, the only request left after the two reviews.
        await Run(() => { list.NotifyRowTapped(0, null); home.FindByName<Button>("btnAgree").SendClicked(); });
        // A failed review changes nothing on screen, so the test waits a fixed half second before
        // checking.
        await Task.Delay(500);
        Assert.Equal((c.Id, "等待审核"), await OnMain(() => ((IList<JoinClassItem>)list.ItemsSource).Select(j => (j.UserId, j.ReviewStatus)).Single()));

        // Only the approved student becomes a class member; the rejected one and c do not.
        Assert.Equal(a.Id, Assert.Single(await new UserService().GetClassUser(classItem.Id)).Id);
        // The teacher's join list still holds b with status 拒绝, so a rejection is stored rather
        // than deleted.
        var reviewed = await new JoinClassService().GetJoinClassesByTeacher(new JoinClassItem { TeacherId = teacher.Id });
        Assert.Equal("拒绝", reviewed.Single(j => j.UserId == b.Id).ReviewStatus);
    }

    [Fact]
    public async Task Teacher_SelectsAMission_SeesItsVideos_AndOpensOneFromTheMissionVideosPage()
    {
        var (teacher, student, _, mission) = await ServiceTests.ClassWithMission();
        var video = await MissionVideo(student, mission);

        await SignIn(teacher);
        var home = await OnMain(() => Home);
        var missions = await OnMain(() => home.FindByName<ListView>("listViewTeacherMissions"));
        await Until(() => (missions.ItemsSource as IList<Mission>)?.Count == 1);
        // Selecting the mission loads its students' videos into cvVideos.
        await Run(() => missions.NotifyRowTapped(0, null));
        var tiles = await OnMain(() => home.FindByName<CollectionView>("cvVideos"));
        await Until(() => (tiles.ItemsSource as IList<UserVideo>)?.SingleOrDefault()?.Id == video.Id);
        // A tile opens the review page.
        await Run(() => TapRow(tiles, ((IList<UserVideo>)tiles.ItemsSource)[0]));
        await Until(() => Current is UserVideoReviewPage);
        Assert.Equal(video.Id, await OnMain(() => ((UserVideoReviewPage)Current).UserVideoItem.Id));
        // '..' pops the review page back to the home tab.
        await Do(() => Shell.GoToAsync("..", false));

        // The expand icon opens 任务视频 with the same videos; there too a tile opens the review page.
        await Run(() => Click(home.FindByName<ImageButton>("imgBtnMissionUsersVideos")));
        await Until(() => Current is UsersVideosPage);
        var page = await OnMain(() => Current);
        Assert.Equal("任务视频", await OnMain(() => page.Title));
        // Assert.Single also checks that the page shows exactly one video, the uploaded one.
        var shown = await OnMain(() => Assert.Single((IList<UserVideo>)page.FindByName<CollectionView>("cvVideos").ItemsSource));
        await Run(() => TapRow(page.FindByName<CollectionView>("cvVideos"), shown));
        await Until(() => Current is UserVideoReviewPage);
        Assert.Equal(video.Id, await OnMain(() => ((UserVideoReviewPage)Current).UserVideoItem.Id));
        await GoTo("//MainPage");
    }

    [Fact]
    public async Task Teacher_EndsAMissionEarly_OnlyAfterPickingItAndConfirming()
    {
        var (teacher, student, _, mission) = await ServiceTests.ClassWithMission();
        await SignIn(teacher);
        var home = await OnMain(() => Home);
        var missions = await OnMain(() => home.FindByName<ListView>("listViewTeacherMissions"));
        await Until(() => (missions.ItemsSource as IList<Mission>)?.Count == 1);
        // One close button serves every step below; its click first checks that a mission is
        // picked, then asks to confirm.
        var close = await OnMain(() => (IButtonController)home.FindByName<ImageButton>("imgBtnClose"));
        // Drops alerts raised before this point, so the checks below see only the ones this test
        // causes.
        AndroidHost.TakeAlerts();

        await Run(() => close.SendClicked());
        // Alerts are matched as title and message joined by ': '; with no mission picked the app
        // asks for one.
        await Until(() => AndroidHost.TakeAlerts().Contains("提醒: 请选择任务"));

        // With a mission picked the app asks to confirm; no TapOnNextAlert was set for this alert,
        // and the mission stays, as the next lines check.
        await Run(() => { missions.NotifyRowTapped(0, null); close.SendClicked(); });    // 取消
        await Until(() => AndroidHost.TakeAlerts().Contains("提醒！: 确认提前结束《小星星》任务？"));
        Assert.Single(await new MissionService().GetMissionsByTeacher(teacher.Id));

        // Confirmed while the server has lost the mission: not closed, so it stays listed.
        var lost = server.Store.Missions.Single(m => m.Id == mission.Id);
        // Removed from the server store only, so the close request fails while the app still lists
        // the mission.
        server.Store.Missions.Remove(lost);
        // TapOnNextAlert(true) answers the next confirmation with its accept button.
        AndroidHost.TapOnNextAlert(true);
        await Run(() => close.SendClicked());
        // Waits for the confirmation to have been shown, then gives the failed close half a second
        // before checking.
        await Until(() => AndroidHost.TakeAlerts().Any());
        await Task.Delay(500);
        Assert.Single(await OnMain(() => (IList<Mission>)missions.ItemsSource));
        // Restored, so the next confirmed close succeeds.
        server.Store.Missions.Add(lost);

        AndroidHost.TapOnNextAlert(true);
        await Run(() => close.SendClicked());
        // A successful close removes the mission from the home list.
        await Until(() => ((IList<Mission>)missions.ItemsSource).Count == 0);
        // The server no longer has it for the teacher either.
        Assert.Empty(await new MissionService().GetMissionsByTeacher(teacher.Id));
        // Nor is it on the member's 待完成任务 any more.
        Assert.Empty(await new MissionService().GetUserMissions(student.Id));
    }

    [Fact]
    public async Task TeacherMissionsPage_ListsTheMissions_ChecksOnesVideos_AndEndsOne()
    {
        var (teacher, student, _, mission) = await ServiceTests.ClassWithMission();
        var video = await MissionVideo(student, mission);
        await SignIn(teacher);
        // Waits for the home list, so the missions page is opened after the teacher's data has
        // loaded.
        await Until(() => (Home.FindByName<ListView>("listViewTeacherMissions").ItemsSource as IList<Mission>)?.Count == 1);
        await Run(() => Click(Home.FindByName<ImageButton>("imgBtnTeacherMissions")));
        await Until(() => Current is TeacherMissionsPage);
        var page = await OnMain(() => Current);
        var list = await OnMain(() => page.FindByName<ListView>("listViewTeacherMissions"));
        Assert.Equal(mission.Id, await OnMain(() => Assert.Single((IList<Mission>)list.ItemsSource).Id));

        // The row's check icon opens the mission's videos.
        await Run(() => Click(All<ImageButton>(((ViewCell)Row(list, 0)).View).Last()));
        // The videos page is ready once its single tile is the uploaded video.
        await Until(() => Current is UsersVideosPage && (Current.FindByName<CollectionView>("cvVideos").ItemsSource as IList<UserVideo>)?.SingleOrDefault()?.Id == video.Id);
        await Do(() => Shell.GoToAsync("..", false));

        // 结束任务 on the toolbar, confirmed; while the server has lost the mission it is not closed and stays listed.
        var lost = server.Store.Missions.Single(m => m.Id == mission.Id);
        server.Store.Missions.Remove(lost);
        AndroidHost.TakeAlerts();
        AndroidHost.TapOnNextAlert(true);
        // The row is tapped again before each activation so the toolbar action has a mission to
        // close; the item is found by its icon's file name.
        await Run(() => { list.NotifyRowTapped(0, null); ((IMenuItemController)page.ToolbarItems.Single(t => t.IconImageSource.ToString().Contains("closemission"))).Activate(); });
        await Until(() => AndroidHost.TakeAlerts().Any());
        await Task.Delay(500);
        // Not closed: the mission is still the one row.
        Assert.Single(await OnMain(() => (IList<Mission>)list.ItemsSource));
        server.Store.Missions.Add(lost);
        AndroidHost.TapOnNextAlert(true);
        await Run(() => { list.NotifyRowTapped(0, null); ((IMenuItemController)page.ToolbarItems.Single(t => t.IconImageSource.ToString().Contains("closemission"))).Activate(); });
        await Until(() => ((IList<Mission>)list.ItemsSource).Count == 0);
        // Closed: neither the list nor the server has the mission.
        Assert.Empty(await new MissionService().GetMissionsByTeacher(teacher.Id));
        await GoTo("//MainPage");
    }

    /// <summary>琴谱 + opens the score library in pick mode; the tapped score comes back, and the page holds it once picked holds (on CreateMissionPage, untold: its measures show).</summary>
    static async Task PickScore(Page page, string scoreId, Func<bool> picked = null)
    {
        // The page must have a btnSelectScore button.
        await Run(() => page.FindByName<Button>("btnSelectScore").SendClicked());
        // Waits until ScoresPage's view model has loaded scores, since the tap looks the score up
        // in cvScores.
        await Until(() => Current is ScoresPage && (((ScoresViewModel)Current.BindingContext).Scores?.Count ?? 0) > 0);
        // The score is found by id; Single fails if the library lacks it.
        await Run(() => { var cv = Current.FindByName<CollectionView>("cvScores"); TapRow(cv, ((IList<Score>)cv.ItemsSource).Single(x => x.Id == scoreId)); });
        // Back on the calling page the picked check runs; without one, the CreateMissionViewModel
        // check is used, which fits CreateMissionPage only.
        await Until(() => Current == page && (picked ?? (() => ((CreateMissionViewModel)page.BindingContext).JPViewModel != null))(), "score picked");
    }

    [Fact]
    public async Task Teacher_CreatesAMission_PickingClassScoreMeasuresAndADemoVideo()
    {
        var (teacher, student, classItem, _) = await ServiceTests.ClassWithMission();
        // A cloud video of the twinkle score and a phone video of ode_to_joy; only the first
        // matches the score picked below.
        var demo = await CloudVideo(teacher);
        await LocalVideo(teacher);
        await SignIn(teacher);
        await Run(() => Click(Home.FindByName<ImageButton>("imgBtnCreate")));
        await Until(() => Current is CreateMissionPage);
        var page = await OnMain(() => Current);
        var vm = await OnMain(() => (CreateMissionViewModel)page.BindingContext);

        // 班级: its members are all picked.
        await Run(() => { var picker = page.FindByName<Picker>("pickerClass"); picker.SelectedItem = ((IList<ClassItem>)picker.ItemsSource).Single(c => c.Id == classItem.Id); });
        await Until(() => page.FindByName<CollectionView>("cvClassUsers").SelectedItems?.Count == 1);

        // 琴谱 +: the score library in pick mode hands the tapped score back; its measures show.
        await PickScore(page, "score-twinkle");
        Assert.Equal("小星星", await OnMain(() => page.FindByName<Entry>("entrySelectedScore").Text));
        // A tapped bar takes the 次数 of that moment; tapped again it is dropped.
        var measures = await OnMain(() => vm.JPViewModel.measureList);
        // Traced: with 次数 3, measures 0 and 2 take 3; with 次数 2, measure 1 takes 2 and measure 2
        // is dropped, leaving 0:3|1:2, checked below.
        await Run(() => { vm.PracticeTimes = 3; Tap(measures[0].border); Tap(measures[2].border); vm.PracticeTimes = 2; Tap(measures[1].border); Tap(measures[2].border); });

        // 示范 +: only this score's videos of mine are offered; the tapped one comes back.
        await Run(() => page.FindByName<Button>("btnSelectVideo").SendClicked());
        // Waits for the offered list, which must not be empty before a tap.
        await Until(() => Current is SelectUserVideoPage && (Current.FindByName<CollectionView>("cvVideos").ItemsSource as IList<UserVideo>)?.Count > 0);
        // Assert.Single checks only one video is offered: the cloud twinkle video, not the
        // ode_to_joy phone one.
        await Run(() => { var cv = Current.FindByName<CollectionView>("cvVideos"); TapRow(cv, Assert.Single((IList<UserVideo>)cv.ItemsSource)); });
        await Until(() => Current == page && vm.SelectedUserVideo != null);
        // The picked video is shown by its RecordTime to the minute.
        Assert.Equal(demo.RecordTime.ToString("yyyy-MM-dd HH:mm"), await OnMain(() => page.FindByName<Entry>("entrySelectedVideo").Text));

        // The page's only Editor is the description, used below to find the created mission.
        await Run(() => { All<Editor>(page).Single().Text = "注意左手"; All<Button>(page).Single(b => b.Text == "创建任务").SendClicked(); });
        // A successful create leaves the page.
        await Until(() => Current != page);
        Assert.Equal("创建成功", vm.Tips);
        var created = (await new MissionService().GetMissionsByTeacher(teacher.Id)).Single(m => m.Description == "注意左手");
        // The mission takes the score's name, the class's one member as NeedUsers, the demo's id,
        // and NeedScores 0 since no 整谱 count was set.
        Assert.Equal(("小星星", "score-twinkle", student.Id, demo.Id, 0), (created.Name, created.ScoreId, created.NeedUsers, created.TeacherVideoId, created.NeedScores));
        Assert.Equal(("0:3|1:2", ""), (created.NeedMeasures, measures[2].labMeasure.Text));
        // Tempo comes from the picked score's header.
        Assert.Equal(vm.JPViewModel.scoreHeadInfo.scoreTempo, created.Tempo);
        await GoTo("//MainPage");
    }

    [Fact]
    public async Task CreateMission_TellsWhatIsMissing_AndRefusesAnEndBeforeTheStartOrNow()
    {
        var (teacher, _, classItem, _) = await ServiceTests.ClassWithMission();
        await SignIn(teacher);
        // Reached from the 待检查任务 page's toolbar this time.
        await Run(() => Click(Home.FindByName<ImageButton>("imgBtnTeacherMissions")));
        await Until(() => Current is TeacherMissionsPage);
        // The toolbar item is found by its icon's file name containing newmission.
        await Run(() => ((IMenuItemController)Current.ToolbarItems.Single(t => t.IconImageSource.ToString().Contains("newmission"))).Activate());
        await Until(() => Current is CreateMissionPage);
        var page = await OnMain(() => Current);
        var vm = await OnMain(() => (CreateMissionViewModel)page.BindingContext);
        // Clicks 创建任务 and reads vm.Tips right after; each validation tip below is read this way.
        async Task<string> Create() { await Run(() => All<Button>(page).Single(b => b.Text == "创建任务").SendClicked()); return await OnMain(() => vm.Tips); }

        // The class is checked before the score.
        Assert.Equal("请选择任务班级！", await Create());
        // Picking a demo video also needs a score first.
        await Run(() => page.FindByName<Button>("btnSelectVideo").SendClicked());
        Assert.Equal("请选择琴谱", vm.Tips);
        await Run(() => { var picker = page.FindByName<Picker>("pickerClass"); picker.SelectedItem = ((IList<ClassItem>)picker.ItemsSource).Single(c => c.Id == classItem.Id); });
        await Until(() => vm.SelectedClassUsers?.Count == 1);
        // Cleared so the next Create reads a tip set by that click, not the one left by the video
        // button.
        vm.Tips = "";
        Assert.Equal("请选择琴谱", await Create());

        await PickScore(page, "score-ode");
        // The last DatePicker is the end date; yesterday is before the start, which the next
        // Create refuses.
        await OnMain(() => All<DatePicker>(page).Last().Date = DateTime.Today.AddDays(-1));
        Assert.Equal("结束时间不能早于开始时间！", await Create());
        // With the start two days back the end is after it but still before now.
        await Run(() => All<DatePicker>(page).First().Date = DateTime.Today.AddDays(-2));
        Assert.Equal("结束时间不能早于当前时间！", await Create());
        // Only the setup's mission exists; none of the refused creates saved one.
        Assert.Single(await new MissionService().GetMissionsByTeacher(teacher.Id));
        await GoTo("//MainPage");
    }

    [Fact]
    public async Task MyVideos_ListsTheLocalAndTheCloudVideos_AndTheCloudSpaceUsed()
    {
        var student = await NewUser(false, "小兰");
        var cloud = await CloudVideo(student);
        // One phone video and one cloud video, both copies of the same 140-byte clip.
        var local = await LocalVideo(student);
        var (page, list) = await MyVideos(student, 2);

        var shown = await OnMain(() => Videos(list).ToDictionary(v => v.Id));
        // IsUpload tells the two apart in the list.
        Assert.True(shown[cloud.Id].IsUpload && !shown[local.Id].IsUpload);
        // Only the cloud video counts toward the used space: one 140-byte file of the 5GB quota.
        Assert.Equal("140B/5GB", await OnMain(() => page.FindByName<ToolbarItem>("toolBarItemDiskSpace").Text));
        // The phone video's row labels: score name, tempo 90 and the 30-second length, as
        // LocalVideo set them.
        var texts = await OnMain(() => All<Label>(Row(list, shown[local.Id])).Select(l => l.Text).ToList());
        Assert.Contains("🎼《欢乐颂》", texts);
        Assert.Contains("♪=90", texts);
        Assert.Contains("30秒", texts);
        // No tip for a student with VIP; labTip may be null, hence the ?? "".
        Assert.Equal("", await OnMain(() => page.FindByName<Label>("labTip").Text ?? ""));
        // A student's page has no add button in its toolbar.
        Assert.False(await OnMain(() => page.ToolbarItems.Contains(page.FindByName<ToolbarItem>("toolBarAdd"))));
    }

    [Fact]
    public async Task Teacher_ImportsAVideo_FromMyVideosAdd_RefusingOneThatIsNotMp4()
    {
        // A teacher's 我的视频 keeps its add button, which opens the page to pick and import a video.
        var (teacherPage, _) = await MyVideos(await NewUser(true, "韩老师"), 0);
        var add = await OnMain(() => teacherPage.FindByName<ToolbarItem>("toolBarAdd"));
        Assert.Contains(add, await OnMain(() => teacherPage.ToolbarItems.ToList()));
        await Run(() => ((IMenuItemController)add).Activate());
        await Until(() => Current is TeacherPickVideoPage);
        var page = await OnMain(() => Current);
        string erhu = Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "video", "erhu.mp4");
        // The picked video's copy in the cache, the path the preview and the import check below
        // use.
        string copy = Path.Combine(FileSystem.Current.CacheDirectory, "tvideo.mp4");
        try
        {
            // A file that is not an MP4 is refused, and 导入 then still asks for a video.
            string text = Path.Combine(Path.GetTempPath(), $"cymeno-{Guid.NewGuid():N}.txt");
            File.WriteAllText(text, "不是视频");
            // CYMENO_VIDEO is set to the file the video pick should return.
            Environment.SetEnvironmentVariable("CYMENO_VIDEO", text);
            AndroidHost.TakeAlerts();
            await Run(() => page.FindByName<Button>("btnSelectVideo").SendClicked());
            // Refused by its type, so nothing is selected.
            await Until(() => AndroidHost.TakeAlerts().Contains("视频类型错误: 请选择新的视频"), "type refused");
            await Run(() => page.FindByName<Button>("btnImport").SendClicked());
            await Until(() => AndroidHost.TakeAlerts().Contains("提示: 请先选择视频"), "video asked for");
            // The entry stays empty: the refused file left no selection.
            Assert.Null(await OnMain(() => page.FindByName<Entry>("entrySelectedVideo").Text));

            // An MP4 is previewed from its copy in the cache.
            Environment.SetEnvironmentVariable("CYMENO_VIDEO", erhu);
            await Run(() => page.FindByName<Button>("btnSelectVideo").SendClicked());
            // The picked MP4 is copied to the cache path, which the entry shows.
            await Until(() => page.FindByName<Entry>("entrySelectedVideo").Text == copy, "video previewed");
            Assert.Equal(copy, await OnMain(() => page.FindByName<CommunityToolkit.Maui.Views.MediaElement>("mePickVideo").Source?.ToString()));

            // With a score and a tempo, 导入 writes the compressed copy over the preview and clears its tip.
            File.WriteAllText(copy, "");
            // TeacherPickVideoPage has no CreateMissionViewModel, so the picked check reads the
            // score entry instead.
            await PickScore(page, "score-twinkle", () => page.FindByName<Entry>("entrySelectedScore").Text == "小星星");
            await Run(() => page.FindByName<Slider>("sliderTempo").Value = 96);
            // The slider's value is mirrored in entryTempo.
            Assert.Equal("96", await OnMain(() => page.FindByName<Entry>("entryTempo").Text));
            await Run(() => page.FindByName<Button>("btnImport").SendClicked());
            // Import is done once the snapshot image is set and the tip is cleared.
            await Until(() => page.FindByName<Image>("imgPickVideo").Source != null && page.FindByName<Label>("labTip").Text == "", "imported");
            // The compressed result has the same bytes as erhu.mp4.
            Assert.Equal(File.ReadAllBytes(erhu), File.ReadAllBytes(copy));
            Assert.Equal((copy, false), await OnMain(() => (page.FindByName<Entry>("entrySelectedVideo").Text, page.FindByName<ActivityIndicator>("acInd").IsRunning)));
            // No alert and no crash were raised during the whole import.
            Assert.Empty(AndroidHost.TakeAlerts());
            Assert.Empty(AndroidHost.TakeCrashes());
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_VIDEO", null); }
        await GoTo("//MainPage");
    }

    [Fact]
    public async Task StudentWithLapsedVip_IsToldToSaveTheCloudVideos_AndCannotUpload()
    {
        // VIP ended two and a half days ago; the tip below reports it as 3天.
        var student = await NewUser(false, "小东", vipDays: -2.5);
        var local = await LocalVideo(student);
        var (page, list) = await MyVideos(student, 1);
        // The lapse comes with a warning to save the cloud videos within 30 days.
        Assert.Equal("VIP期限失效 (3天)，请在失效后30天内保存云端视频到本地，以免视频丢失。", await OnMain(() => page.FindByName<Label>("labTip").Text));

        // The upload button of the only row, the phone video.
        await Run(() => Upload(list, local.Id));
        // Refused at once with the VIP tip.
        Assert.Equal("VIP期限无效，购买VIP会员卡可使用此功能。", await OnMain(() => page.FindByName<Label>("labTip").Text));
        // Gives any upload 300 ms to reach the server before checking that none did.
        await Task.Delay(300);
        Assert.Empty(await new UserVideoService().GetUserVideosByUser(student.Id));
    }

    [Fact]
    public async Task Student_UploadsAPracticeVideo_ItGoesToTheCloudAndLeavesThePhone_UnlessItWouldPassTheQuota()
    {
        var student = await NewUser(false, "小南");
        var local = await LocalVideo(student);
        var huge = await LocalVideo(student);
        // 6L << 30 is 6 × 2^30 = 6,442,450,944 bytes, over the 5G the tip names; only the row's
        // length changes, the file stays 140 bytes.
        huge.VideoLength = 6L << 30;
        // Saved again so the list loads the large length.
        await new Data.SqliteDatabase().SaveUserVideoAsync(huge);
        var (page, list) = await MyVideos(student, 2);

        await Run(() => Upload(list, huge.Id));
        // Refused before any upload, since the size would pass the quota.
        Assert.Equal("云端空间将超过5G，请先删除部分云端视频。", await OnMain(() => page.FindByName<Label>("labTip").Text));

        await Run(() => Upload(list, local.Id));
        // IsUpload on the listed object turns true once the upload succeeds.
        await Until(() => Videos(list).Single(v => v.Id == local.Id).IsUpload);
        var uploaded = Assert.Single(await new UserVideoService().GetUserVideosByUser(student.Id));
        // Stored under /video/, the user's id and the phone file's name.
        Assert.Equal($"/video/{student.Id}/{Path.GetFileName(local.VideoUrl)}", uploaded.VideoUrl);
        // The file server serves the uploaded file, the 140-byte clip.
        Assert.Equal(140, (await new HttpClient().GetByteArrayAsync(Helper.FtpConstant.FileUrl + uploaded.VideoUrl)).Length);
        // The phone's copy goes once the upload is done.
        await Until(async () => !(await new Data.SqliteDatabase().GetUserVideoAsync()).Any(v => v.Id == local.Id) && !File.Exists(local.FullVideoUrl), "local copy removed");
        // Space used is now the one uploaded file; the large phone video does not count.
        Assert.Equal("140B/5GB", await OnMain(() => page.FindByName<ToolbarItem>("toolBarItemDiskSpace").Text));
    }

    [Fact]
    public async Task SwipingVideos_保存CopiesThemIntoTheAlbum_删除TakesThemOffTheServerAndThePhone()
    {
        var student = await NewUser(false, "小北");
        var cloud = await CloudVideo(student);
        var local = await LocalVideo(student);
        // A cloud video whose file is no longer on the file server: its download fails.
        var gone = await CloudVideo(student);
        // Deletes the uploaded file under the server's FilesDir while its row stays, so the list
        // still shows it.
        File.Delete(Path.Combine(server.FilesDir, gone.VideoUrl.TrimStart('/')));
        var (_, list) = await MyVideos(student, 3);
        // Saved videos are expected in DCIM under the app's data directory.
        string album = Path.Combine(FileSystem.Current.AppDataDirectory, "DCIM");

        // All three saves start together.
        await Run(() => { Swipe(list, cloud.Id, "保存"); Swipe(list, local.Id, "保存"); Swipe(list, gone.Id, "保存"); });
        // Each saved video keeps its file name in the album.
        await Until(() => File.Exists(Path.Combine(album, Path.GetFileName(cloud.VideoUrl))) && File.Exists(Path.Combine(album, Path.GetFileName(local.VideoUrl))));
        // Each spinner stops and its button comes back, the failed download's too.
        await Until(() => Videos(list).All(v => !v.aciUploadIsRunning && v.imgBtnUploadIsVisiable));
        // The download of the deleted file failed, so nothing of it reached the album.
        Assert.False(File.Exists(Path.Combine(album, Path.GetFileName(gone.VideoUrl))));
        // The whole 140-byte clip was copied.
        Assert.Equal(140, new FileInfo(Path.Combine(album, Path.GetFileName(cloud.VideoUrl))).Length);
        // The cloud video's download is not kept.
        Assert.False(File.Exists(Path.Combine(FileSystem.Current.CacheDirectory, Path.GetFileName(cloud.VideoUrl))));

        // Deletes the cloud and the phone video together; gone is kept.
        await Run(() => { Swipe(list, cloud.Id, "删除"); Swipe(list, local.Id, "删除"); });
        await Until(() => Videos(list).Count == 1);
        // The server keeps only gone's row.
        Assert.Equal(gone.Id, Assert.Single(await new UserVideoService().GetUserVideosByUser(student.Id)).Id);
        // The cloud file is gone from the file server too.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await new HttpClient().GetAsync(cloud.FullVideoUrl)).StatusCode);
        // The phone's copy goes once the upload is done.
        await Until(async () => !(await new Data.SqliteDatabase().GetUserVideoAsync()).Any(v => v.Id == local.Id) && !File.Exists(local.FullVideoUrl), "local copy removed");
    }

    [Fact]
    public async Task ReviewPage_ReplaysTheVideoOnItsScore_WithThePracticeSummary()
    {
        var student = await NewUser(false, "小青");
        // Twenty notes with two pauses gives (20 - 2) / 20 = 90% below; NoteSuspend gives measure
        // index 1 the most pauses, named 第2小节 since the summary counts from 1.
        var record = new RecordItem { UserId = student.Id, ScoreId = "score-ode", StartTime = DateTime.Now.AddMinutes(-3), EndTime = DateTime.Now, SpendSec = 150, SpendMin = 2, Measures = 2, Notes = 20, Suspends = 2, MeasureDone = "0:1|1:1", NoteSuspend = "0:0:1|1:1:2" };
        await SaveRecord(record);
        var local = await LocalVideo(student, recordId: record.Id);
        // No pauses and an empty NoteSuspend: 100% and no measure named.
        var clean = new RecordItem { UserId = student.Id, ScoreId = "score-ode", StartTime = DateTime.Now.AddMinutes(-2), EndTime = DateTime.Now, SpendSec = 60, SpendMin = 1, Measures = 2, Notes = 7, Suspends = 0, MeasureDone = "0:1|1:1", NoteSuspend = "" };
        await SaveRecord(clean);
        var cleanVideo = await LocalVideo(student, recordId: clean.Id);
        // A practice of a score with dotted beats of fractional durations, filmed with its measure and note times.
        var dotted = await LocalVideo(student, recordId: clean.Id);
        // DottedScore from TestApp supplies the score whose notes the replay steps through.
        var score = TestApp.DottedScore();
        (dotted.ScoreId, dotted.ScoreFileName, dotted.ScoreName, dotted.Tempo) = (score.Id, score.FileName, score.Title, 120);
        // Measure 0 starts 200 ms after the video's start, as EndTime minus 30 seconds is about
        // RecordTime.
        dotted.MeasuresPosition = "0@" + dotted.EndTime.AddSeconds(-30).AddMilliseconds(200).ToString("yyyy-MM-dd HH:mm:ss.fff");
        // Three entries, 0:0 to 0:2, one per note of measure 0; index 2 is the last note the
        // replay reaches below.
        dotted.NoteMatchPosition = "0:0@1:4|0:1@0:6|0:2@1:6";
        // Saved again so the changed score fields and positions are what the list loads.
        await new Data.SqliteDatabase().SaveUserVideoAsync(dotted);
        var (_, list) = await MyVideos(student, 3);

        await Run(() => TapRow(list, Videos(list).Single(v => v.Id == local.Id)));
        // The summary is filled after the page loads, so the wait is for non-empty text.
        await Until(() => Current is UserVideoReviewPage review && !string.IsNullOrEmpty(review.FindByName<Label>("labRecordSummary").Text));
        var page = await OnMain(() => Current);
        string summary = await OnMain(() => page.FindByName<Label>("labRecordSummary").Text);
        Assert.Contains("有效练琴时长：150秒", summary);
        Assert.Contains("练习音符：20个", summary);
        Assert.Contains("练习准确率：90%", summary);
        Assert.Contains("其中第2小节停顿最多2次", summary);
        // The phone video plays from its own file.
        Assert.Equal(local.FullVideoUrl, await OnMain(() => page.FindByName<CommunityToolkit.Maui.Views.MediaElement>("mediaElement").Source.ToString()));
        // The tempo slider starts at the video's Tempo, 90.
        Assert.Equal(90, await OnMain(() => page.FindByName<Slider>("sliderTemple").Value));

        // A clean practice: 0 pauses and 100%, no measure named, its played measures marked.
        await Do(() => Shell.GoToAsync("..", false));
        await Run(() => TapRow(list, Videos(list).Single(v => v.Id == cleanVideo.Id)));
        // review != page makes sure a new review page opened, not the earlier one still showing.
        await Until(() => Current is UserVideoReviewPage review && review != page && !string.IsNullOrEmpty(review.FindByName<Label>("labRecordSummary").Text));
        summary = await OnMain(() => Current.FindByName<Label>("labRecordSummary").Text);
        Assert.Contains("练习停顿：0次\n练习准确率：100%", summary);
        Assert.DoesNotContain("停顿最多", summary);
        // jpView is the page's score view; measure index 1 shows 1, from MeasureDone's 1:1.
        Assert.Equal("1", await OnMain(() => Field<JPScoreViewModel>(Current, "jpView").measureList[1].labMeasure.Text));

        // The dotted practice replays note by note with its video, past the dotted rest (a beat: its 4 cells) without
        // ending the app; a drag of the video's slider starts the replay over at the start of a note.
        await Do(() => Shell.GoToAsync("..", false));
        // Crashes recorded before are dropped, so the check at the end sees only this replay's.
        AndroidHost.TakeCrashes();
        await Run(() => TapRow(list, Videos(list).Single(v => v.Id == dotted.Id)));
        await Until(() => Current is UserVideoReviewPage review && review.UserVideoItem.Id == dotted.Id);
        page = await OnMain(() => Current);
        // Waits up to 15 seconds for the replay to reach note index 2 and start counting into its
        // duration.
        await Until(() => Field<int>(page, "indexnote") == 2 && Field<int>(page, "indexduration") > 0, "replay on the last note", seconds: 15);
        Assert.Equal(0, await OnMain(() =>
        {
            var slider = (ISliderController)page.FindByName<Slider>("sliderVideo");
            // A drag is started, moved to 300 and completed as a user would, so the page's drag
            // handlers run and restart the replay.
            slider.SendDragStarted();
            ((Slider)slider).Value = 300;
            slider.SendDragCompleted();
            // Read on the main thread right after the drag; 0 means the replay restarts at the
            // beginning of a note.
            return Field<int>(page, "indexduration");
        }));
        // The replay raised no crash, past the dotted rest included.
        Assert.Empty(AndroidHost.TakeCrashes());
        await GoTo("//MainPage");
    }

    [Fact]
    public async Task Teacher_CommentsOnAStudentsVideo_AndTheStudentSeesIt()
    {
        var (teacher, student, _, mission) = await ServiceTests.ClassWithMission();
        var video = await MissionVideo(student, mission);
        async Task<Page> Review(User user)
        {
            await SignIn(user);
            // The mission has exactly one video; the same server row is opened by both users.
            var item = (await new UserVideoService().GetUserVideosByMission(mission.Id)).Single();
            // Opens the review page by route, passing the video as its UserVideoItem parameter
            // instead of going through a list.
            await Do(() => Shell.GoToAsync("userVideoReviewPage", false, new Dictionary<string, object> { { "UserVideoItem", item } }));
            // The page is ready once its activity indicator stops.
            await Until(() => Current is UserVideoReviewPage review && review.FindByName<ActivityIndicator>("acIndicator").IsRunning == false);
            return await OnMain(() => Current);
        }

        var page = await Review(teacher);
        // For the teacher, the add-comment toolbar item opens a modal.
        await Run(() => ((IMenuItemController)page.FindByName<ToolbarItem>("toolAddComment")).Activate());
        await Until(() => Modal != null);
        // The modal's only Editor takes the comment; 确认 sends it.
        await Run(() => { All<Editor>(Modal).Single().Text = "节奏很稳"; All<Button>(Modal).Single(b => b.Text == "确认").SendClicked(); });
        // Saved on the server against the student's video.
        await Until(async () => (await new UserVideoService().GetUserVideosByUser(student.Id)).Single().TeacherComment == "节奏很稳");
        // The open page shows the comment as well.
        Assert.Equal("节奏很稳", await OnMain(() => page.FindByName<Label>("labTeacherComment").Text));

        page = await Review(student);
        // The student sees it after loading the same video.
        await Until(() => page.FindByName<Label>("labTeacherComment").Text == "节奏很稳");
        // Activated as the student, the item opens nothing: no modal after 300 ms.
        await Run(() => ((IMenuItemController)page.FindByName<ToolbarItem>("toolAddComment")).Activate());
        await Task.Delay(300);
        Assert.Null(await OnMain(() => Modal));
        await GoTo("//MainPage");
    }
}
