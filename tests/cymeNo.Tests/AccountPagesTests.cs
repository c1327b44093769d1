/*
 * Drives the account and VIP jobs through the started app's real pages on the main thread, against
 * a shared server fixture whose store some checks read directly. Helpers first reach a tab,
 * popping leftover modals and accepting the agreement popup once per process. They then find named
 * controls with Field and fire clicks, taps and table-cell taps through reflection, as a user's
 * touch would. OpenLogin signs out through settings when needed, and SignIn fills LoginPage and
 * waits to land on MyPage. SMS codes are read back from an outbox file named by an environment
 * variable set around the work, and photos come from another variable. Most tests finish by
 * signing in with a fresh UserViewModel to confirm what the server now holds.
 */
using System.Reflection;
using Android.App;
using Com.Tencent.MM.Opensdk.Modelbase;
using cymeNo.Models;
using cymeNo.ViewModels;
using cymeNo.Views;
using static cymeNo.Tests.TestApp;

namespace cymeNo.Tests;

/// <summary>
/// The account and VIP jobs (sign in, register, reset, profile, log out, write off, version, manual, VIP cards),
/// driven through the started app's pages as a user drives them.
/// </summary>
[Collection("Server")]
public class AccountPagesTests
{
    /// <summary>
    /// The fixture server's store, read directly to prove that a failed registration left no user
    /// behind.
    /// </summary>
    readonly CymenoServer.Store store;

    /// <summary>
    /// The discard reads StartTests.Started only so its getter runs before any page helper is used;
    /// the value itself is not kept.
    /// </summary>
    public AccountPagesTests(ServerFixture server)
    {
        _ = StartTests.Started;
        store = server.Server.Store;
    }


    /// <summary>
    /// The started app's root page cast to AppShell, so the cast throws if the root is anything
    /// else; all route changes and current-page checks go through it.
    /// </summary>
    static AppShell Shell => (AppShell)StartTests.Started.Page;
    /// <summary>
    /// Resolved from the app's services at each access; tests read its isLogin and localUser to see
    /// the app's signed-in state after UI actions.
    /// </summary>
    static UserViewModel Users => MauiApplication.Current.Services.GetRequiredService<UserViewModel>();
    /// <summary>
    /// Next's upper bound is exclusive, so the suffix is 8 digits from 10000000 to 99999998, giving
    /// an 11-digit number such as 13812345678.
    /// </summary>
    static string NewPhone() => "138" + Random.Shared.Next(10000000, 99999999);

    /// <summary>
    /// UI objects must be touched on the main thread; the action is wrapped in an already-finished
    /// task whose 0 is thrown away.
    /// </summary>
    static Task Do(Action work) => StartTests.OnMain(() => { work(); return Task.FromResult(0); });
    /// <summary>
    /// Like Do, but hands back the value computed on the main thread, so control properties are
    /// read there too.
    /// </summary>
    static Task<T> Read<T>(Func<T> work) => StartTests.OnMain(() => Task.FromResult(work()));

    /// <summary>
    /// Static, so it is shared by every test instance xUnit creates; once set, Tab skips the
    /// agreement sequence for the rest of the run.
    /// </summary>
    static bool agreed;

    /// <summary>Closes what other tests left open and goes to a tab (route), returning its page.</summary>
    static async Task<T> Tab<T>(string route) where T : Page
    {
        // All navigation runs inside one main-thread lambda so no other step can move the shell
        // between these steps.
        await StartTests.OnMain(async () =>
        {
            // Pops every modal without animation so the shell's current page becomes a tab page
            // again; earlier tests may leave a pushed page open.
            while (StartTests.Started.Navigation.ModalStack.Count > 0)
                await StartTests.Started.Navigation.PopModalAsync(false);
            // Always starts from the home tab, a known place from which the route below is
            // absolute.
            await Shell.GoToAsync("//MainPage");
            if (!agreed)
            {
                // Once: the home page shows the agreement popup until the user taps 同意.
                await Shell.GoToAsync("//MyPage");
                // The round trip through MyPage brings the home tab up again, which is when the
                // popup is awaited below.
                await Shell.GoToAsync("//MainPage");
                // Polls at most 60 × 50 ms = 3 s and stops as soon as a modal is pushed.
                for (int i = 0; i < 60 && StartTests.Started.Navigation.ModalStack.Count == 0; i++)
                    await Task.Delay(50);
                ((IVisualTreeElement)StartTests.Started.Navigation.ModalStack.LastOrDefault())?.GetVisualTreeDescendants()
                    .OfType<Button>().FirstOrDefault(b => b.Text == "同意")?.SendClicked();
                // The click above runs through null-conditional calls, so if no popup came within
                // 3 s nothing is clicked; this then waits up to another 3 s for the modal stack to
                // empty.
                for (int i = 0; i < 60 && StartTests.Started.Navigation.ModalStack.Count > 0; i++)
                    await Task.Delay(50);
                // Set even when no popup appeared, so the sequence runs at most once per process.
                agreed = true;
            }
            // Home is already current; any other route is made absolute with "//" so the shell
            // switches tabs instead of pushing.
            if (route != "MainPage") await Shell.GoToAsync("//" + route);
            // OnMain expects a function returning a task of a value; the 0 is ignored.
            return 0;
        });
        // Waits outside the main-thread lambda, so the polling in Shown does not hold up the UI it
        // is waiting on.
        return await Shown<T>();
    }

