// Stand-in for the CommunityToolkit.Maui namespaces the app's files import without using anything from them
// (CommunityToolkit.Maui.Extensions, .Converters, .Storage): an internal type makes each namespace exist.
namespace CommunityToolkit.Maui.Extensions { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Converters { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Storage { internal static class NamespaceMarker { } }
