// Stand-in for what Android does for an app process: it starts the main thread and the device
// services (see MainLooper.cs, Device.cs, Permissions.cs), and when the app icon is tapped it
// creates the [Application] class and then the MainLauncher activity on that thread.
using System.Reflection;

namespace Android.App
{
    public static class AndroidHost
    {
        static readonly object gate = new();
        static MainLooper looper;

        /// <summary>Starts the main thread and sets what MAUI Essentials needs of the device. Safe to call more than once.</summary>
        public static void Start()
        {
            lock (gate)
            {
                if (looper != null)
                    return;
                looper = new MainLooper();
                DispatcherProvider.SetCurrent(new MainDispatcherProvider(looper));
                typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { new Func<bool>(() => looper.IsCurrent), new Action<Action>(looper.Post) });

                var manifest = Manifest.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
                string data = Environment.GetEnvironmentVariable("CYMENO_DATA");
                string root = string.IsNullOrEmpty(data) ? Directory.CreateTempSubdirectory("cymeno-").FullName : data;
                var fileSystem = new DeviceFileSystem(root);
                var share = new DeviceShare();
                SetEssential(typeof(FileSystem), fileSystem);
                SetEssential(typeof(Preferences), new DevicePreferences(fileSystem.AppDataDirectory));
                SetEssential(typeof(DeviceDisplay), new DeviceScreen());
                SetEssential(typeof(AppInfo), new DeviceAppInfo(manifest));
                SetEssential(typeof(MediaPicker), new DeviceMediaPicker());
                SetEssential(typeof(Screenshot), new DeviceScreenshot());
                SetEssential(typeof(Clipboard), new DeviceClipboard());
                SetEssential(typeof(Share), share);
                SetEssential(typeof(Launcher), share);
                DevicePermissions.Install(manifest);
                DeviceDialogs.Install();
                DevicePhoto.Install();
                DeviceViews.Install();
            }
        }

        /// <summary>The button the user taps on the next alert: accept (true) or cancel (false). Untold, alerts are cancelled.</summary>
        public static void TapOnNextAlert(bool accept) => DeviceDialogs.NextTaps.Enqueue(accept);

        /// <summary>Takes the alerts shown so far ("title: message"), oldest first.</summary>
        public static List<string> TakeAlerts()
        {
            var shown = new List<string>();
            while (DeviceDialogs.Shown.TryDequeue(out string alert))
                shown.Add(alert);
            return shown;
        }

        /// <summary>Takes the exceptions uncaught on the main thread so far, each of which would have ended the app on the phone.</summary>
        public static List<Exception> TakeCrashes()
        {
            var crashes = new List<Exception>();
            while (MainLooper.Crashes.TryDequeue(out var crash))
                crashes.Add(crash);
            return crashes;
        }

        /// <summary>Calls the internal SetCurrent/SetDefault of an Essentials class with the device's implementation.</summary>
        static void SetEssential(Type essential, object implementation)
        {
            var setter = essential.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)
                ?? essential.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic);
            setter.Invoke(null, new[] { implementation });
        }

        /// <summary>
        /// What Android does when the app icon is tapped: on the main thread it creates the application
        /// (create), calls its OnCreate, then creates the activity marked MainLauncher in the application's
        /// assembly and calls its OnCreate, which opens the app's window. Returns that window.
        /// </summary>
        public static Microsoft.Maui.Controls.Window Launch(Func<MauiApplication> create)
        {
            Start();
            return looper.Run(() =>
            {
                var application = create();
                application.OnCreate();
                var activityType = application.GetType().Assembly.GetTypes().Single(t =>
                    typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                var activity = (MauiAppCompatActivity)Activator.CreateInstance(activityType);
                activity.PerformCreate(null);
                return (Microsoft.Maui.Controls.Window)activity.Window;
            }).GetAwaiter().GetResult();
        }
    }
}
