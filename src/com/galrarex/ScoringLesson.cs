/*
 * A lesson that, when enabled with a character, finds a Dance object in the scene, binds its
 * player-one score display to that character and shows it.
 */
using UnityEngine;

namespace com.galrarex
{
    public class ScoringLesson : Lesson
    {
        protected override void OnEnable()
        {
            base.OnEnable();

            if(character)
            {
                Dance d = FindObjectOfType<Dance>();
                if(d)
                {
                    d.scoreDisplay.PlayerOneScore.Initialize(character);
                    d.scoreDisplay.gameObject.SetActive(true);
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

        }
    }
}
