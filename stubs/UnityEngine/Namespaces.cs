// Stand-in for UnityEngine: namespaces that src only imports (nothing in them is used).
namespace UnityEngine.SocialPlatforms.GameCenter { internal static class Namespace { } }
namespace UnityEngine.SceneManagement { internal static class Namespace { } }
