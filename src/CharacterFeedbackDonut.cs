/*
 * Plays a ring-shaped feedback effect timed to the metronome. PlayIntro turns on the four
 * animation components and plays the outer circle's appear animation. PlaySizzle then picks a
 * sizzle sound by how many beats the transition lasts and starts PlayAnims. PlayAnims grows the
 * inner circle over that time, plays a ding, both explode animations and a random set of puffs,
 * and then disables the animations. The playingSizzle flag blocks another sizzle until PlayIntro
 * clears it.
 */
using com.galrarex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterFeedbackDonut : MonoBehaviour {

    /// <summary>
    /// Each sizzle array holds the sound variants for one beat count, and one variant is picked at
    /// random. PlaySizzle chooses the array from the rounded number of beats.
    /// </summary>
    string[] sizzleSfx1 = { "FK_GAME_SIZZLE_1BEAT_1", "FK_GAME_SIZZLE_1BEAT_2", "FK_GAME_SIZZLE_1BEAT_3", "FK_GAME_SIZZLE_1BEAT_4"};
    string[] sizzleSfx2 = { "FK_GAME_SIZZLE_2BEAT_1", "FK_GAME_SIZZLE_2BEAT_2", "FK_GAME_SIZZLE_2BEAT_3", "FK_GAME_SIZZLE_2BEAT_4" };
    string[] sizzleSfx3 = { "FK_GAME_SIZZLE_3BEAT_1", "FK_GAME_SIZZLE_3BEAT_2", "FK_GAME_SIZZLE_3BEAT_3", "FK_GAME_SIZZLE_3BEAT_4" };
    string[] sizzleSfx4 = { "FK_GAME_SIZZLE_4BEAT_1", "FK_GAME_SIZZLE_4BEAT_2", "FK_GAME_SIZZLE_4BEAT_3", "FK_GAME_SIZZLE_4BEAT_4" };
    string[] dingSfx = { "FK_GAME_DING_NEW_1", "FK_GAME_DING_NEW_2", "FK_GAME_DING_NEW_3" };

    public OuterCircleAppearAnim outerCircleAppear;
    public InnerCircleExpandAnim innerCircleExpand;
    public OuterCircleExplodeAnim outerCircleExplode;
    public OuterCircleExplodeAnim innerCircleExplode;
    public GameObject[] puffs;
    public int puffCount = 3;

    float clickTime = 0.15f;
    /// <summary>
    /// PlaySizzle overwrites this value, and PlayAnims reads it afterwards for both the expand
    /// duration and its wait.
    /// </summary>
    float sizzleTime = 0.5f;
    float dingTime = 0.15f;

    /// <summary>
    /// Only PlaySizzle sets this flag and only PlayIntro clears it, so a second sizzle plays only
    /// after another intro.
    /// </summary>
    bool playingSizzle = false;

    void OnEnable()
    {
        DisableAnims();
        for (int i = 0; i < puffs.Length; i++)
        {
            puffs[i].gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Pressing P runs the intro and a half-second sizzle back to back.
        if (Input.GetKeyDown(KeyCode.P))
        {
            PlayIntro();
            PlaySizzle(0.5f);
        }
    }

    public void Reset()
    {
        StopAllCoroutines();
        DisableAnims();
    }

    public void PlayIntro()
    {
        EnableAnims();
        // Stopping coroutines cancels a running PlayAnims, so its final DisableAnims cannot hide
        // the new intro partway through.
        StopAllCoroutines();
        playingSizzle = false;
        outerCircleAppear.Play(clickTime);
    }

    public void PlaySizzle(float transitionTime)
    {
        if (!playingSizzle)
        {
            playingSizzle = true;
            sizzleTime = transitionTime;
            // The beat count is the transition time divided by the seconds per beat, rounded. For
            // example, 0.5 s at 0.25 s per beat gives 2, and 0.6 s gives 2.4, which rounds to 2.
            // Counts outside 1 to 4 only log a warning, and the animation still runs without a
            // sizzle sound.
            int beats = Mathf.RoundToInt(sizzleTime / Singleton<GlobalSystem>.Instance.metronome.TimePerBeat);
            switch (beats)
            {
                case 1:
                    AudioManager.Get.PlaySoundEffect(sizzleSfx1[Random.Range(0, sizzleSfx1.Length)]);
                    break;
                case 2:
                    AudioManager.Get.PlaySoundEffect(sizzleSfx2[Random.Range(0, sizzleSfx2.Length)]);
                    break;
                case 3:
                    AudioManager.Get.PlaySoundEffect(sizzleSfx3[Random.Range(0, sizzleSfx3.Length)]);
                    break;
                case 4:
                    AudioManager.Get.PlaySoundEffect(sizzleSfx4[Random.Range(0, sizzleSfx4.Length)]);
                    break;
                default:
                    Debug.LogWarning("Couldn't find sizzle sound for " + beats + " beats");
                    break;
            }
            StartCoroutine(PlayAnims());
        }
    }

    IEnumerator PlayAnims()
    {
        innerCircleExpand.Play(sizzleTime, Vector3.one);
        yield return new WaitForSeconds(sizzleTime);

        AudioManager.Get.PlaySoundEffect(dingSfx[Random.Range(0, dingSfx.Length)]);
        outerCircleExplode.Play(dingTime);
        innerCircleExplode.Play(dingTime);
        
        System.Random rnd = new System.Random();
        // This shuffles the puff indices by sorting them on random keys. The first puffCount of
        // them are then shown.
        var randomIndices = Enumerable.Range(0, puffs.Length).OrderBy(item => rnd.Next()).ToList();

        // If there are fewer puffs than puffCount, no puff is shown at all.
        if (puffs.Length >= puffCount) {
            for (int i = 0; i < puffCount; i++) {
                puffs[randomIndices[i]].gameObject.SetActive(true);
            }
        }

        yield return new WaitForSeconds(dingTime);
        // The puffs stay active here, because only OnEnable turns them off.
        DisableAnims();
    }

    private void EnableAnims()
    {
        outerCircleAppear.enabled = true;
        innerCircleExpand.enabled = true;
        outerCircleExplode.enabled = true;
        innerCircleExplode.enabled = true;
    }

    private void DisableAnims()
    {
        // Only the appear and expand animations are hidden. The two explode animations are just
        // disabled.
        outerCircleAppear.Hide();
        innerCircleExpand.Hide();
        outerCircleAppear.enabled = false;
        innerCircleExpand.enabled = false;
        outerCircleExplode.enabled = false;
        innerCircleExplode.enabled = false;
    }
}
