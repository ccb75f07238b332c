using UnityEngine.EventSystems;

namespace com.galrarex
{
    // Event data that knows which controller raised it.
    public interface IEventControllerAware
    {
        int ControllerId { get; }
    }

    // Event data that can tell which handler interface it was sent for.
    public interface IEventTypeComparable
    {
        bool IsType<T>() where T : IEventSystemHandler;
    }
}
