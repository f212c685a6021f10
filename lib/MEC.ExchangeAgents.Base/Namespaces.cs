// Namespaces the agents import without using a type from them (095: MEC.ManagedPropertyBag,
// LANDETROMailEssentials.Dkim).
namespace MEC.ManagedPropertyBag { internal static class NamespaceMarker { } }
namespace LANDETROMailEssentials.Dkim { internal static class NamespaceMarker { } }
