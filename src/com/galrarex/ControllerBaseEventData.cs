using System;
using Rewired;
using UnityEngine.EventSystems;


namespace com.galrarex {
    /*
     * Subclass of BaseEventData that contains the controller id of the controller that activated the event.
     * For being able to discern between multiple controllers during multiplayer.
     */
    public class ControllerBaseEventData<T> : BaseEventData, IEventControllerAware, IEventTypeComparable where T : IEventSystemHandler {
        /// <summary>
        /// The id of the controller that raised the event, so handlers can tell players apart.
        /// </summary>
        private readonly int _cid;
        private readonly Type _handlerType;

        public ControllerBaseEventData(EventSystem eventSystem, int cid)
            : base(eventSystem)
        {
            _handlerType = typeof(T);
            _cid = cid;
        }

        /// <summary>
        /// This is an exact type match. A TOther that is a base or derived handler interface of T
        /// returns false.
        /// </summary>
        public bool IsType<TOther>() where TOther : IEventSystemHandler
        {
            return _handlerType == typeof(TOther);
        }

        public int ControllerId { get { return _cid; } }
    }
}
