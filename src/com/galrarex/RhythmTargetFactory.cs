/*
 * Turns Koreography events into on-screen rhythm targets drawn from fixed-size pools, one pool per
 * target kind. Initialize must run first: it picks a scale factor from the physical screen height
 * and builds every pool. Each pool instantiates its prefab into a full-canvas container, or adopts
 * the children of a same-named container already in the scene. MakeRhythmTarget maps the event's
 * target type to a pool, sets type-specific options, anchors the target at the event's position,
 * applies its duration and initializes it. Pools hand out instances round-robin and never take
 * them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SonicBloom.Koreo;


namespace com.galrarex
{
    public class RhythmTargetFactory : MonoBehaviour
    {
        /// <summary>
        /// Pool sizes set in Initialize: 10 each for taps, flicks and freezes, 8 for holds, and 5
        /// for every other kind.
        /// </summary>
        RhythmTargetPool<TimedTapTarget> tapTargetPool;
        RhythmTargetPool<FastTapTarget> fastTapTargetPool;
        RhythmTargetPool<FlickTarget> flickTargetPool;
        RhythmTargetPool<CircularTarget> circularTargetPool;
        RhythmTargetPool<PinchExpandTarget> pinchExpandTargetPool;
        RhythmTargetPool<FreezeTarget> freezeTargetPool;
        RhythmTargetPool<AltTapTarget> altTapTargetPool;
        RhythmTargetPool<HoldTarget> holdTargetPool;

        float scalefactor = 1;

        public void Initialize(Canvas c)
        {
            // Division binds before the comparison, so this tests screen height in inches against
            // 4. For example, 1920 px at 480 dpi is exactly 4 and keeps 1, while 1200 px at 400
            // dpi is 3 and gives 0.7.
            scalefactor = Screen.height / GestureRecognition.DPI < 4 ? 0.7f : 1;
            Debug.Log("Rhythm game scale factor: " + scalefactor + " (height=" + (Screen.height / Screen.dpi) + "in, thresh=4in)");
            tapTargetPool = new RhythmTargetPool<TimedTapTarget>(10, "Prefabs/TimedTapTarget", c, scalefactor);
            fastTapTargetPool = new RhythmTargetPool<FastTapTarget>(5, "Prefabs/FastTapTarget", c, scalefactor);
            flickTargetPool = new RhythmTargetPool<FlickTarget>(10, "Prefabs/FlickTarget", c, scalefactor);
            circularTargetPool = new RhythmTargetPool<CircularTarget>(5, "Prefabs/CircularTarget", c, scalefactor);
            pinchExpandTargetPool = new RhythmTargetPool<PinchExpandTarget>(5, "Prefabs/PinchExpandTarget", c, scalefactor);
            freezeTargetPool = new RhythmTargetPool<FreezeTarget>(10, "Prefabs/FreezeTarget", c, scalefactor);
            altTapTargetPool = new RhythmTargetPool<AltTapTarget>(5, "Prefabs/AltTapTarget", c, scalefactor);
            holdTargetPool = new RhythmTargetPool<HoldTarget>(8, "Prefabs/HoldTarget", c, scalefactor);
        }

        /** Make a RhythmTarget from a KoreographyEvent. */
        public RhythmTarget MakeRhythmTarget(KoreographyEvent evt)
        {
            // Read once before the switch and stored below as eventStartTime, the moment
            // TimedTapTarget's hit offset is measured from.
            RhythmTarget target = null;
            float time = Time.time;
            
            switch (evt.GetTargetType())
            {
                // Any unlisted type leaves target null, which skips setup, logs a warning and
                // returns null to the caller.
                default:
                    break;
                case TouchTargetPayload.TargetType.Tap:
                case TouchTargetPayload.TargetType.SmallTap:
                    target = tapTargetPool.GetObject();
                    break;
                case TouchTargetPayload.TargetType.FastTap:
                    target = fastTapTargetPool.GetObject();
                    //inject default duration if failed to set from event. 
                    if (evt.GetTargetDuration() == 0) target.durationOverride = 8;
                    break;
                case TouchTargetPayload.TargetType.ReallyFastTap:
                    target = fastTapTargetPool.GetObject();
                    if (evt.GetTargetDuration() == 0) target.durationOverride = 4;
                    break;

                case TouchTargetPayload.TargetType.X2TapSame:
                    target = altTapTargetPool.GetObject();
                    (target as AltTapTarget).targetTapPeriodInBeats = 1;
                    if (evt.GetTargetDuration() == 0) target.durationOverride = 8;
                    if (evt.GetTargetOrientation()!=0) (target as AltTapTarget).SetTargetAngle(evt.GetTargetOrientation());
                    break;
                case TouchTargetPayload.TargetType.X4TapSame:
                    target = altTapTargetPool.GetObject();
                    (target as AltTapTarget).targetTapPeriodInBeats  = 0.5f;
                    if (evt.GetTargetDuration() == 0) target.durationOverride = 8;
                    if (evt.GetTargetOrientation() != 0) (target as AltTapTarget).SetTargetAngle(evt.GetTargetOrientation());
                    break;

                // The four flick variants, like the four freeze variants, share one pool and
                // differ only in the unit direction passed in.
                case TouchTargetPayload.TargetType.FlickUp:
                    target = flickTargetPool.GetObject();
                    (target as FlickTarget).SetTargetDirection(UnityEngine.Vector2.up);
                    break;
                case TouchTargetPayload.TargetType.FlickDown:
                    target = flickTargetPool.GetObject();
                    (target as FlickTarget).SetTargetDirection(UnityEngine.Vector2.down);
                    break;
                case TouchTargetPayload.TargetType.FlickLeft:
                    target = flickTargetPool.GetObject();
                    (target as FlickTarget).SetTargetDirection(UnityEngine.Vector2.left);
                    break;
                case TouchTargetPayload.TargetType.FlickRight:
                    target = flickTargetPool.GetObject();
                    (target as FlickTarget).SetTargetDirection(UnityEngine.Vector2.right);
                    break;

                case TouchTargetPayload.TargetType.CircularClockwise:
                    target = circularTargetPool.GetObject();
                    (target as CircularTarget).counterclockwise = false;
                    break;
                case TouchTargetPayload.TargetType.CircularCounterClockwise:
                    target = circularTargetPool.GetObject();
                    (target as CircularTarget).counterclockwise = true;
                    break;

                case TouchTargetPayload.TargetType.PinchClose:
                    target = pinchExpandTargetPool.GetObject();
                    (target as PinchExpandTarget).expand = false;
                    if (evt.GetTargetOrientation()!=0) (target as PinchExpandTarget).SetTargetAngle(evt.GetTargetOrientation());
                    break;
                case TouchTargetPayload.TargetType.PinchOpen:
                    target = pinchExpandTargetPool.GetObject();
                    (target as PinchExpandTarget).expand = true;
                    if (evt.GetTargetOrientation() != 0) (target as PinchExpandTarget).SetTargetAngle(evt.GetTargetOrientation());
                    break;

                case TouchTargetPayload.TargetType.FreezeUp:
                    target = freezeTargetPool.GetObject();
                    (target as FreezeTarget).SetTargetDirection(UnityEngine.Vector2.up);
                    break;
                case TouchTargetPayload.TargetType.FreezeDown:
                    target = freezeTargetPool.GetObject();
                    (target as FreezeTarget).SetTargetDirection(UnityEngine.Vector2.down);
                    break;
                case TouchTargetPayload.TargetType.FreezeLeft:
                    target = freezeTargetPool.GetObject();
                    (target as FreezeTarget).SetTargetDirection(UnityEngine.Vector2.left);
                    break;
                case TouchTargetPayload.TargetType.FreezeRight:
                    target = freezeTargetPool.GetObject();
                    (target as FreezeTarget).SetTargetDirection(UnityEngine.Vector2.right);
                    break;

                // The tap and release variants of a hold get the same setup here. Only the default
                // duration differs: 8 for the plain holds and 4 for the long ones.
                case TouchTargetPayload.TargetType.HoldToTap:
                case TouchTargetPayload.TargetType.HoldToRelease:
                    target = holdTargetPool.GetObject();
                    if (evt.GetTargetDuration() == 0) target.durationOverride = 8;
                    break;
                case TouchTargetPayload.TargetType.LongHoldToTap:
                case TouchTargetPayload.TargetType.LongHoldToRelease:
                    target = holdTargetPool.GetObject();
                    if (evt.GetTargetDuration() == 0) target.durationOverride = 4;
                    break;
            }

            if (target != null)
            {
                // Equal min and max anchors with a zero anchoredPosition pin the target's pivot to
                // a normalized point of its stretched container. For example, (0.5, 0.25) centres
                // it horizontally, a quarter of the way up.
                RectTransform rectT = target.transform as RectTransform;
                rectT.anchorMin = evt.GetAnchorPosition();
                rectT.anchorMax = evt.GetAnchorPosition();
                rectT.anchoredPosition = Vector2.zero;

                // Runs after the switch, so a positive event duration wins over any default
                // injected above.
                if (evt.GetTargetDuration() > 0)
                {
                    target.durationOverride = evt.GetTargetDuration();
                }

                target.eventStartTime = time;
                target.Initialize();
            }
            else
                Debug.LogWarning("Couldn't create " + evt.GetTargetType().ToString() + " touch target (payloadType=" +
                                 evt.Payload.GetType() + " startSample=" + evt.StartSample + ")");

            return target;
        }
    }

    
    /// <summary>
    /// A fixed ring of pre-made instances of one RhythmTarget type, with a cursor that wraps.
    /// Nothing marks an instance as free again.
    /// </summary>
    public class RhythmTargetPool<T> where T : RhythmTarget
    {
        List<T> objectPool;
        T prefab;

        int index = 0;

        public RhythmTargetPool(int size, string pathToPrefab, Canvas c, float scaleFactor)
        {
            // `as T` yields null if the loaded asset is not a T.
            prefab = CachingResources.Load(pathToPrefab, typeof (T)) as T;
            objectPool = new List<T>();

            // The lookup name is the type name plus _Container, so a second pool of the same type
            // adopts the first pool's instances instead of making new ones.
            GameObject cont = GameObject.Find(typeof(T).ToString() + "_Container");

            if (cont == null)
            {
                // A new GameObject starts with a plain Transform, which
                // AddComponent<RectTransform> converts. Zero-to-one anchors with zero offsets then
                // stretch it over the whole canvas.
                cont = new GameObject();
                cont.name = typeof(T).ToString() + "_Container";

                cont.transform.SetParent(c.transform, false);
                RectTransform rect = cont.AddComponent<RectTransform>();
                rect.anchorMax = Vector2.one;
                rect.anchorMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                rect.offsetMin = Vector2.zero;

                for (int i = 0; i < size; i++)
                {
                    // Parented with worldPositionStays false to keep the prefab's local layout,
                    // then scaled: a 200×200 target becomes 140×140 at factor 0.7. It starts
                    // inactive so GetObject's active check reflects use.
                    T target = GameObject.Instantiate<T>(prefab);
                    target.transform.SetParent(cont.transform, false);
                    target.gameObject.SetActive(false);
                    var rectTarget = (target.transform as RectTransform);
                    rectTarget.sizeDelta *= scaleFactor;
                    objectPool.Add(target);
                }
            } else
            {
                // Adoption expects at least size children and reuses them without scaling them
                // again. Children lacking a T are skipped, so the pool can end up smaller than
                // size.
                for (int i = 0; i < size; i++)
                {
                    T target = cont.transform.GetChild(i).gameObject.GetComponent<T>();
                    if (target != null)
                    {
                        target.gameObject.SetActive(false);
                        objectPool.Add(target);
                    }
                }
            }
        }

        /// <summary>
        /// Round-robin: with 5 objects, the sixth call returns the first again. An active object is
        /// still returned after the warning, and an empty pool makes the indexer throw.
        /// </summary>
        public T GetObject()
        {
            T target = objectPool[index];
            if (target.gameObject.activeSelf)
            {
                Debug.LogWarning("!Pulling active target! "+typeof(T).ToString());
            }
            index++;
            if (index >= objectPool.Count)
            {
                index = 0;
            }
            return target;
        }
    }
}
