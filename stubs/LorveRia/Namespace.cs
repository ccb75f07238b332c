// Stand-in for the LorveRia.Extions extension library's namespace, which RumbleManager imports but takes nothing from.
namespace LorveRia.Extions
{
	internal static class Namespace { }
}
