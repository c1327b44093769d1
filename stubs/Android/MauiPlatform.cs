// Stand-in for MAUI's Android platform classes MauiApplication and MauiAppCompatActivity: the
// application builds the MauiApp and keeps its services; the activity asks the app for its window
// and shows it (there is no screen, so "showing" is the lifecycle calls and the Shell page creation
// that MAUI's Android handlers make).
using System.Reflection;
using Android.Runtime;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Java.Lang.Object, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
            Android.App.AndroidHost.Start();
            Current = this;
            IPlatformApplication.Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; protected set; }

        public IApplication Application { get; protected set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Builds the MauiApp, keeps its services and gets the app's IApplication from them.</summary>
        public virtual void OnCreate()
        {
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = Services.GetRequiredService<IApplication>();
            Application.Handler = new HostHandler(WithMainThreadAnimations(new MauiContext(Services)));
        }

        /// <summary>As on Android, animations are stepped on the main thread (MAUI's own ticker on plain net10.0 fires on pool threads).</summary>
        internal static MauiContext WithMainThreadAnimations(MauiContext context)
        {
            typeof(MauiContext).GetMethod("AddSpecific", BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(typeof(Animations.IAnimationManager))
                .Invoke(context, new object[] { new Animations.AnimationManager(new MainThreadTicker()) });
            return context;
        }
    }

    /// <summary>The display's frame clock: while running it calls Fire on the main thread, MaxFps times a second.</summary>
    sealed class MainThreadTicker : Animations.ITicker
    {
        Timer timer;
        int pending;

        public bool IsRunning => timer != null;
        public bool SystemEnabled => true;
        public int MaxFps { get; set; } = 60;
        public Action Fire { get; set; }

        public void Start()
        {
            if (timer != null)
                return;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pending, 1) == 1)
                    return;
                ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    pending = 0;
                    if (timer != null)
                        Fire?.Invoke();
                });
            }, null, 0, 1000 / MaxFps);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        internal IWindow Window { get; private set; }

        /// <summary>Creates the app's window and shows it: created, its page shown and appearing, activated.</summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var application = IPlatformApplication.Current.Application;
            var context = MauiApplication.WithMainThreadAnimations(new MauiContext(IPlatformApplication.Current.Services));
            Window = application.CreateWindow(new ActivationState(context));
            Window.Handler = new HostHandler(context);
            Window.Created();
            if (Window is Microsoft.Maui.Controls.Window window)
            {
                if (window.Page is Microsoft.Maui.Controls.Shell shell)
                {
                    ShowShellContent(shell);
                    shell.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(Microsoft.Maui.Controls.Shell.CurrentState) || e.PropertyName == nameof(Microsoft.Maui.Controls.Shell.CurrentItem))
                            ShowShellContent(shell);
                    };
                }
                typeof(Microsoft.Maui.Controls.Window).GetMethod("SendWindowAppearing", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
            }
            Window.Activated();
        }

        /// <summary>As the Shell's Android views do: the page of the content shown is made when it is first shown.</summary>
        static void ShowShellContent(Microsoft.Maui.Controls.Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is Microsoft.Maui.Controls.IShellContentController content)
                content.GetOrCreateContent();
        }
    }

    /// <summary>
    /// The handler of the application and of its window: there are no platform views, it only holds the
    /// MauiContext that MAUI finds services through (e.g. when a Shell page is made from its DataTemplate).
    /// </summary>
    sealed class HostHandler : IElementHandler
    {
        public HostHandler(IMauiContext context) => MauiContext = context;

        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        public IMauiContext MauiContext { get; private set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }
}
