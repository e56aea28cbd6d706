// A stand-in for the game engine's API: engine namespaces that the game's `using` lines name without using
// any of their types. A namespace exists for the compiler only when it holds a type, hence the markers.
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Events { internal static class NamespaceMarker { } }
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering.PostProcessing { internal static class NamespaceMarker { } }
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
