// Stand-in for the alert dialogs MAUI shows on Android (Page.DisplayAlert): there is no screen and
// nobody to tap, so the dialog is written to the device log (stdout) and answered with its cancel
// button (false), unless a test has said which button the user taps next (AndroidHost.TapOnNextAlert).
// MAUI has no setter for this on plain net10.0, so the method is patched with Lib.Harmony.
using System.Collections.Concurrent;
using HarmonyLib;

namespace Android.App
{
    static class DeviceDialogs
    {
        internal static readonly ConcurrentQueue<bool> NextTaps = new();
        internal static readonly ConcurrentQueue<string> Shown = new();

        public static void Install()
        {
            var displayAlert = typeof(Page).GetMethod(nameof(Page.DisplayAlertAsync),
                new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(FlowDirection) });
            new Harmony("cymeno.android.dialogs").Patch(displayAlert, prefix: new HarmonyMethod(typeof(DeviceDialogs), nameof(ShowAlert)));
        }

        static bool ShowAlert(string title, string message, string accept, string cancel, ref Task<bool> __result)
        {
            bool tap = NextTaps.TryDequeue(out bool accepted) && accepted && accept != null;
            Console.WriteLine($"[alert] {title}: {message} [{(accept == null ? "" : accept + " | ")}{cancel}] -> {(tap ? accept : cancel)}");
            Shown.Enqueue($"{title}: {message}");
            __result = Task.FromResult(tap);
            return false;
        }
    }
}
