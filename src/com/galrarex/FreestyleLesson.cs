/*
 * Hides the text object once dismisalDelay passes after enabling, without running the base
 * OnEnable.
 */
using UnityEngine;

namespace com.galrarex {
    public class FreestyleLesson : Lesson {

        public GameObject text;
        protected override void OnEnable() {
            Waiters.Wait(dismisalDelay, gameObject).Then(()=> {
                text.SetActive(false);
            });
        }
    }
}
