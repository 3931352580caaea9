// Stand-in for Prime31's P31RestKit namespace (named in a using; nothing in it is used).
namespace P31RestKit
{
	// A namespace only reaches another assembly through a type in it.
	internal static class NamespaceMarker
	{
	}
}
