// Stand-in for the named font sizes MAUI's Android platform gives XAML (FontSize="Body", "Title", ...):
// Android registers a font named-size service with DependencyService; these are the sizes of Android's
// Material type scale, in device-independent units.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

#pragma warning disable CS0612, CS0618
[assembly: Dependency(typeof(Android.App.FontNamedSizeService))]

namespace Android.App
{
    sealed class FontNamedSizeService : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 22,
            NamedSize.Body => 14,
            NamedSize.Caption => 12,
            NamedSize.Header => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 20,
            _ => 14,
        };
    }
}
