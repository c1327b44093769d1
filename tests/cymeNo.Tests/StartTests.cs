using Android.App;
using Android.Runtime;

namespace cymeNo.Tests;

/// <summary>
/// The app started as Android starts it (AndroidHost.Launch, as the launcher does), with the server stand-in running.
/// </summary>
[Collection("Server")]
public class StartTests
{
    static readonly Lazy<Window> started = new(() =>
    {
        // A first start: no agreement accepted yet on this device (other tests share the app's data folder).
        AndroidHost.Start();
        using (var db = new SQLite.SQLiteConnection(Data.SqliteConstants.DatabasePath))
        {
            db.CreateTable<Models.Agreement>();
            db.DeleteAll<Models.Agreement>();
        }
        var window = AndroidHost.Launch(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
        firstModal = OnMain(async () =>
        {
            for (int i = 0; i < 50 && window.Navigation.ModalStack.Count == 0; i++)
                await Task.Delay(100);
            return window.Navigation.ModalStack.FirstOrDefault();
        }).GetAwaiter().GetResult();
        return window;
    });
    static Page firstModal;

    /// <summary>The app's window, started once for all tests (the first start shows the agreement popup, kept in firstModal).</summary>
    internal static Window Started => started.Value;

    public StartTests(ServerFixture server) { }

    internal static async Task<T> OnMain<T>(Func<Task<T>> work) => await MainThread.InvokeOnMainThreadAsync(work);

    [Fact]
    public async Task Start_ShowsTheFourTabsTheHomePageAndTheAgreementPopup()
    {
        var window = Started;
        var (tabs, page) = await OnMain(() =>
        {
            var shell = (AppShell)window.Page;
            var tabs = shell.Items.SelectMany(item => item.Items).Select(tab => tab.Title).ToList();
            return Task.FromResult((tabs, ((IShellContentController)shell.Items[0].Items[0].Items[0]).Page));
        });

        Assert.Equal(new[] { "首页", "琴谱", "班级", "我的" }, tabs);
        Assert.IsType<Views.MainPage>(page);
        // The agreement popup is open over the home page, with its 同意 / 不同意 buttons.
        Assert.Contains(((IVisualTreeElement)firstModal).GetVisualTreeDescendants().OfType<Button>(), b => b.Text == "同意");
    }

    [Fact]
    public async Task EveryRegisteredRoute_OpensItsPage()
    {
        var window = Started;
        // Most pages are reached signed in (SettingPage leads to modifyUserPage, and so on).
        var user = await ServiceTests.Register(true, "赵老师");
        var userViewModel = MauiApplication.Current.Services.GetRequiredService<ViewModels.UserViewModel>();
        await userViewModel.Login(user.PhoneNumber, user.Password);
        Assert.True(userViewModel.isLogin);
        var shell = await OnMain(() => Task.FromResult((AppShell)window.Page));
        foreach (var route in shell.Routes)
        {
            var shown = await OnMain(async () =>
            {
                while (window.Navigation.ModalStack.Count > 0)
                    await window.Navigation.PopModalAsync(false);
                await shell.GoToAsync(route.Key);
                var page = shell.CurrentPage;
                await shell.GoToAsync("..");
                Assert.NotSame(page, shell.CurrentPage);
                return page;
            });
            Assert.True(route.Value == shown?.GetType(), $"{route.Key}: {shown?.GetType().Name ?? "no page"}");
        }
    }
}
