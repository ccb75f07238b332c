/*
 * Holds a dancer's score and combo-multiplier labels. On every enable the texts reset and the
 * score, multiplier and update label are hidden. A combo decrement flashes the multiplier red and
 * shows the amount lost.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDanceInfo : MonoBehaviour
{
    public Text score;
    public GameObject multiplier;
    public Text multiplierValue;
    public Text updateValue;

	private void Awake()
	{
        updateValue.gameObject.SetActive(false);
    }

	void OnEnable()
    {
        // Static event, so this label reacts to a decrement from any character.
        Character.OnComboDecrement += OnComboDecrement;

        score.text = string.Empty;
        multiplierValue.text = "1";
        multiplier.gameObject.SetActive(false);
        score.gameObject.SetActive(false);
        updateValue.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        Character.OnComboDecrement -= OnComboDecrement;

        score.text = string.Empty;
        multiplierValue.text = "1";
    }

    void OnComboDecrement(float value)
    {
        // Ten yoyo legs of 0.1 s each, an even count, so the text ends on its starting colour.
        multiplierValue.DOColor(Color.red, .1f).SetEase(Ease.Linear).SetLoops(10, LoopType.Yoyo);
        // A decrement of 2 shows as "-2".
        updateValue.text = "-" + value;
        updateValue.gameObject.SetActive(true);
    }
}
