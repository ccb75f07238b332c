// Stand-in for Unity UI Extensions' UI.Extensions namespace, which DebugOptionsTab imports but takes nothing from.
namespace UI.Extensions
{
	internal static class Namespace { }
}
