// Stand-in for Android detaching a page's views: MAUI disconnects a popped page's handlers once its
// platform view has been unloaded (ViewExtensions.OnUnloaded), which plain net10.0 leaves unimplemented.
// There are no platform views here, so the page counts as unloaded at once (patched with Lib.Harmony).
using System.Reflection;
using HarmonyLib;

namespace Android.App
{
    static class DeviceViews
    {
        public static void Install()
        {
            var onUnloaded = typeof(Microsoft.Maui.Platform.ViewExtensions).GetMethod("OnUnloaded",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, new[] { typeof(IElement), typeof(Action) });
            new Harmony("cymeno.android.views").Patch(onUnloaded, prefix: new HarmonyMethod(typeof(DeviceViews), nameof(RunNow)));
        }

        static bool RunNow(Action __1, ref IDisposable __result)
        {
            __1();
            __result = new Unloaded();
            return false;
        }

        /// <summary>What OnUnloaded hands back to cancel the call; the action has already run.</summary>
        sealed class Unloaded : IDisposable
        {
            public void Dispose() { }
        }
    }
}
