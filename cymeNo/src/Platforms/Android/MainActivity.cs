/*
 * Android launcher activity, locked to portrait, that exposes its most recently constructed
 * instance through a static property.
 */
using Android.App;
using Android.Content.PM;

namespace cymeNo;
using Android.OS;

[Activity(
    Theme = "@style/Maui.SplashTheme",
    ScreenOrientation = ScreenOrientation.Portrait,
    MainLauncher = true,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    // 添加一个静态属性来存储 MainActivity 的实例
    public static MainActivity Instance { get; private set; }

    /// <summary>
    /// Setting Instance in the constructor makes it available before OnCreate runs.
    /// </summary>
    public MainActivity()
    {
        // 构造函数中立即赋值
        Instance = this;
    }
}
