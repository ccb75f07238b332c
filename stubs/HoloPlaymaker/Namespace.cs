// Stand-in for the HoloPlaymaker add-on's namespace, which Character imports but takes nothing from.
namespace HoloPlaymaker
{
	internal static class Namespace { }
}
