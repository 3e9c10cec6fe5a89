// Stand-in for Unity Collections (Unity.Collections): plain. src/ imports the
// namespace (LobbyMenu.cs, MatchmakingSystem.cs, MutatorNamespace/Mutator.cs) but calls
// nothing from it. A namespace exists in a compiled library only through a type in it, so it holds
// one internal marker type and nothing else.
namespace Unity.Collections
{
    internal static class NamespaceMarker { }
}
