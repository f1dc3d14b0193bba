// Stand-in for the CodeControl library (not here): GameManager only names it by a using alias (`using CC = CodeControl;`) and uses nothing of it.
namespace CodeControl {
	// A namespace with no type is not seen from another assembly.
	static class NamespaceMarker {
	}
}
