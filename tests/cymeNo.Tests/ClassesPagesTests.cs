/*
 * Drives the 班级 tab of the already started app the way a teacher or a student would: it signs in
 * through the real login page, taps buttons and sets list selections on the main thread, then
 * checks both what the pages show and what the server store holds. The shared helpers move work
 * onto the main thread (OnMain), call MAUI members that are not public by reflection (Send, Tap),
 * read view state (Items, Shown, Members) and reset navigation in SignIn, so each test starts from
 * a known tab whatever earlier tests left open. Tests in the "Server" collection share one
 * ServerFixture, so xUnit runs them one after another against the same store and the same single
 * app window. Each test creates its own users and classes through the services, then waits on UI
 * state with Until, because pages load their data asynchronously.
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
/// The 班级 tab's jobs (J37-J49), driven through the started app's pages as a teacher or a student would.
/// </summary>
[Collection("Server")]
public class ClassesPagesTests
{
    // The app is started here, off the main thread (the start waits on the main thread).
    public ClassesPagesTests(ServerFixture server)
    {
        // Window is static and is reassigned by every test instance, always to the same started
        // window, so every test shares its shell and navigation stacks.
        Window = StartTests.Started;
        // The server's store is kept so a test can change server data behind the app's back, as
        // J42 does to make a review fail.
        store = server.Server.Store;
    }

    readonly CymenoServer.Store store;

    static Window Window;
    /// <summary>
    /// Casts on every access, so it throws if the window's page has been replaced by something
    /// other than AppShell.
    /// </summary>
    static AppShell Shell => (AppShell)Window.Page;

    /// <summary>
    /// Wraps synchronous work in a completed Task so one StartTests.OnMain form covers it; the
    /// value is computed on the main thread and handed back to the test thread.
    /// </summary>
    static Task<T> OnMain<T>(Func<T> work) => StartTests.OnMain(() => Task.FromResult(work()));
    /// <summary>
    /// Async work is awaited inside the main-thread call and a dummy 0 returned, so awaiting this
    /// waits for the whole async work, not just up to its first await.
    /// </summary>
    static Task OnMain(Func<Task> work) => StartTests.OnMain(async () => { await work(); return 0; });
    /// <summary>
    /// For plain actions; the dummy result only fits the same StartTests.OnMain signature.
    /// </summary>
    static Task OnMain(Action work) => StartTests.OnMain(() => { work(); return Task.FromResult(0); });

    /// <summary>
    /// Goes through IButtonController, so the button's Clicked handlers and Command run without a
    /// real touch.
    /// </summary>
    static void Click(IButtonController button) => button.SendClicked();

    /// <summary>A member MAUI keeps internal, as the platform calls it (a cell tapped, a gesture recognised).</summary>
    static void Send(object target, string method, params object[] args) =>
        target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

    /// <summary>
    /// Calls the recognizer's non-public SendTapped with the view as sender and null as the second
    /// argument; First throws if the view has no TapGestureRecognizer. Send picks the first method
    /// matching only by name and argument count, so overloads of equal arity are not told apart.
    /// </summary>
    static void Tap(View view) => Send(view.GestureRecognizers.OfType<TapGestureRecognizer>().First(), "SendTapped", view, null);

    /// <summary>
    /// A null source gives an empty list, so counting items before a view's ItemsSource is set
    /// yields 0 instead of throwing; Cast throws if an item is not a T.
    /// </summary>
    static List<T> Items<T>(System.Collections.IEnumerable source) => source?.Cast<T>().ToList() ?? new List<T>();

    /// <summary>
    /// Searches all descendants of root, not only its direct children, so controls nested in
    /// layouts or popups are found by type.
    /// </summary>
    static IEnumerable<T> Find<T>(Element root) => ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>();

    /// <summary>
    /// Read on the main thread because CurrentPage is UI state.
    /// </summary>
    static Task<Page> Current() => OnMain(() => (Page)Shell.CurrentPage);

    /// <summary>
    /// The last page on the modal stack is the topmost popup; null when there is none, which the
    /// popup waits test for.
    /// </summary>
    static Page TopModal => Window.Navigation.ModalStack.LastOrDefault();

    /// <summary>Runs work with the device log (stdout, where the share sheet stand-in writes) kept, until it holds expected.</summary>
    static async Task<string> Logged(Func<Task> work, string expected)
    {
        // Console.Out is swapped for the whole process, so text written by any thread while work
        // runs ends up in this log.
        var log = new StringWriter();
        var old = Console.Out;
        // Synchronized because the main thread may write while the test thread reads the log
        // inside Until.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            // The expected text is waited for after work completes, since the write can come after
            // the click has returned.
            await work();
            await Until(() => log.ToString().Contains(expected), "logged " + expected);
        }
        finally { Console.SetOut(old); }
        // Returns everything captured, which may contain more than the expected text.
        return log.ToString();
    }

    /// <summary>
    /// vipDays 0 gives a VipTime of now, which the VIP test uses for a student whose VIP has run
    /// out.
    /// </summary>
    static async Task<User> NewUser(bool isTeacher, string name, int vipDays = 30)
    {
        // The random part is 10000000 to 99999998, so numbers look like 13912345678 and rarely
        // repeat across tests sharing one store.
        var user = new User { PhoneNumber = "139" + Random.Shared.Next(10000000, 99999999), Password = "pw123456", Name = name, IsTeacher = isTeacher, RegisterTime = DateTime.Now, VipTime = DateTime.Now.AddDays(vipDays) };
        // Registration goes through the app's own UserViewModel; any reply other than the success
        // text fails the test here.
        Assert.Equal("注册成功", await new UserViewModel().Register(user));
        return user;
    }

    /// <summary>
    /// Signs out (设置 → 退出登录) if someone is signed in, signs in through LoginPage (opened from 我的),
    /// then opens the 班级 tab; returns its page.
    /// </summary>
    static async Task<ClassesPage> SignIn(User user)
    {
        // First main-thread step: clear popups, return the 班级 tab to its root, go to 我的 and sign
        // out if someone is signed in.
        await OnMain(async () =>
        {
            // Modals are popped one at a time without animation, so the shell pages underneath
            // become current again before shell navigation starts.
            while (Window.Navigation.ModalStack.Count > 0)
                await Window.Navigation.PopModalAsync(false);
            // Other tests may have left pages pushed on the 班级 tab.
            await Shell.GoToAsync("//ClassesPage");
            // With the 班级 tab current, this pops whatever an earlier test pushed on that tab.
            await Shell.Navigation.PopToRootAsync(false);
            await Shell.GoToAsync("//MyPage");
            // isLogin is read from the app's registered UserViewModel; when nobody is signed in
            // the block ends already on MyPage.
            if (MauiApplication.Current.Services.GetRequiredService<UserViewModel>().isLogin)
            {
                await Shell.GoToAsync("settingPage");
                // Flattens the settings TableView's sections into one sequence of cells; Single
                // throws if the page holds more than one TableView.
                var cells = Find<TableView>(Shell.CurrentPage).Single().Root.SelectMany(section => section);
                // Invokes the cell's non-public OnTapped as a tap would, which signs out and is
                // expected to return to MyPage.
                Send(cells.OfType<TextCell>().Single(c => c.Text == "退出登录"), "OnTapped");
            }
        });
        // Both branches end on MyPage, so this wait also lets a sign-out finish before the login
        // page is opened.
        await Until(() => Shell.CurrentPage is MyPage, "signed out");
        await OnMain(async () =>
        {
            await Shell.GoToAsync("loginPage");
            var login = (LoginPage)Shell.CurrentPage;
            // The entries are reached by their x:Name on the login page.
            login.FindByName<Entry>("entryUserName").Text = user.PhoneNumber;
            login.FindByName<Entry>("entryPsw").Text = user.Password;
            Click(Find<Button>(login).Single(b => b.Text == "登录"));
        });
        // Returning to MyPage is taken as a successful login; a refused login that stays on
        // LoginPage never satisfies this wait.
        await Until(() => Shell.CurrentPage is MyPage, "signed in");
        // Only after the login has settled is the 班级 tab opened, so it loads for the signed-in
        // user.
        await OnMain(() => Shell.GoToAsync("//ClassesPage"));
        return await OnMain(() => (ClassesPage)Shell.CurrentPage);
    }

    /// <summary>
    /// cvClassUsers is the member list on the 班级 tab itself.
    /// </summary>
    static CollectionView Members(ClassesPage page) => Field<CollectionView>(page, "cvClassUsers");

    /// <summary>
    /// Waits for an exact count, and a list whose source is still null counts as 0.
    /// </summary>
    static Task UntilMembers(ClassesPage page, int count) =>
        Until(() => Items<User>(Members(page).ItemsSource).Count == count, count + " members shown");

    /// <summary>A record of today's practice, saved as ScorePage saves it (once a whole score, 5 notes).</summary>
    static async Task Practised(User user, int minutes, Mission mission = null)
    {
        // SpendSec is minutes × 60 + 10, e.g. 2 minutes gives 130 seconds; the extra 10 seconds
        // stay under a minute, so pages show exactly the minutes asked (2 in J37, 3 in J43).
        // MissionId is empty when no mission is given.
        var record = new RecordItem { UserId = user.Id, ScoreId = "score-twinkle", MissionId = mission?.Id ?? "", StartTime = DateTime.Now, EndTime = DateTime.Now, SpendSec = minutes * 60 + 10, Scores = 1, Measures = 3, Notes = 5 };
        // SaveDataAsync is not awaited; the save is taken as finished once the same record object
        // is flagged IsUploaded.
        new RecordItemService().SaveDataAsync(record);
        await Until(() => record.IsUploaded, "record saved");
    }

    /// <summary>
    /// The order here is the order of the bool array in Shown, so a teacher expects
    /// true,true,true,true,false and a student only the last true.
    /// </summary>
    static readonly string[] RoleButtons = { "imgBtnAddClass", "imgBtnDeleteClass", "imgBtnShareClass", "imgBtnReviewJoinClass", "imgBtnJoinClass" };

    /// <summary>What the 班级 tab shows: the class cards, the missions, the members, which role buttons are visible.</summary>
    static Task<(List<ClassItem> classes, List<Mission> missions, List<User> members, bool[] buttons)> Shown(ClassesPage page) => OnMain(() => (
        Items<ClassItem>(Field<CollectionView>(page, "cvClasses").ItemsSource),
        Items<Mission>(Field<ListView>(page, "listViewMission").ItemsSource),
        Items<User>(Members(page).ItemsSource),
        RoleButtons.Select(n => Field<ImageButton>(page, n).IsVisible).ToArray()));

    [Fact]
    public async Task J37_TeacherSeesMembersWithTodayAndProgress_TheMemberSeesTheClassAndOnlyTheJoinButton()
    {
        // ServiceTests.ClassWithMission supplies a teacher, one student already in the class, the
        // class and one mission.
        var (teacher, student, classItem, mission) = await ServiceTests.ClassWithMission();
        // Two minutes of practice against the first mission only, so the second mission has no
        // records.
        await Practised(student, 2, mission);
        // A second mission, that nobody has practised: 欢乐颂 once.
        var ode = await new MissionService().CreateMission(new Mission { Name = "欢乐颂", TeacherId = teacher.Id, ClassId = classItem.Id, ScoreId = "score-ode", Tempo = 100,
            NeedUsers = student.Id, NeedMeasures = "", NeedScores = 1, NeedNotes = "", CreateTime = DateTime.Now.AddMinutes(-1), EndTime = DateTime.Now.AddDays(7) });
        // Signed in as the teacher, the tab should list both missions of the single class.
        var page = await SignIn(teacher);
        await Until(() => Items<Mission>(Field<ListView>(page, "listViewMission").ItemsSource).Count == 2, "missions shown");
        // The selection must be the instance from the list's current source, found by Id, because
        // the list holds its own loaded objects rather than those the test created.
        Task Pick(Mission picked) => OnMain(() => Field<ListView>(page, "listViewMission").SelectedItem = Items<Mission>(Field<ListView>(page, "listViewMission").ItemsSource).Single(m => m.Id == picked.Id));
        await Pick(mission);
        // "1/2": one whole score practised out of the mission's target of two.
        await Until(() => Items<User>(Members(page).ItemsSource).Any(u => u.MissionTimes == "1/2"), "members with progress");
        var (classes, missions, members, buttons) = await Shown(page);
        Assert.Equal(classItem.Id, Assert.Single(classes).Id);
        Assert.Equal("进行中", missions.Single(m => m.Id == mission.Id).MissionState);
        var member = Assert.Single(members);
        // One of two needed scores gives 50%; the 2 minutes come from the 130 seconds saved by
        // Practised.
        Assert.Equal((student.Id, 5, 2, "50%"), (member.Id, member.Stars, member.SpendMin, member.Percent));
        // A teacher sees add, delete, share and review, but not the join button.
        Assert.Equal(new[] { true, true, true, true, false }, buttons);
        // The mission without records shows its own target, not the count of the mission picked before.
        await Pick(ode);
        // The second mission needs one score and has no records, so progress must read 0/1 rather
        // than keep the first mission's count.
        await Until(() => Items<User>(Members(page).ItemsSource).Single().MissionTimes == "0/1", "no progress on the second mission");
        Assert.Equal("0%", await OnMain(() => Items<User>(Members(page).ItemsSource).Single().Percent));

        // The same flow as the student, who is a member and sees the class through membership.
        page = await SignIn(student);
        await UntilMembers(page, 1);
        (classes, missions, _, buttons) = await Shown(page);
        Assert.Equal((classItem.Id, "李老师"), (Assert.Single(classes).Id, classes[0].TeacherName));
        // Both missions are listed; Order makes the comparison independent of display order.
        Assert.Equal(new[] { mission.Id, ode.Id }.Order(), missions.Select(m => m.Id).Order());
        Assert.Equal(new[] { false, false, false, false, true }, buttons);
        // A student with VIP days sees the mission list, and the VIP tip stays hidden.
        Assert.True(await OnMain(() => Field<ListView>(page, "listViewMission").IsVisible && !Field<Label>(page, "labMissionTip").IsVisible));
    }

    [Fact]
    public async Task StudentWithoutVipDays_SeesTheVipTipInsteadOfMissions_AndCannotApplyToJoin()
    {
        // The teacher's display name here gains the 老师 suffix in the verified label below.
        var teacher = await NewUser(true, "周");
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "三班", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        // vipDays 0 gives a student whose VIP ends at sign-up time.
        var page = await SignIn(await NewUser(false, "小东", vipDays: 0));

        // The 班级 tab and the class missions page show the tip, not the missions.
        Assert.True(await OnMain(() => Field<Label>(page, "labMissionTip").IsVisible && !Field<ListView>(page, "listViewMission").IsVisible));
        // The class missions page must show the same tip in place of its list.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnClassMissions")));
        await Until(() => Shell.CurrentPage is ClassMissionsPage, "missions page");
        Assert.True(await OnMain(() => Shell.CurrentPage.FindByName<Label>("labMissionTip").IsVisible && !Shell.CurrentPage.FindByName<ListView>("listView").IsVisible));

        // The code is found, but the request is refused on the device.
        var join = await OpenJoinPage();
        // Verifying the code works without VIP; only the join request is refused.
        await OnMain(() => { join.FindByName<Entry>("entryInviteCode").Text = classItem.InviteCode; Click(Find<Button>(join).Single(b => b.Text == "验证邀请码")); });
        await Until(() => join.FindByName<Label>("labReviewInfo").Text == "周老师的三班", "code verified");
        await OnMain(() => Click(Find<Button>(join).Single(b => b.Text == "申请加入")));
        // The refusal is shown in the same info label used for verification messages.
        await Until(() => join.FindByName<Label>("labReviewInfo").Text == "您的VIP期限无效，购买VIP会员卡后可使用此功能。", "VIP refusal");
        // The refusal happens on the device, so the server holds no request for the class.
        Assert.Empty(await new JoinClassService().GetJoinClassesByClass(new JoinClassItem { ClassId = classItem.Id }));
    }

    /// <summary>The student's join icon on the 班级 tab.</summary>
    static async Task<JoinClassPage> OpenJoinPage()
    {
        // Opens the tab first, so the join button is found on the current page.
        await OnMain(() => Shell.GoToAsync("//ClassesPage"));
        await OnMain(() => Click(Field<ImageButton>(Shell.CurrentPage, "imgBtnJoinClass")));
        await Until(() => Shell.CurrentPage is JoinClassPage, "join page");
        return (JoinClassPage)await Current();
    }

    [Fact]
    public async Task J38_TeacherCreatesAClass_ABlankNameCreatesNothing()
    {
        var teacher = await NewUser(true, "陈老师");
        var page = await SignIn(teacher);
        // A teacher with no class sees this empty view text, with a CRLF between its two lines.
        Assert.Equal("先创建班级\r\n分享班级，邀请学生", await OnMain(() => Field<CollectionView>(page, "cvClasses").EmptyView));

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnAddClass")));
        await Until(() => Shell.CurrentPage is CreateClassPage, "create page");
        var create = (CreateClassPage)await Current();
        // A name of only spaces counts as blank.
        await OnMain(() => { create.FindByName<Entry>("entryClassName").Text = "  "; Click(create.FindByName<Button>("btnCreateClass")); });
        // A fixed delay, since there is no change to wait for when nothing should happen.
        await Task.Delay(300);
        // Still on the create page, the same instance as before.
        Assert.Same(create, await Current());
        // And nothing was stored on the server.
        Assert.Empty(await new ClassService().GetClassesByTeacher(teacher.Id));

        await OnMain(() =>
        {
            create.FindByName<Entry>("entryClassName").Text = "四班";
            create.FindByName<Entry>("entryClassSummary").Text = "周六上午";
            Click(create.FindByName<Button>("btnCreateClass"));
        });
        // A valid name closes the page and returns to the 班级 tab.
        await Until(() => Shell.CurrentPage is ClassesPage, "back on the classes tab");
        var saved = Assert.Single(await new ClassService().GetClassesByTeacher(teacher.Id));
        Assert.Equal(("四班", "周六上午", "陈老师"), (saved.Name, saved.Description, saved.TeacherName));
        // The server assigns an invite code on creation.
        Assert.False(string.IsNullOrEmpty(saved.InviteCode));
        var selected = await OnMain(() => (ClassItem)Field<CollectionView>(page, "cvClasses").SelectedItem);
        // The new class becomes the selected card on the tab.
        Assert.Equal(saved.Id, selected.Id);
    }

    [Fact]
    public async Task J39_TeacherDeletesAClassOnlyWhenConfirmed()
    {
        var (teacher, _, classItem, _) = await ServiceTests.ClassWithMission();
        var page = await SignIn(teacher);
        await UntilMembers(page, 1);
        // Drains alerts raised so far, so the next check only sees the one this click raises.
        AndroidHost.TakeAlerts();

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnDeleteClass")));
        // No answer is queued for this alert, and the class is expected to remain.
        await Until(() => AndroidHost.TakeAlerts().Contains("提醒！: 确认永久删除班级？"), "confirm alert");
        Assert.Single(await new ClassService().GetClassesByTeacher(teacher.Id));

        // Queues acceptance for the next alert, so the second delete is confirmed.
        AndroidHost.TapOnNextAlert(true);
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnDeleteClass")));
        // The tab drops the class card once deleted.
        await Until(() => Items<ClassItem>(Field<CollectionView>(page, "cvClasses").ItemsSource).Count == 0, "class gone from the list");
        Assert.Empty(await new ClassService().GetClassesByTeacher(teacher.Id));
    }

    [Fact]
    public async Task J40_TeacherSharesTheInvitation_CodeCopiedAndSentToTheShareSheet()
    {
        var (teacher, _, classItem, _) = await ServiceTests.ClassWithMission();
        var page = await SignIn(teacher);
        await UntilMembers(page, 1);

        // The share button opens a popup on the modal stack.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnShareClass")));
        await Until(() => TopModal != null, "popup");
        var labels = await OnMain(() => Find<Label>(TopModal).Select(l => l.Text).ToList());
        Assert.Contains("班级信息", labels);
        Assert.Contains(classItem.InviteCode, labels);

        var buttons = await OnMain(() => Find<ImageButton>(TopModal).ToList());
        // The popup's first image button copies the invite code; the test relies on this button
        // order.
        await OnMain(() => Click(buttons[0]));
        Assert.Equal(classItem.InviteCode, await Clipboard.Default.GetTextAsync());
        string log = await Logged(() => OnMain(() => Click(buttons[1])), "[share]");
        // The message repeats the title in its body and ends with the web invite link carrying the
        // class's code.
        Assert.Contains($"李老师老师邀请你加入[二班]: 李老师老师邀请你加入[二班] {Helper.FtpConstant.WebUrl}/classinvite?invitecode={classItem.InviteCode}", log);
    }

    [Fact]
    public async Task J41_StudentJoinsByInviteCode_AWrongCodeIsTold()
    {
        var teacher = await NewUser(true, "吴");
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "五班", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        var student = await NewUser(false, "小西");
        await SignIn(student);
        var join = await OpenJoinPage();
        var info = join.FindByName<Label>("labReviewInfo");

        // Applying before any code is verified only shows a prompt.
        await OnMain(() => Click(Find<Button>(join).Single(b => b.Text == "申请加入")));
        await Until(() => info.Text == "请先正确验证班级信息", "verify first");
        // A code the server does not know is reported in the same label.
        await OnMain(() => { join.FindByName<Entry>("entryInviteCode").Text = "NOPE00"; Click(Find<Button>(join).Single(b => b.Text == "验证邀请码")); });
        await Until(() => info.Text == "邀请码不存在", "wrong code");

        await OnMain(() => { join.FindByName<Entry>("entryInviteCode").Text = classItem.InviteCode; Click(Find<Button>(join).Single(b => b.Text == "验证邀请码")); });
        await Until(() => info.Text == "吴老师的五班", "code verified");
        await OnMain(() => Click(Find<Button>(join).Single(b => b.Text == "申请加入")));
        // The new request appears in the page's own request list.
        await Until(() => Items<JoinClassItem>(join.FindByName<ListView>("listViewJoinClass").ItemsSource).Count == 1, "request listed");
        var request = Assert.Single(await new JoinClassService().GetJoinClassesByClass(new JoinClassItem { ClassId = classItem.Id }));
        // The server keeps the request as waiting for review, under the student's id.
        Assert.Equal((student.Id, "等待审核"), (request.UserId, request.ReviewStatus));
    }

    [Fact]
    public async Task J42_TeacherApprovesOneRequestAndRejectsAnother()
    {
        var teacher = await NewUser(true, "郑老师");
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "六班", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        var (yes, no, gone) = (await NewUser(false, "小南"), await NewUser(false, "小北"), await NewUser(false, "小西"));
        // Requests are made in the order no, yes, gone, all waiting.
        foreach (var s in new[] { no, yes, gone })
            await new JoinClassService().JoinClass(new JoinClassItem { UserId = s.Id, ClassId = classItem.Id, TeacherId = teacher.Id, ClassName = classItem.Name, JoinTime = DateTime.Now, ReviewStatus = "等待审核" });
        var page = await SignIn(teacher);
        // The review button works on the selected class, so the tab must have selected one first.
        await Until(() => Field<CollectionView>(page, "cvClasses").SelectedItem != null, "class selected");

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnReviewJoinClass")));
        await Until(() => Shell.CurrentPage is ReviewJoinClassPage, "review page");
        var review = await Current();
        var list = review.FindByName<ListView>("listViewJoinClass");
        await Until(() => Items<JoinClassItem>(list.ItemsSource).Count == 3, "three requests");

        // Tapping a pending request enables both buttons; once the review is saved both are off again.
        async Task<string> Review(User who, string button)
        {
            await OnMain(() =>
            {
                // Taps the row of that user's request by index, through the list's row-tap
                // notification.
                list.NotifyRowTapped(Items<JoinClassItem>(list.ItemsSource).FindIndex(j => j.UserId == who.Id), null);
                // Both buttons must be enabled by the tap, before any review is saved.
                Assert.True(review.FindByName<Button>("btnAgree").IsEnabled && review.FindByName<Button>("btnReject").IsEnabled);
                Click(review.FindByName<Button>(button));
            });
            // Both buttons going back to disabled marks the review as handled.
            await Until(() => !review.FindByName<Button>("btnAgree").IsEnabled && !review.FindByName<Button>("btnReject").IsEnabled, "review saved");
            // Returns the first row as user id plus status; the assertions expect the just
            // reviewed request at the top of the list.
            return await OnMain(() => Items<JoinClassItem>(list.ItemsSource).Select(j => j.UserId + j.ReviewStatus).First());
        }
        Assert.Equal(yes.Id + "同意", await Review(yes, "btnAgree"));
        Assert.Equal(no.Id + "拒绝", await Review(no, "btnReject"));

        // A request the server no longer has: neither review is saved, so it stays waiting and can be reviewed again.
        store.Joins.RemoveAll(j => j.UserId == gone.Id);
        foreach (var button in new[] { "btnAgree", "btnReject" })
        {
            await Review(gone, button);
            // After each failed save the row still reads as waiting, so it can be reviewed again
            // with the other button.
            Assert.Equal("等待审核", await OnMain(() => Items<JoinClassItem>(list.ItemsSource).Single(j => j.UserId == gone.Id).ReviewStatus));
        }

        // Back on the 班级 tab the approved student is a member.
        await OnMain(() => Shell.GoToAsync(".."));
        // Back on the tab only the approved student is listed as a member.
        await UntilMembers(page, 1);
        Assert.Equal(yes.Id, await OnMain(() => Items<User>(Members(page).ItemsSource).Single().Id));
        // The server agrees: the rejected and failed requests added no member.
        Assert.Equal(new[] { yes.Id }, (await new UserService().GetClassUser(classItem.Id)).Select(u => u.Id));
    }

    [Fact]
    public async Task J43_TappingAMemberOpensTheirRecordsWithToday()
    {
        var (teacher, student, _, _) = await ServiceTests.ClassWithMission();
        // Three minutes today with no mission, shown on the records page.
        await Practised(student, 3);
        var page = await SignIn(teacher);
        await UntilMembers(page, 1);

        // Selecting a member opens their records page.
        await OnMain(() => Members(page).SelectedItem = Items<User>(Members(page).ItemsSource)[0]);
        await Until(() => Shell.CurrentPage is UserRecordsPage, "records page");
        var records = await Current();
        Assert.Equal("小红", await OnMain(() => records.FindByName<Label>("labUserName").Text));
        // Today's minutes load asynchronously, so they are waited for.
        await Until(() => Find<Label>(records).Any(l => l.Text == "今日练琴3分钟"), "today's minutes");
        // One record of a whole score shows as one pass.
        Assert.Contains("整谱1遍", await OnMain(() => Find<Label>(records).Select(l => l.Text).ToList()));
        // The tab clears its selection, so the same member can be opened again.
        Assert.Null(await OnMain(() => Members(page).SelectedItem));
    }

    [Fact]
    public async Task J44_ClassRankingShowsThePodiumAndMinutes_NoClassNoPage()
    {
        var teacher = await NewUser(true, "孙老师");
        var empty = await SignIn(teacher);
        // A teacher with no class: the chart button does not navigate.
        await OnMain(() => Click(Field<ImageButton>(empty, "imgBtnChart")));
        await Task.Delay(300);
        Assert.IsType<ClassesPage>(await Current());
        // The ranking page reached with no class selected: a period tapped loads nothing.
        await OnMain(() => Shell.GoToAsync("classRecordsPage", new Dictionary<string, object> { { "ClassesViewModel", new ClassesViewModel(MauiApplication.Current.Services.GetRequiredService<UserViewModel>()) } }));
        var none = (ClassRecordsPage)await Current();
        // Tapping the month period on that page loads no ranking.
        await OnMain(() => Tap(none.FindByName<Border>("borderMonth")));
        Assert.Null(((ClassRecordsViewModel)none.BindingContext).No1User);
        await OnMain(() => Shell.GoToAsync(".."));

        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "七班", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        var students = new[] { await NewUser(false, "一号"), await NewUser(false, "二号"), await NewUser(false, "三号"), await NewUser(false, "四号") };
        // Minutes 4, 9, 1 and 6 give a podium of 二号 (9), 四号 (6), 一号 (4); 三号 with 1 only appears in
        // the chart.
        foreach (var (s, minutes) in students.Zip(new[] { 4, 9, 1, 6 }))
        {
            var request = await new JoinClassService().JoinClass(new JoinClassItem { UserId = s.Id, ClassId = classItem.Id, TeacherId = teacher.Id, JoinTime = DateTime.Now, ReviewStatus = "等待审核" });
            // Approved through the service, so each student is a member without the review page.
            request.ReviewStatus = "同意";
            await new JoinClassService().ReviewJoinClass(request);
            await Practised(s, minutes);
        }
        var page = await SignIn(teacher);
        await UntilMembers(page, 4);
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnChart")));
        await Until(() => Shell.CurrentPage is ClassRecordsPage, "ranking page");
        var ranking = (ClassRecordsPage)await Current();
        var vm = (ClassRecordsViewModel)ranking.BindingContext;
        // The podium fills asynchronously; the third place being set means all three are set.
        await Until(() => vm.No3User != null, "podium");
        Assert.Equal(new[] { "二号", "四号", "一号" }, new[] { vm.No1User, vm.No2User, vm.No3User }.Select(u => u.Name));
        // The chart keeps one bar per member, labelled by name with their minutes, including the
        // one off the podium.
        Assert.Equal(new Dictionary<string, float> { ["一号"] = 4, ["二号"] = 9, ["三号"] = 1, ["四号"] = 6 }, vm.ChartCollection.ToDictionary(c => c.Label, c => c.Value));
        Assert.Contains("二号", await OnMain(() => Find<Label>(ranking).Select(l => l.Text).ToList()));

        await OnMain(() => Tap(ranking.FindByName<Border>("borderWeek")));
        // Switching to the week period changes the congratulation label.
        Assert.Equal("🎉恭喜本周冠亚季军🎉", await OnMain(() => ranking.FindByName<Label>("labCon").Text));
    }

    [Fact]
    public async Task J45_MemberListPageShowsTheMembers_TapOpensTheirRecords()
    {
        var (teacher, student, _, _) = await ServiceTests.ClassWithMission();
        await Practised(student, 1);
        var page = await SignIn(teacher);
        await UntilMembers(page, 1);

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnClassUsers")));
        await Until(() => Shell.CurrentPage is ClassUsersPage, "member list page");
        var list = (await Current()).FindByName<CollectionView>("cvClassUsers");
        // Waits until the single member shows today's minute, since the list loads asynchronously.
        await Until(() => Items<User>(list.ItemsSource).SingleOrDefault()?.SpendMin == 1, "member with today's minutes");
        // Selecting the member on this page opens the same records page as on the tab.
        await OnMain(() => list.SelectedItem = Items<User>(list.ItemsSource)[0]);
        await Until(() => Shell.CurrentPage is UserRecordsPage, "records page");
        Assert.Equal("小红", await OnMain(() => Shell.CurrentPage.FindByName<Label>("labUserName").Text));
    }

    [Fact]
    public async Task J46_AllMyClassesPage_TeacherToolbarAndItsShareOfTheApp()
    {
        var (teacher, _, classItem, _) = await ServiceTests.ClassWithMission();
        var page = await SignIn(teacher);
        await UntilMembers(page, 1);

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnUserClasses")));
        await Until(() => Shell.CurrentPage is UserClassesPage, "all classes page");
        var all = await Current();
        // Toolbar icons are compared through their ToString, which reads "File: " plus the file
        // name.
        var (classes, toolbar) = await OnMain(() => (Items<ClassItem>(all.FindByName<CollectionView>("cvClasses").ItemsSource), all.ToolbarItems.Select(t => t.IconImageSource.ToString()).ToList()));
        Assert.Equal(classItem.Id, Assert.Single(classes).Id);
        // A teacher's toolbar holds add, delete and share, in that order.
        Assert.Equal(new[] { "File: addclass.png", "File: deleteclass.png", "File: share.png" }, toolbar);

        // The third toolbar item, share, is activated as a tap would.
        await OnMain(() => ((IMenuItemController)all.ToolbarItems[2]).Activate());
        await Until(() => TopModal != null, "popup");
        Assert.Contains(classItem.InviteCode, await OnMain(() => Find<Label>(TopModal).Select(l => l.Text).ToList()));
        string log = await Logged(() => OnMain(() => Click(Find<ImageButton>(TopModal).Last())), "[share]");
        // This message carries the invite code and the app download link rather than the class
        // invite link.
        Assert.Contains($"老师邀请你加入[二班]班: 李老师老师邀请你加入[二班]班，快来卡卡练琴输入邀请码加入班级吧。你的邀请码是  {classItem.InviteCode} {Helper.FtpConstant.FileUrl}/apk/kk.apk", log);
    }

    [Fact]
    public async Task J47_ClassMissionsPage_DetailPopupAndEnteringTheMissionWithWhatRemains()
    {
        var (teacher, student, _, mission) = await ServiceTests.ClassWithMission();
        await Practised(student, 2, mission);
        var page = await SignIn(student);
        await UntilMembers(page, 1);

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnClassMissions")));
        await Until(() => Shell.CurrentPage is ClassMissionsPage, "missions page");
        var missions = await Current();
        var listed = await OnMain(() => Items<Mission>(missions.FindByName<ListView>("listView").ItemsSource));
        // The student sees the single mission, in progress.
        Assert.Equal(("小星星", "进行中"), (Assert.Single(listed).Name, listed[0].MissionState));
        // The row's detail and enter icons.
        var icons = await OnMain(() => Find<ImageButton>(((ViewCell)missions.FindByName<ListView>("listView").TemplatedItems[0]).View).ToList());

        await OnMain(() => Click(icons[0]));
        await Until(() => TopModal != null, "detail popup");
        var details = await OnMain(() => Find<Label>(TopModal).Select(l => l.Text).ToList());
        Assert.Contains("任务详情", details);
        // The detail popup shows the mission's target of two whole scores and its practice kind.
        Assert.Contains("整谱练习2遍", details);
        Assert.Contains("跟奏练习", details);
        // The popup is closed before entering the mission.
        await OnMain(() => Window.Navigation.PopModalAsync(false));

        await OnMain(() => Click(icons[1]));
        await Until(() => Shell.CurrentPage is ScorePage, "score page");
        // Two whole scores needed and one practised leaves one.
        Assert.Equal(1, listed[0].RemainScores);
    }

    [Fact]
    public async Task J48_ClassMembersSharedVideos()
    {
        var (teacher, student, classItem, _) = await ServiceTests.ClassWithMission();
        // A video saved by the class's student is the one the members' videos page lists.
        var video = await new UserVideoService().SaveUserVideo(new UserVideo { UserId = student.Id, UserName = student.Name, ScoreId = "score-twinkle", ScoreName = "小星星", RecordTime = DateTime.Now, EndTime = DateTime.Now });
        var page = await SignIn(teacher);
        await UntilMembers(page, 1);

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnClassUserVideos")));
        await Until(() => Shell.CurrentPage is UsersVideosPage, "videos page");
        var videos = await Current();
        await Until(() => Items<UserVideo>(videos.FindByName<CollectionView>("cvVideos").ItemsSource).Count == 1, "the member's video");
        // The page title and the only listed video are checked together on the main thread.
        Assert.Equal(("班级视频", video.Id), await OnMain(() => (videos.Title, Items<UserVideo>(videos.FindByName<CollectionView>("cvVideos").ItemsSource)[0].Id)));
    }

    [Fact]
    public async Task J49_TeacherAddsADemoVideoToTheClass_StudentSeesItWithoutTheAddButton()
    {
        var (teacher, student, classItem, _) = await ServiceTests.ClassWithMission();
        // A video of the teacher's own, not yet added to the class.
        var video = await new UserVideoService().SaveUserVideo(new UserVideo { UserId = teacher.Id, UserName = teacher.Name, ScoreId = "score-twinkle", ScoreName = "小星星", RecordTime = DateTime.Now, EndTime = DateTime.Now });

        async Task<Page> OpenDemoVideos(User who)
        {
            var page = await SignIn(who);
            await UntilMembers(page, 1);
            await OnMain(() => Click(Field<ImageButton>(page, "imgBtnClassTeacherVideos")));
            await Until(() => Shell.CurrentPage is ClassTeacherVideosPage, "demo videos page");
            return await Current();
        }
        var demos = await OpenDemoVideos(teacher);
        var vm = (ClassTeacherVideosViewModel)demos.BindingContext;
        // The teacher's video must first be listed as not added.
        await Until(() => vm.teacherVideosNotAdded?.Count == 1, "the teacher's videos to add");
        // The single toolbar item opens the page that picks videos to add.
        await OnMain(() => ((IMenuItemController)demos.ToolbarItems.Single()).Activate());
        await Until(() => Shell.CurrentPage is SelectTeacherVideoPage, "select page");
        var select = await Current();
        await OnMain(() =>
        {
            var list = select.FindByName<CollectionView>("cvVideos");
            // A tile is built from the list's ItemTemplate and bound to the only video, rather
            // than looked up among the list's shown items.
            var tile = (View)list.ItemTemplate.CreateContent();
            tile.BindingContext = Items<UserVideo>(list.ItemsSource).Single();
            // The tile is attached as a logical child of the list, so it sits under the list in
            // the element tree.
            list.AddLogicalChild(tile);
            // Taps the Grid whose tap recognizer has a bound command, which adds the video and
            // returns to the demo videos page.
            Tap(Find<Grid>(tile).First(g => g.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command != null)));
        });
        await Until(() => Shell.CurrentPage is ClassTeacherVideosPage && vm.teacherVideosAdded?.Count == 1, "video added");
        // The server now links the class to the teacher's video.
        Assert.Equal(video.Id, Assert.Single(await new ClassTeacherVideoService().GetClassTeacherVideos(classItem.Id)).UserVideoId);
        // The same list then loaded for another class of the teacher's, with no videos added: none listed as added.
        var other = await new ClassService().CreateClass(new ClassItem { Name = "八班", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        // The old list reference is kept, so the reload is detected when the view model replaces
        // the list.
        var notAdded = vm.teacherVideosNotAdded;
        // Loads the same view model for another class of the teacher's, which has no videos added.
        await OnMain(() => vm.LoadClassTeacherVideos(other.Id, teacher.Id));
        await Until(() => vm.teacherVideosNotAdded != notAdded, "the other class loaded");
        Assert.Empty(vm.teacherVideosAdded);
        // In the other class the teacher's video is again only available to add.
        Assert.Equal(video.Id, Assert.Single(vm.teacherVideosNotAdded).Id);

        demos = await OpenDemoVideos(student);
        // A student gets no toolbar items, so there is no add button.
        Assert.Empty(await OnMain(() => demos.ToolbarItems.ToList()));
        // The student still sees the teacher's added video listed.
        await Until(() => Items<UserVideo>(demos.FindByName<CollectionView>("cvVideos").ItemsSource).SingleOrDefault()?.Id == video.Id, "the demo video listed");
    }
}
