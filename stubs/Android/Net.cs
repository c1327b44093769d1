// Stand-in for Xamarin.Android.Net's native Android HTTP handler: requests go to the ordinary .NET handler.
namespace Xamarin.Android.Net
{
    public class AndroidMessageHandler : HttpClientHandler { }
}
