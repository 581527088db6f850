// Stand-in for engine namespaces the scripts import but take nothing from (one internal placeholder each).
namespace UnityEngine.Assertions { internal class NamespacePlaceholder { } }
namespace UnityEngine.UIElements { internal class NamespacePlaceholder { } }
namespace UnityEngine.PlayerLoop { internal class NamespacePlaceholder { } }
namespace UnityEngine.SocialPlatforms.Impl { internal class NamespacePlaceholder { } }
