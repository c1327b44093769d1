// Stand-in for the AlohaKit.Animations namespaces the app's files import without using anything from them
// (AlohaKit.Animations, .Behaviors, .Base, .Types): an internal type makes each namespace exist.
namespace AlohaKit.Animations { internal static class NamespaceMarker { } }
namespace AlohaKit.Animations.Behaviors { internal static class NamespaceMarker { } }
namespace AlohaKit.Animations.Base { internal static class NamespaceMarker { } }
namespace AlohaKit.Animations.Types { internal static class NamespaceMarker { } }
