// Stand-in for Rewired: the Rewired.Demos namespace, which OptionsScreen imports but takes no name from.
namespace Rewired.Demos
{
	internal static class DemosNamespace {}
}
