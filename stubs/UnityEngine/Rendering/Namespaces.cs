// The game's files name the namespaces UnityEngine.Rendering and UnityEngine.Experimental.U2D in usings without using any type of them:
// a namespace exists in UnityEngine.dll only through a type in it, so each holds one internal type that nothing uses.
namespace UnityEngine.Rendering {
	static class NamespaceMarker {
	}
}

namespace UnityEngine.Experimental.U2D {
	static class NamespaceMarker {
	}
}
