// Stand-in for CommunityToolkit.Maui's StatusBar (CommunityToolkit.Maui.Core.Platform.StatusBar and
// CommunityToolkit.Maui.Core.StatusBarStyle). This machine has no status bar; the style asked for is kept.
namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle
    {
        Default,
        LightContent,
        DarkContent,
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class StatusBar
    {
        public static CommunityToolkit.Maui.Core.StatusBarStyle Style { get; private set; }

        public static void SetStyle(CommunityToolkit.Maui.Core.StatusBarStyle statusBarStyle) => Style = statusBarStyle;
    }
}