    static async Task<T> Shown<T>() where T : Page
    {
        // The type name serves as Until's description of what is being waited for.
        await Until(() => Shell.CurrentPage is T, typeof(T).Name + " shown");
        await Task.Delay(100);   // let the page's own navigation finish
        // The cast is done on the main thread, where the page object lives.
        return await Read(() => (T)Shell.CurrentPage);
    }

    /// <summary>
    /// Single throws when no button or more than one button has exactly this text, so an ambiguous
    /// label fails the test at once.
    /// </summary>
    static Button ButtonOf(Page page, string text) =>
        ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text);

    /// <summary>
    /// Raises each TapGestureRecognizer attached to the view; a view with none is left untouched
    /// and nothing happens.
    /// </summary>
    static void Tap(View view)
    {
        foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>())
        {
            // Looked up with both public and non-public flags so the method is found whatever its
            // access.
            var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Builds an argument array the length of SendTapped's parameter list, with the view
            // first and null for every other parameter.
            send.Invoke(g, send.GetParameters().Select((p, i) => i == 0 ? (object)view : null).ToArray());
        }
    }

    /// <summary>Taps the cell with this text in the page's table (MyPage, SettingPage).</summary>
    static void TapCell(Page page, string text)
    {
        // Exactly one TableView must be on the page, or Single throws.
        var table = ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<TableView>().Single();
        // Flattens all sections into their cells; StartsWith lets "版本信息" match the cell J12
        // expects to read "版本信息(新版本发布)".
        var cell = table.Root.SelectMany(section => section).OfType<TextCell>().Single(c => c.Text.StartsWith(text));
        // Invokes Cell.OnTapped with no arguments, which raises the cell's Tapped handler just as
        // a real tap would.
        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(cell, null);
    }

    /// <summary>
    /// labTip is where these pages write both their own input checks and the server's replies.
    /// </summary>
    static string TipOf(Page page) => Field<Label>(page, "labTip").Text;

    /// <summary>我的 → 登录/注册 → LoginPage (the button shows only when signed out: 设置 → 退出登录 first).</summary>
    static async Task<LoginPage> OpenLogin()
    {
        // The login button shows only when signed out, so a signed-in app is first signed out
        // through 设置 → 退出登录.
        if (Users.isLogin)
        {
            var settings = await OpenSettings();
            await Do(() => TapCell(settings, "退出登录"));
            // Logging out lands on MyPage; both conditions are awaited so the next Tab call starts
            // from a settled page.
            await Until(() => !Users.isLogin && Shell.CurrentPage is MyPage, "signed out");
        }
        var my = await Tab<MyPage>("MyPage");
        // btnLogin is a private field reached through Field, clicked as the user would.
        await Do(() => Field<Button>(my, "btnLogin").SendClicked());
        return await Shown<LoginPage>();
    }

    /// <summary>Signs in through LoginPage; back on MyPage.</summary>
    static async Task<MyPage> SignIn(User user)
    {
        var login = await OpenLogin();
        await Do(() =>
        {
            Field<Entry>(login, "entryUserName").Text = user.PhoneNumber;
            Field<Entry>(login, "entryPsw").Text = user.Password;
            ButtonOf(login, "登录").SendClicked();
        });
        // A refused sign-in stays on LoginPage, so this wait does not succeed; J4 covers the
        // refusal path separately.
        var my = await Shown<MyPage>();
        // Checks the app's own view model rather than the page, so the shared sign-in state is
        // what gets proven.
        Assert.True(Users.isLogin);
        return my;
    }

    static async Task<SettingPage> OpenSettings()
    {
        // Settings is reached only through MyPage's 设置 cell, the same path a user takes.
        var my = await Tab<MyPage>("MyPage");
        await Do(() => TapCell(my, "设置"));
        return await Shown<SettingPage>();
    }

    /// <summary>The code the SMS stand-in sent to this phone with this template (outbox line: phone, template, "code,minutes").</summary>
    static string SentCode(string outbox, string phone, string template) =>
        File.ReadLines(outbox).Select(l => l.Split('\t')).Last(f => f[0] == "+86" + phone && f[1] == template)[2].Split(',')[0];

    /// <summary>
    /// SentCode reads this file's tab-separated lines ("+86" and phone, template, "code,minutes")
    /// and takes the last match, so a resent code is the one used.
    /// </summary>
    static async Task WithOutbox(Func<string, Task> work)
    {
        // A fresh file name for each call, so codes from other tests or runs cannot be picked up.
        string outbox = Path.Combine(Path.GetTempPath(), $"sms-acct-{Guid.NewGuid():N}.txt");
        // The variable is process-wide, so the finally below clears it even when the work throws,
        // keeping later tests off this file.
        Environment.SetEnvironmentVariable("CYMENO_SMS_OUTBOX", outbox);
        try { await work(outbox); }
        finally { Environment.SetEnvironmentVariable("CYMENO_SMS_OUTBOX", null); }
    }

    [Fact]
    public async Task J1_AtStart_TheStoredAccountSignsInAgain_AndAStalePasswordStaysSignedOut()
    {
        // true makes the registered account a teacher, as the isTeacher loop in J13 shows.
        var teacher = await ServiceTests.Register(true, "周老师");
        await SignIn(teacher);   // stores the account on the device

        // A restart: a new user view model and the home page built as the first tab is.
        var restarted = new UserViewModel();
        // Built on the main thread; constructing MainPage with this model is what starts its
        // automatic sign-in.
        var home = await Read(() => new MainPage(restarted));
        // Waits for both the model and the teacher grid, since the page updates only after the
        // server answers.
        await Until(() => restarted.isLogin && Field<Grid>(home, "gridTeacher").IsVisible, "teacher home after auto sign-in");
        Assert.Equal(teacher.Id, restarted.localUser.Id);
        Assert.False(await Read(() => Field<Grid>(home, "gridUser").IsVisible));

        // The password changed elsewhere: the stored one is refused, the home page stays signed out.
        await new Services.UserService().ModifyPswByPhone(new User { PhoneNumber = teacher.PhoneNumber, Password = "other999" });
        var stale = new UserViewModel();
        home = await Read(() => new MainPage(stale));
        // Waits on errInfo rather than isLogin, because isLogin is false both before and after a
        // refusal.
        await Until(() => stale.errInfo != null, "auto sign-in answered");
        Assert.False(stale.isLogin);
        Assert.Equal("密码错误", stale.errInfo);
        // A refused auto sign-in leaves the signed-out layout: student grid shown, teacher grid
        // hidden.
        Assert.True(await Read(() => Field<Grid>(home, "gridUser").IsVisible && !Field<Grid>(home, "gridTeacher").IsVisible));
    }

    [Fact]
    public async Task J3_RegisterWithTheSmsCode_CheckingPasswordsCodeAgreementAndTheTeacherSwitch()
    {
        // Made outside the outbox work so the same number can be restored after the wrong-phone
        // submission below.
        string phone = NewPhone();
        await WithOutbox(async outbox =>
        {
            var login = await OpenLogin();
            await Do(() => Tap(Field<Label>(login, "labRegister")));
            var page = await Shown<RegisterPage>();
            // Drains earlier alerts so the Assert.Single below counts only the teacher-switch
            // question.
            AndroidHost.TakeAlerts();

            // The teacher switch asks first; answering 不是 turns it back.
            await Do(() => Field<Switch>(page, "switchIsTeacher").IsToggled = true);
            await Until(() => !Field<Switch>(page, "switchIsTeacher").IsToggled, "switch turned back");
            // Assert.Single checks that exactly one alert was raised and returns it; alerts read
            // as title, ": ", then message.
            Assert.Equal("提醒！: 确认是否为老师，一旦注册完成不可更改。", Assert.Single(AndroidHost.TakeAlerts()));

            await Do(() =>
            {
                Field<Entry>(page, "entryPhone").Text = phone;
                Tap(Field<Label>(page, "labSendSms"));
            });
            // Read straight after the tap with no wait; File.ReadLines throws if the file is
            // absent and Last throws if no line matches.
            string code = SentCode(outbox, phone, "1985919");
            // After a send, the send label is disabled.
            Assert.False(await Read(() => Field<Label>(page, "labSendSms").IsEnabled));

            // Fill and click happen in one main-thread step; entries keep their text between
            // calls, so each later call changes only what its check needs.
            async Task<string> Submit(Action fill)
            {
                await Do(() => { fill(); ButtonOf(page, "立即注册").SendClicked(); });
                return await Read(() => TipOf(page));
            }
            // No code is entered yet, and the reply is still about the passwords, so the
            // confirmation is checked before the code.
            Assert.Equal("确认密码不统一", await Submit(() =>
            {
                Field<Entry>(page, "entryPsw").Text = "pw2024";
                Field<Entry>(page, "entryConfirmPsw").Text = "pw2025";
            }));
            Assert.Equal("验证码不正确", await Submit(() =>
            {
                Field<Entry>(page, "entryConfirmPsw").Text = "pw2024";
                // Chooses a wrong code that cannot equal the real one: if the sent code is "0000",
                // "1111" is used instead.
                Field<Entry>(page, "entryCode").Text = code == "0000" ? "1111" : "0000";
            }));
            // Code and nickname are now right, so only the unchecked agreement box remains to be
            // refused.
            Assert.Equal("请先同意用户协议和隐私协议", await Submit(() =>
            {
                Field<Entry>(page, "entryCode").Text = code;
                Field<Entry>(page, "entryNickName").Text = "小吴";
            }));
            // The code holds only for the phone it was sent to.
            Assert.Equal("验证码不正确", await Submit(() =>
            {
                // Right code, agreement checked, but a different phone: the code is refused
                // because it is tied to the phone it was sent to.
                Field<Entry>(page, "entryPhone").Text = NewPhone();
                Field<CheckBox>(page, "chkAgreement").IsChecked = true;
            }));

            // A photo taken for the avatar; while the file server can't be reached, nothing is registered.
            Environment.SetEnvironmentVariable("CYMENO_PHOTO", Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "image", "cover", "book-2.png"));
            // Saved so the finally can restore it; port 1 below makes the upload fail.
            int ftpPort = Helper.FtpConstant.FtpPort;
            try
            {
                // Tapping the avatar opens the photo chooser; taking a photo uses the file named
                // by CYMENO_PHOTO.
                await Do(() => { Tap(Field<Image>(page, "imgHeadPic")); Field<Button>(page, "btnTakePhoto").SendClicked(); });
                await Until(() => Field<Image>(page, "imgHeadPicFull").Source is FileImageSource, "preview");
                await Do(() => Field<Button>(page, "btnConfirmPhoto").SendClicked());
                // ImageUrl is a private field on the page that gets a value once the photo is
                // confirmed.
                await Until(() => Field<string>(page, "ImageUrl") != "", "photo confirmed");
                Helper.FtpConstant.FtpPort = 1;
                // Restores the right phone so the upload is the only thing left to fail, and
                // clears the tip so the wait below sees a new message.
                await Submit(() => { Field<Entry>(page, "entryPhone").Text = phone; Field<Label>(page, "labTip").Text = ""; });
                await Until(() => TipOf(page) != "", "the upload's error told");
                Assert.NotEqual("注册成功", await Read(() => TipOf(page)));
                // The store is read directly to show the failed upload registered nothing.
                Assert.DoesNotContain(store.Users, u => u.PhoneNumber == phone);
            }
            finally { Helper.FtpConstant.FtpPort = ftpPort; Environment.SetEnvironmentVariable("CYMENO_PHOTO", null); }
            // With the port restored in the finally, the same filled form is submitted again and
            // now goes through.
            await Do(() => ButtonOf(page, "立即注册").SendClicked());
            await Shown<LoginPage>();
            // The register page object is still readable after navigating away, so its tip can be
            // checked.
            Assert.Equal("注册成功", await Read(() => TipOf(page)));
        });

        // The account is on the server: a student with no VIP days yet, its avatar uploaded.
        var check = new UserViewModel();
        await check.Login(phone, "pw2024");
        Assert.True(check.isLogin);
        // A new registration is a student with 0 VIP days, and keeps the nickname entered on the
        // form.
        Assert.Equal(("小吴", false, 0), (check.localUser.Name, check.localUser.IsTeacher, check.localUser.VipValidDays));
        Assert.StartsWith("/image/headpic/", check.localUser.ImageUrl);
        // The stored relative path resolves to a full URL the server actually serves.
        Assert.Equal(System.Net.HttpStatusCode.OK, (await new HttpClient().GetAsync(check.localUser.FullPathImageUrl)).StatusCode);
    }

    [Fact]
    public async Task J4_LoginPage_ShowsTheServersRefusal_ThenSignsInAndTheTabsFollow()
    {
        var student = await ServiceTests.Register(false, "小林");
        // The classes tab is opened before signing in, so the sign-in update is checked on a page
        // that already exists.
        await Tab<ClassesPage>("ClassesPage");   // the classes tab is open before the sign-in
        var login = await OpenLogin();
        await Do(() =>
        {
            // A nickname is neither a phone number nor an email address, so the page refuses it
            // itself.
            Field<Entry>(login, "entryUserName").Text = "小林";
            Field<Entry>(login, "entryPsw").Text = "wrong-pw";
            ButtonOf(login, "登录").SendClicked();
        });
        // Read at once with no wait, which shows this check is done on the click, before any
        // server call.
        Assert.Equal("请正确输入手机号码或邮箱!", await Read(() => TipOf(login)));
        await Do(() => { Field<Entry>(login, "entryUserName").Text = student.PhoneNumber; ButtonOf(login, "登录").SendClicked(); });
        // The server's refusal arrives later, hence the wait.
        await Until(() => TipOf(login) == "密码错误", "refusal shown");
        // A refused sign-in leaves LoginPage in place.
        Assert.Same(login, await Read(() => Shell.CurrentPage));

        await Do(() => { Field<Entry>(login, "entryPsw").Text = student.Password; ButtonOf(login, "登录").SendClicked(); });
        var my = await Shown<MyPage>();
        Assert.Equal(student.Id, Users.localUser.Id);
        // Signed in, MyPage shows the nickname and hides its login button.
        Assert.Equal(("小林", false), await Read(() => (Field<Label>(my, "labNickName").Text, Field<Button>(my, "btnLogin").IsVisible)));

        // The "login" message put the home page and the classes tab in the student's state.
        var home = await Tab<MainPage>("MainPage");
        Assert.True(await Read(() => Field<Grid>(home, "gridUser").IsVisible && !Field<Grid>(home, "gridTeacher").IsVisible));
        var classes = await Tab<ClassesPage>("ClassesPage");
        // A student gets the join-class button, not the add-class one.
        Assert.True(await Read(() => Field<ImageButton>(classes, "imgBtnJoinClass").IsVisible && !Field<ImageButton>(classes, "imgBtnAddClass").IsVisible));
    }

    [Fact]
    public async Task J5_FindPswPage_ResetsThePasswordWithTheCodeSentToThatPhone()
    {
        var student = await ServiceTests.Register(false, "小郑");
        await WithOutbox(async outbox =>
        {
            var login = await OpenLogin();
            await Do(() => Tap(Field<Label>(login, "labFindPsw")));
            var page = await Shown<FindPswPage>();
            await Do(() => { Field<Entry>(page, "entryPhone").Text = student.PhoneNumber; Tap(Field<Label>(page, "labSendSms")); });
            // The reset page sends with a different template than registration does.
            string code = SentCode(outbox, student.PhoneNumber, "2007585");

            async Task<string> Submit(Action fill)
            {
                await Do(() => { fill(); ButtonOf(page, "修改密码").SendClicked(); });
                return await Read(() => TipOf(page));
            }
            // The code holds only for the phone it was sent to.
            Assert.Equal("验证码不正确", await Submit(() =>
            {
                Field<Entry>(page, "entryPhone").Text = NewPhone();
                Field<Entry>(page, "entryCode").Text = code;
                Field<Entry>(page, "entryPsw").Text = "new2024";
                Field<Entry>(page, "entryConfirmPsw").Text = "new2025";
            }));
            // With the phone right again, the mismatched confirmation is what gets refused.
            Assert.Equal("确认密码不统一", await Submit(() => Field<Entry>(page, "entryPhone").Text = student.PhoneNumber));
            await Do(() => { Field<Entry>(page, "entryConfirmPsw").Text = "new2024"; ButtonOf(page, "修改密码").SendClicked(); });
            await Shown<LoginPage>();
            // Success returns to LoginPage; the reset page's tip reports the change.
            Assert.Equal("修改成功", await Read(() => TipOf(page)));
        });

        var check = new UserViewModel();
        await check.Login(student.PhoneNumber, "new2024");
        Assert.True(check.isLogin);
    }

    [Fact]
    public async Task J6_AgreementLinks_OpenTheUserPrivacyAndTeacherAgreements()
    {
        // Taps an agreement label, reads the opened page's title and URL, then goes back with
        // "..", leaving the caller on the page it started from.
        async Task<(string title, string url)> Follow(Page from, string label)
        {
            await Do(() => Tap(Field<Label>(from, label)));
            var shown = await Shown<UserAgreementPage>();
            var result = await Read(() => (shown.Title, ((UrlWebViewSource)Field<WebView>(shown, "webViewAgreement").Source).Url));
            await StartTests.OnMain(async () => { await Shell.GoToAsync(".."); return 0; });
            return result;
        }
        string web = Helper.FtpConstant.WebUrl;

        var login = await OpenLogin();
        await Do(() => Tap(Field<Label>(login, "labRegister")));
        var register = await Shown<RegisterPage>();
        Assert.Equal(("用户协议", web + "/agreement/user.html"), await Follow(register, "labUserAgreement"));
        Assert.Equal(("隐私协议", web + "/agreement/private.html"), await Follow(register, "labPrivateAgreement"));

        // Signed in as a teacher, the settings agreement link keeps the title 用户协议 but opens the
        // teacher page.
        await SignIn(await ServiceTests.Register(true, "孙老师"));
        var settings = await OpenSettings();
        Assert.Equal(("用户协议", web + "/agreement/teacher.html"), await Follow(settings, "labUserAgreement"));
    }

    [Fact]
    public async Task J7_ModifyUserPage_NeedsAName_AndSavesTheNewOne()
    {
        var student = await ServiceTests.Register(false, "小冯");
        await SignIn(student);
        var settings = await OpenSettings();
        await Do(() => TapCell(settings, "修改信息"));
        var page = await Shown<ModifyUserPage>();
        // The form opens already filled with the signed-in user's phone.
        Assert.Equal(student.PhoneNumber, await Read(() => Field<Entry>(page, "entryPhone").Text));

        // A name of only a space is refused, so blank names are checked after trimming or as
        // whitespace.
        await Do(() => { Field<Entry>(page, "entryNickName").Text = " "; ButtonOf(page, "修改").SendClicked(); });
        Assert.Equal("请输入姓名", await Read(() => TipOf(page)));
        await Do(() => { Field<Entry>(page, "entryNickName").Text = "冯小小"; ButtonOf(page, "修改").SendClicked(); });
        // A saved change returns to SettingPage.
        await Shown<SettingPage>();

        var check = new UserViewModel();
        await check.Login(student.PhoneNumber, student.Password);
        Assert.Equal("冯小小", check.localUser.Name);
        var my = await Tab<MyPage>("MyPage");
        // MyPage shows the new name too, not only the server.
        Assert.Equal("冯小小", await Read(() => Field<Label>(my, "labNickName").Text));
    }

    [Fact]
    public async Task J8_MyPage_ChangesTheAvatar_ToATakenPhoto_AndRefusesAFileOfAnotherType()
    {
        var student = await ServiceTests.Register(false, "小陈");
        var my = await SignIn(student);
        // A real image file from the server project's seed files, used as the camera's result.
        string photo = Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "image", "cover", "book-1.png");
        try
        {
            // Not an image: the picker's choice is refused.
            Environment.SetEnvironmentVariable("CYMENO_PHOTO", Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "apk", "cymeNo-1.0.1.apk"));
            AndroidHost.TakeAlerts();
            await Do(() => { Tap(Field<Image>(my, "imgHeadPic")); Field<Button>(my, "btnPickPhoto").SendClicked(); });
            // TakeAlerts drains on every poll, so the loop waits until the refusal alert itself
            // turns up.
            await Until(() => AndroidHost.TakeAlerts().Contains("图片类型错误: 请选择新的图片"), "type refused");

            // A photo taken with the camera, confirmed: uploaded as a 200×200 picture and the user's image.
            Environment.SetEnvironmentVariable("CYMENO_PHOTO", photo);
            await Do(() => Field<Button>(my, "btnTakePhoto").SendClicked());
            // The preview must show exactly the file given; a null Source is cast to null and ?.
            // keeps the check from throwing.
            await Until(() => ((FileImageSource)Field<Image>(my, "imgHeadPicFull").Source)?.File == photo, "preview");
            await Do(() => Field<Button>(my, "btnConfirmPhoto").SendClicked());
            // Waits both for the new avatar path and for the preview grid to close, the two signs
            // the upload finished.
            await Until(() => Users.localUser.ImageUrl?.StartsWith("/image/headpic/") == true && !Field<Grid>(my, "gridHeadPicFull").IsVisible, "uploaded");
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_PHOTO", null); }

        var check = new UserViewModel();
        await check.Login(student.PhoneNumber, student.Password);
        // A fresh sign-in reads the same path, so the change reached the server.
        Assert.Equal(Users.localUser.ImageUrl, check.localUser.ImageUrl);
        var uploaded = await new HttpClient().GetByteArrayAsync(check.localUser.FullPathImageUrl);
        using var picture = SkiaSharp.SKBitmap.Decode(uploaded);
        // Decoded with SkiaSharp to check that the server holds a 200 × 200 picture.
        Assert.Equal((200, 200), (picture.Width, picture.Height));
        // MyPage's avatar image names the same file as the stored path.
        Assert.EndsWith(Path.GetFileName(check.localUser.ImageUrl), await Read(() => ((FileImageSource)Field<Image>(my, "imgHeadPic").Source).File));
    }

    [Fact]
    public async Task J9_ModifyPSWPage_ChecksTheOldAndConfirmedPasswords_AndChangesIt()
    {
        var student = await ServiceTests.Register(false, "小陈");
        await SignIn(student);
        var settings = await OpenSettings();
        await Do(() => TapCell(settings, "修改密码"));
        var page = await Shown<ModifyPSWPage>();

        async Task<string> Submit(string old, string psw, string confirm)
        {
            await Do(() =>
            {
                Field<Entry>(page, "entryOldPsw").Text = old;
                Field<Entry>(page, "entryPsw").Text = psw;
                Field<Entry>(page, "entryConfirmPsw").Text = confirm;
                ButtonOf(page, "修改").SendClicked();
            });
            return await Read(() => TipOf(page));
        }
        // The old password is right here, so only the new pair's mismatch is refused.
        Assert.Equal("新确认密码不统一", await Submit(student.Password, "abc777", "abc778"));
        // A correct new pair but a wrong old password is refused by the old-password check.
        Assert.Equal("原密码不正确", await Submit("not-mine", "abc777", "abc777"));
        // All three right; success returns to SettingPage.
        await Submit(student.Password, "abc777", "abc777");
        await Shown<SettingPage>();

        var check = new UserViewModel();
        await check.Login(student.PhoneNumber, "abc777");
        Assert.True(check.isLogin);
    }

    [Fact]
    public async Task J10_LogOut_ShowsTheSignedOutTabs_AndTheLoginGatesHold()
    {
        await SignIn(await ServiceTests.Register(true, "吴老师"));
        var settings = await OpenSettings();
        await Do(() => TapCell(settings, "退出登录"));
        await Until(() => Shell.CurrentPage is MyPage, "back on 我的");
        Assert.False(Users.isLogin);
        // The next start stays signed out.
        var restarted = new UserViewModel();
        // A fresh model's AutoLogin stays signed out, so logging out also removed the stored
        // account that J1 shows signing in again.
        await restarted.AutoLogin();
        Assert.False(restarted.isLogin);

        var home = await Tab<MainPage>("MainPage");
        Assert.True(await Read(() => Field<Grid>(home, "gridUser").IsVisible && !Field<Grid>(home, "gridTeacher").IsVisible));
        var my = await Tab<MyPage>("MyPage");
        // Signed out, the login button shows and the VIP cards are hidden.
        Assert.True(await Read(() => Field<Button>(my, "btnLogin").IsVisible && !Field<CollectionView>(my, "cvVipCards").IsVisible));

        // Signed out, 操作说明 / 设置 and a VIP card open nothing.
        var cards = Field<CollectionView>(my, "cvVipCards");
        // The hidden card list is still filled, so a card can be selected below.
        await Until(() => cards.ItemsSource?.Cast<VipCard>().Any() == true, "cards loaded");
        await Do(() =>
        {
            TapCell(my, "操作说明");
            TapCell(my, "设置");
            // Selecting a card otherwise opens BuyVipCardPage, as Pay relies on.
            cards.SelectedItem = cards.ItemsSource.Cast<VipCard>().First();
        });
        // A fixed wait, since the check is that nothing opens.
        await Task.Delay(300);
        Assert.Same(my, await Read(() => Shell.CurrentPage));
    }

    [Fact]
    public async Task J11_WriteOff_AsksFirst_ThenTheAccountIsGoneAndSignedOut()
    {
        var student = await ServiceTests.Register(false, "小褚");
        await SignIn(student);
        var settings = await OpenSettings();
        AndroidHost.TakeAlerts();
        await Do(() => TapCell(settings, "注销账户"));   // answered 取消
        await Until(() => AndroidHost.TakeAlerts().Contains("提示: 注销账户将不可恢复，请确实是否注销？"), "confirm asked");
        // Cancelled, so the account is still signed in.
        Assert.True(Users.isLogin);

        // The next alert is answered with yes, confirming the write-off.
        AndroidHost.TapOnNextAlert(true);
        await Do(() => TapCell(settings, "注销账户"));
        await Until(() => !Users.isLogin && Shell.CurrentPage is MyPage, "signed out");
        var check = new UserViewModel();
        await check.Login(student.PhoneNumber, student.Password);
        // The server no longer knows the account.
        Assert.Equal("用户不存在", check.errInfo);
    }

    [Fact]
    public async Task J12_VersionPage_ShowsTheInstalledAndTheServersVersion()
    {
        await SignIn(await ServiceTests.Register(false, "小卫"));
        var settings = await OpenSettings();
        // The server's android version (seed 1.0.1) differs from the installed 1.0.0.
        Assert.Equal("版本信息(新版本发布)", await Read(() => Field<TextCell>(settings, "textCellVerInfo").Text));
        await Do(() => TapCell(settings, "版本信息"));
        var page = await Shown<VersionPage>();
        // The server's version arrives after the page opens, so its label is awaited before
        // reading the rest.
        await Until(() => Field<Label>(page, "labCurVersion").Text != "", "server version shown");
        Assert.Equal(("Ver: 1.0.0", "Ver: 1.0.1", "2024年06月01日", true),
            await Read(() => (Field<Label>(page, "labAppVersion").Text, Field<Label>(page, "labCurVersion").Text, Field<Label>(page, "labCurVerPubTime").Text, Field<Label>(page, "labUpdate").IsVisible)));

        // 立即更新 downloads the apk it names.
        string apk = Path.Combine(FileSystem.Current.CacheDirectory, "cymeNo-1.0.1.apk");
        // Deleted first so that the file's presence afterwards proves a fresh download.
        File.Delete(apk);
        await Do(() => Tap(Field<Label>(page, "labUpdate")));
        // Done when the cached apk has the same length as the seed apk on the server.
        await Until(() => File.Exists(apk) && new FileInfo(apk).Length == new FileInfo(Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "apk", "cymeNo-1.0.1.apk")).Length, "apk downloaded");
    }

    [Fact]
    public async Task J13_UserManual_OpensTheStudentOrTheTeacherManual()
    {
        // Each pass registers one role; SignIn signs out first, so the second pass starts clean.
        foreach (var (isTeacher, file) in new[] { (false, "user"), (true, "teacher") })
        {
            var my = await SignIn(await ServiceTests.Register(isTeacher, "蒋" + file));
            await Do(() => TapCell(my, "操作说明"));
            var page = await Shown<UserManualPage>();
            // Students get the user manual, teachers the teacher manual, both under the web root.
            Assert.Equal($"{Helper.FtpConstant.WebUrl}/manual/{file}.html", await Read(() => ((UrlWebViewSource)Field<WebView>(page, "webViewManual").Source).Url));
        }
    }

    [Fact]
    public async Task J60_J61_MyPage_ShowsVipDaysStarsAndTheCards_ForStudentsOnly()
    {
        var student = await ServiceTests.Register(false, "小沈");
        // The record gives 3 stars; the loop below polls the server for up to 50 × 100 ms = 5 s
        // until they read 3.
        new Services.RecordItemService().SaveDataAsync(new RecordItem { UserId = student.Id, ScoreId = "score-twinkle", StartTime = DateTime.Now, EndTime = DateTime.Now, Notes = 3 });
        for (int i = 0; i < 50 && (await new Services.RecordItemService().GetUserStars(student.Id))?.Notes != 3; i++)
            await Task.Delay(100);
        var my = await SignIn(student);
        var cards = Field<CollectionView>(my, "cvVipCards");
        // Waits for the stars and all 4 cards, which load after sign-in.
        await Until(() => Field<Label>(my, "labStars").Text == "3" && cards.ItemsSource?.Cast<VipCard>().Count() == 4, "stars and cards");
        // A new student's remaining days, the end date formatted from the registered VipTime, and
        // a gold card.
        Assert.Equal(("VIP有效期还剩29天", "有效期至：" + student.VipTime.ToString("yyyy年MM月dd日"), Colors.Goldenrod),
            await Read(() => (Field<Label>(my, "labVipValidDays").Text, Field<Label>(my, "labVipEndDay").Text, Field<Border>(my, "borderVipCard").BackgroundColor)));
        Assert.Equal(new[] { "体验卡 1", "月卡 19.9", "季卡 49.9", "年卡 168" }, await Read(() => cards.ItemsSource.Cast<VipCard>().Select(c => c.Name + " " + c.sPrice).ToArray()));

        // A lapsed student: the blue card marked 已失效.
        var lapsed = new User { PhoneNumber = NewPhone(), Password = "pw123456", Name = "小韩", RegisterTime = DateTime.Now.AddDays(-40), VipTime = DateTime.Now.AddDays(-10) };
        Assert.Equal("注册成功", await new UserViewModel().Register(lapsed));
        my = await SignIn(lapsed);
        // Waits for 0 so the labels belong to this user, not the previous student's 3 stars still
        // shown.
        await Until(() => Field<Label>(my, "labStars").Text == "0", "their own stars, none");
        // Lapsed VIP shows 0 days marked 已失效 on a light-blue card.
        Assert.Equal(("VIP有效期还剩0天（已失效）", Colors.LightBlue), await Read(() => (Field<Label>(my, "labVipValidDays").Text, Field<Border>(my, "borderVipCard").BackgroundColor)));

        // A teacher: no end date and no cards.
        my = await SignIn(await ServiceTests.Register(true, "杨老师"));
        // Teachers have no end date and no card grid.
        Assert.Equal(("有效期至：无限期", false), await Read(() => (Field<Label>(my, "labVipEndDay").Text, Field<Grid>(my, "gridVIPCard").IsVisible)));
    }

    /// <summary>
    /// A concrete response type, so the test can build one with an ErrCode and pass it to OnResp.
    /// </summary>
    class PayResp : BaseResp { }

    /// <summary>Selects the card on MyPage, taps 立即支付 and waits for the order the server created.</summary>
    static async Task<BuyVipCardPage> Pay(MyPage my, string cardId)
    {
        // Cards load asynchronously, so they are awaited before one is selected.
        var cards = Field<CollectionView>(my, "cvVipCards");
        await Until(() => cards.ItemsSource?.Cast<VipCard>().Any() == true, "cards loaded");
        // Single throws when no card or more than one card has this id.
        await Do(() => cards.SelectedItem = cards.ItemsSource.Cast<VipCard>().Single(c => c.Id == cardId));
        var page = await Shown<BuyVipCardPage>();
        await Do(() => Field<Button>(page, "btnPayNow").SendClicked());
        // The private orderRequest gets a PayId once the server has created the order.
        await Until(() => !string.IsNullOrEmpty(Field<CymeNoCreateOrderRequest>(page, "orderRequest")?.PayId), "order created");
        return page;
    }

    /// <summary>WeChat's answer comes back through the app's WXPayEntryActivity.</summary>
    static Task WeChatAnswers(int errCode) => Do(() => new wxapi.WXPayEntryActivity().OnResp(new PayResp { ErrCode = errCode }));

    [Fact]
    public async Task J62_BuyVipCard_StopsBeforeWeChatWithNoMerchantKey_AndAnUnpaidOrderGrantsNothing()
    {
        var student = await ServiceTests.Register(false, "小朱");
        var my = await SignIn(student);
        // Kept so the end of the test can prove the VIP time never moved.
        DateTime vipTime = Users.localUser.VipTime;

        // The order is made, but no merchant key ships with the app, so the signed request never reaches WeChat.
        var page = await Pay(my, "vip-month");
        // With no merchant key the signed request fails before WeChat, and the page says so.
        await Until(() => TipOf(page) == "调取微信失败", "pay request refused");
        // The order page shows the month card's name, price and the days it adds.
        Assert.Equal(("月卡", "19.9元", "1、购买月卡将增加VIP有效期30天。"),
            await Read(() => (Field<Label>(page, "labOrderInfo").Text, Field<Label>(page, "labOrderCost").Text, Field<Label>(page, "labBuyTip").Text)));

        // A success answer that comes anyway grants nothing: the page no longer waits for a payment.
        await WeChatAnswers(0);
        // A fixed wait, since the check is that nothing changes.
        await Task.Delay(500);
        Assert.Equal("调取微信失败", await Read(() => TipOf(page)));
        Assert.Equal(vipTime, Users.localUser.VipTime);
        var check = new UserViewModel();
        await check.Login(student.PhoneNumber, student.Password);
        // Compared in the "s" format, which drops fractions of a second, so only differences of a
        // second or more count.
        Assert.Equal(vipTime.ToString("s"), check.localUser.VipTime.ToString("s"));
    }
}
