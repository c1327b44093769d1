// Stand-in for Android's Android.App, Android.Content.PM and Android.OS members the code names:
// the activity base class, the manifest attributes and the enums they take.
namespace Android.OS
{
    /// <summary>The saved state an activity is created with (always empty here: no process is ever restored).</summary>
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000,
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Content
{
    /// <summary>What an activity is started with.</summary>
    public class Intent : Java.Lang.Object { }
}

namespace Android.App
{
    /// <summary>An activity: one screen of the app. The host creates it and calls OnCreate on the main thread.</summary>
    public class Activity : Java.Lang.Object
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Android.Content.Intent intent) => Intent = intent;

        /// <summary>The intent the activity was started with.</summary>
        public Android.Content.Intent Intent { get; set; } = new Android.Content.Intent();

        /// <summary>Closes the activity's screen.</summary>
        public void Finish() { }

        internal void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    /// <summary>Declares an activity in the manifest; MainLauncher marks the one the app icon starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Declares the application class in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }
}
