// The com.galrarex.Common.UI namespace, which ResultDetailsView imports but takes nothing from.
namespace com.galrarex.Common.UI
{
    internal static class Namespace { }
}
