// The com.galrarex.utils namespace, which MapViewLocationButton imports but takes nothing from.
namespace com.galrarex.utils
{
    internal static class Namespace { }
}
