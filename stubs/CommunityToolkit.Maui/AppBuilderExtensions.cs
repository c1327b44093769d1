// Stand-in for CommunityToolkit.Maui's builder calls (UseMauiCommunityToolkit, UseMauiCommunityToolkitMediaElement).
// The stand-in views need no platform handlers, so there is nothing to register; the calls keep MauiProgram's shape.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

    public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
}
