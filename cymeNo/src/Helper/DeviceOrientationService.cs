using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

#if ANDROID
using Android.Content.PM;
#endif

namespace cymeNo.Helper
{
    public class DeviceOrientationService
    {
        public void SeOrientation(DisplayOrientation orientation)
        {
            if (DisplayOrientation.Landscape == orientation)
            {
#if ANDROID
                Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Landscape;
#endif
            }
            else
            {
#if ANDROID
                Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Portrait;
#endif
            }
        }
    }
}
