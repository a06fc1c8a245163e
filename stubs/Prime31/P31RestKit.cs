// Stand-in for Prime31's P31RestKit: src only imports its namespaces (nothing in them is used).
namespace P31RestKit.Network.JSON { internal static class Namespace { } }
