// Stand-ins for third-party assets whose namespaces the game only imports (no type of theirs is used).
// A namespace from another assembly exists for `using` only if it holds a type, hence the markers.
namespace AC.AdvancedColor { internal static class Marker { } }
namespace DigitalRuby.ThunderAndLightning { internal static class Marker { } }
namespace E7.Introloop { internal static class Marker { } }
namespace I2.Loc { internal static class Marker { } }
namespace OneSignalPush.MiniJSON { internal static class Marker { } }
namespace StackTrace.UIComponents { internal static class Marker { } }
namespace UI.Extensions { internal static class Marker { } }
namespace UnityEngine.UI.Extensions { internal static class Marker { } }
