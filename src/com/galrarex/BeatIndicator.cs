/*
 * Animates beat dots in step with the global metronome and shows one strike mark per tap strike
 * reported by DanceController. Subscriptions are made on enable and removed on disable. Derived
 * classes react to beats and measures through the virtual handlers.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace com.galrarex
{
    public class BeatIndicator : MonoBehaviour
    {
        public GameObject[] beatDots;
        public Text[] beatMarks;

        int current = 0;
        int size;

        // Use this for initialization
        public virtual void Start()
        {            
            // The dot count is read once here and is what OnBeat wraps at.
            size = beatDots.Length;
        }

        public void Initialize(Character ch)
        {
        }

        void OnEnable()
        {
            // Subscriptions are skipped when there is no global system or metronome; the same
            // checks guard their removal.
            if ((Singleton<GlobalSystem>.Instance != null) && (Singleton<GlobalSystem>.Instance.metronome != null))
            {
                Singleton<GlobalSystem>.Instance.metronome.OnMeasure += new Metronome.MetronomeEvent(OnMeasure);
                Singleton<GlobalSystem>.Instance.metronome.OnTick += new Metronome.MetronomeEvent(OnBeat);
            }
            
            RegisterController();
        }

        void OnDisable()
        {
            if ((Singleton<GlobalSystem>.Instance != null) && (Singleton<GlobalSystem>.Instance.metronome != null))
            {
                Singleton<GlobalSystem>.Instance.metronome.OnMeasure -= new Metronome.MetronomeEvent(OnMeasure);
                Singleton<GlobalSystem>.Instance.metronome.OnTick -= new Metronome.MetronomeEvent(OnBeat);
            }

            // The tap-strike event is static, so it must be removed here, or it would keep calling
            // this object after it is disabled or destroyed.
            UnRegisterController();
        }
        
        void RegisterController()
        {
            DanceController.OnTapStrikesChanged += OnTapStrikesChanged;
        }

        void UnRegisterController()
        {
            DanceController.OnTapStrikesChanged -= OnTapStrikesChanged;
        }

        private void OnTapStrikesChanged(int numStrikes)
        {
            // Shows the first numStrikes marks and hides the rest; for example, two strikes on
            // three marks shows marks 0 and 1.
            for (int i = 0; i < beatMarks.Length; ++i)
            {                
                beatMarks[i].gameObject.SetActive(i < numStrikes);
            }
        }

        // derived classes
        protected virtual void OnBeat(Metronome metronome)
        {
            if (beatDots != null && beatDots.Length > 0)
            {
                // Each tick punches the next dot in order and wraps to the first after the last.
                beatDots[current++].transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.3f, 0, 0);
                if (current == size)
                {
                    current = 0;
                }
            }
        }
        protected virtual void OnMeasure(Metronome metronome)
        {
        }

        // Derived should override
        protected virtual void OnTap(GestureArgs g)
        {
        }
    }
}
