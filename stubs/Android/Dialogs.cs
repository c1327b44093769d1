// Stand-in for the alert dialogs MAUI shows on Android (Page.DisplayAlert): there is no screen and
// nobody to tap, so the dialog is written to the device log (stdout) and answered with its cancel
// button (false). MAUI has no setter for this on plain net10.0, so the method is patched with Lib.Harmony.
using HarmonyLib;

namespace Android.App
{
    static class DeviceDialogs
    {
        public static void Install()
        {
            var displayAlert = typeof(Page).GetMethod(nameof(Page.DisplayAlertAsync),
                new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(FlowDirection) });
            new Harmony("cymeno.android.dialogs").Patch(displayAlert, prefix: new HarmonyMethod(typeof(DeviceDialogs), nameof(ShowAlert)));
        }

        static bool ShowAlert(string title, string message, string accept, string cancel, ref Task<bool> __result)
        {
            Console.WriteLine($"[alert] {title}: {message} [{(accept == null ? "" : accept + " | ")}{cancel}] -> {cancel}");
            __result = Task.FromResult(false);
            return false;
        }
    }
}
