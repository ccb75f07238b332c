/*
 * Runs a short intro that picks which of two characters goes first. Each time the object is
 * enabled, it shows both portraits, picks a side at random and spins a vinyl graphic. It then
 * reveals the starter, raises the result event and hides itself.
 */
using System.Collections;
using com.galrarex;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterRandomizer : MonoBehaviour
{
    /// <summary>
    /// Carries true when player one starts. The empty default delegate lets it be invoked with no
    /// subscribers.
    /// </summary>
    public event System.Action<bool> OnStartingCharacterChosen = delegate { };

    public TextMeshProUGUI startingLabel;
    public Image playerIcon;
    public Image opponentIcon;
    public Transform vinyl;
    public Text playerLabel;
    public Text opponentLabel;

    /// <summary>
    /// Counted in half-turns of 180 degrees, so eight half-turns make four full spins.
    /// </summary>
    private int totalRotations = 8;
    private int stopOffset;
    private bool isPlayer;
    private string startingCharacterId;

    void OnEnable()
    {
        startingLabel.gameObject.SetActive(false);
        // Resetting the rotation here means the spin always starts from identity, so its final
        // orientation depends only on the stop offset.
        vinyl.localRotation = Quaternion.identity;
        CharacterId player1 = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.SINGLE);
        if (player1 == CharacterId.NONE)
        {
            player1 = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P1);
        }
        CharacterId player2 = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P2);
        CharacterConfig player1Config = GameData.Get.GetCharacterConfig(player1);
        // With no second player, the opponent comes from the current game state, and the name
        // labels are left unchanged.
        CharacterConfig player2Config = player2 == CharacterId.NONE ? GameState.Get.current.opponentCharacterConfig : GameData.Get.GetCharacterConfig(player2);
        if (player2 != CharacterId.NONE)
        {
            playerLabel.text = player1Config.name.ToUpper();
            opponentLabel.text = player2Config.name.ToUpper();
        }
        playerIcon.sprite = player1Config.portraitSprite;
        opponentIcon.sprite = player2Config.portraitSprite;

        string startingCharacter = string.Empty;
        // Random.Range with integer bounds excludes the upper bound, so this yields 0 or 1.
        int coinFlip = UnityEngine.Random.Range(0, 2);
        if (coinFlip == 0)
        {
            isPlayer = true;
            stopOffset = 1;
            startingCharacter = player1Config.name;
            startingCharacterId = player1Config.id.ToString();
        }
        else
        {
            isPlayer = false;
            stopOffset = 0;
            startingCharacter = player2Config.name;
            startingCharacterId = player2Config.id.ToString();
        }
        startingLabel.text = string.Format("{0}\n{1}", startingCharacter.ToUpper(), I2.Loc.LocalizationManager.GetTranslation("Loading/MULTIPLAYER_STARTS", true, 0, true, false, null, null).ToUpper());
        Spin();
    }

    public void Spin()
    {
        StartCoroutine(PlaySpin());
    }

    private IEnumerator PlaySpin()
    {
        yield return new WaitForSeconds(1f);
        AudioManager.Get.PlaySoundEffect("FK_SFX_A68_RECORDSPINBACK", 0f);
        // Player start: -180 × (8 + 1) = -1620 degrees, which ends half a turn round. Opponent
        // start: -1440 degrees, which ends upright.
        var rotation = -180f * (totalRotations + stopOffset);
        yield return vinyl.DOLocalRotate(new Vector3(0, 0, rotation), 2f, RotateMode.FastBeyond360).SetEase(Ease.InOutQuad).WaitForCompletion();
        startingLabel.gameObject.SetActive(true);
        AudioManager.Get.PlaySoundEffect("FK_SFX_SELECT_" + startingCharacterId, 0f);
        yield return new WaitForSeconds(2f);
        // The event is raised before hiding, so listeners run while this object is still active.
        OnStartingCharacterChosen(isPlayer);
        Hide();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
