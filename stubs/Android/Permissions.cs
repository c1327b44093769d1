// Stand-in for Android's runtime permissions behind MAUI Essentials' Permissions: the device grants
// what the app's AndroidManifest.xml declares and denies the rest. Essentials has no setter for
// permissions on plain net10.0, so its permission methods are patched with Lib.Harmony.
using HarmonyLib;

namespace Android.App
{
    static class DevicePermissions
    {
        /// <summary>The Android permission each Essentials permission the app asks for stands for.</summary>
        static readonly Dictionary<Type, string> androidNames = new()
        {
            [typeof(Permissions.Camera)] = "android.permission.CAMERA",
            [typeof(Permissions.Microphone)] = "android.permission.RECORD_AUDIO",
            [typeof(Permissions.StorageWrite)] = "android.permission.WRITE_EXTERNAL_STORAGE",
        };

        static HashSet<string> declared = new();

        public static void Install(Manifest manifest)
        {
            declared = manifest.Permissions;
            var harmony = new Harmony("cymeno.android.permissions");
            var type = typeof(Permissions.BasePlatformPermission);
            var status = new HarmonyMethod(typeof(DevicePermissions), nameof(Status));
            harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync)), prefix: status);
            harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.RequestAsync)), prefix: status);
            harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.ShouldShowRationale)),
                prefix: new HarmonyMethod(typeof(DevicePermissions), nameof(NoRationale)));
        }

        static bool Status(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
        {
            bool granted = androidNames.TryGetValue(__instance.GetType(), out var name) && declared.Contains(name);
            __result = Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            return false;
        }

        /// <summary>A declared permission is granted at once and an undeclared one can't be asked for: no rationale is due.</summary>
        static bool NoRationale(ref bool __result)
        {
            __result = false;
            return false;
        }
    }
}
