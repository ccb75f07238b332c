// The com.galrarex.OutOfBounds namespace, which OptionsScreen imports but takes nothing from.
namespace com.galrarex.OutOfBounds
{
    internal static class Namespace { }
}
