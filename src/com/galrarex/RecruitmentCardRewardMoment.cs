/*
 * A results panel for recruitment card rewards. SetRewards must run first: it notes the indices of
 * the new cards and treats any CharacterRecruitedReward as full recruitment. It then builds a
 * hidden view for every recruitment card of that character in its placeholder. OnEnable starts
 * Animate, which waits two frames for layout, then fades in the new cards with staggered delays.
 * On full recruitment, Animate also reveals the silhouettes and the name and processes FULL_CREW.
 * MoveNext jumps to that end state and returns false once the moment is complete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

namespace com.galrarex {
  public class RecruitmentCardRewardMoment : ResultsPanel {
    [UnityNotNull]
    public CharacterRecruitmentCardView prefabRecruitmentCard;

    [UnityNotNull]
    public TMPro.TextMeshProUGUI title;
    [UnityNotNull]
    public TMPro.TextMeshProUGUI characterNameLabel;
    public RectTransform[] cardPositionPlaceholders;

    private CharacterId characterId = CharacterId.NONE;
    /// <summary>
    /// These values are cardIndex values, used directly as indices into cardViews.
    /// </summary>
    private IEnumerable<int> newlyAddedPositions;
    private List<CharacterRecruitmentCardView> cardViews;
    private IEnumerator momentAnimation;
    private bool animationComplete;
    private bool isCompleteRecruitment;
    private int cardsRewarded;

    void OnEnable() {
      // The coroutine is kept so that MoveNext can stop it.
      StartCoroutine(momentAnimation = Animate());
      var locParams = title.gameObject.AddOrGetComponent<LocalizationParamsManager>();
      locParams.SetParameterValue("COUNT", cardsRewarded.ToString(), true);
    }

    public bool MoveNext() {
      // Once the moment is complete this returns false, so the caller can move on.
      if (animationComplete) return false;
      // DOKill(true) completes each running tween, so values jump to their end states before the
      // final colours are forced.
      StopCoroutine(momentAnimation);
      animationComplete = true;
      cardViews.Each(c => {
        c.recruitCharacterSprite.DOKill(true);
        c.recruitBg.DOKill(true);
        var group = c.GetComponent<CanvasGroup>();
        group.DOKill(true);
        group.alpha = 1;
        if (isCompleteRecruitment) {
          c.recruitCharacterSprite.color = Color.white;
          var bgColor = c.recruitBg.color;
          bgColor.a = 0;
          c.recruitBg.color = bgColor;
        }
      });
      characterNameLabel.gameObject.SetActive(true);
      if (isCompleteRecruitment) {
        GameState.Get.ProcessAchievement(AchievementId.FULL_CREW);
      }

      return true;
    }

    IEnumerator Animate() {
      animationComplete = false;
     

      // Fade in cards
      yield return new WaitForEndOfFrame(); // Wait for layout to update
      foreach(CharacterRecruitmentCardView c in cardViews) {
        c.recruitCharacterSprite.SetLayoutDirty();
      }
      yield return new WaitForEndOfFrame(); // Wait for layout to apply

      foreach (CharacterRecruitmentCardView c in cardViews) {
        // Every card becomes visible here. The new ones are then faded up from alpha 0 by the
        // From() tweens below.
        c.GetComponent<CanvasGroup>().alpha = 1;
      }

      // The delays add up. With three new cards, the fades start at 0.75, 1.0 and 1.25 s.
      // lastDelay then becomes 2.0 after the extra 0.75, and a full recruitment waits that long.
      float lastDelay = .5f;
      newlyAddedPositions.Each(index => {
        var card = cardViews[index];
        card
            .gameObject
            .AddOrGetComponent<CanvasGroup>()
            .DOFade(0, 1)
            .SetDelay(lastDelay += .25f)
            .From();
      });
      lastDelay += 0.75f;
      // The sound name ends with the enum name of characterId.
      AudioManager.Get.PlaySoundEffect("FK_SFX_SELECT_" + characterId);
      
        // For a partial recruitment the moment counts as complete immediately, even while the
        // fades still run. A later MoveNext then returns false without finishing the fades.
        if (!isCompleteRecruitment) {
            animationComplete = true;
        }
        else {
          yield return new WaitForSeconds(lastDelay);
          cardViews.Each(c => {
             c.recruitCharacterSprite.DOColor(Color.white,2f);
             c.recruitBg.DOFade(0,1f);
          });
          AudioManager.Get.PlaySoundEffect("FK_SFX_RECRUIT_MOMENT_FLOURISH");

          yield return new WaitForSeconds(1f);

          characterNameLabel.gameObject.SetActive(true);

          GameState.Get.ProcessAchievement(AchievementId.FULL_CREW);

          yield return new WaitForSeconds(.5f);

          animationComplete = true;
        }
    }

    public void SetRewards(List<Reward> rewards) {
      var newCards = rewards
        .Where(r => r is CharacterRecruitmentCardReward)
        .Cast<CharacterRecruitmentCardReward>()
        .ToList();

      // Any CharacterRecruitedReward in the list switches the panel to the full recruitment title
      // and flourish.
      isCompleteRecruitment = rewards.Any(r => r is CharacterRecruitedReward);

      cardsRewarded = newCards.Count;

      title.GetComponent<Localize>().SetTerm(
          isCompleteRecruitment
              ? "Results/CHARACTER_UNLOCKED"
              : "Results/RECRUIT_CARD_REWARD");

      newlyAddedPositions = newCards
        .Select(r => r.cardIndex)
        .ToList();

      // First throws InvalidOperationException when there is no recruitment card reward. The
      // character is taken from the first reward only.
      var first = newCards.First();

      characterId = first.character;

      characterNameLabel.text = GameData.Get
        .GetCharacterConfig(characterId).name;

      cardViews = new List<CharacterRecruitmentCardView>();
      var allCards = GameState.Get.GetRecruitmentCardsForCharacter(
          characterId,
          onlyAwarded: false);

      foreach(var state in allCards) {
        // indexInGroup picks the placeholder, so the placeholder array must cover every index in
        // the group.
        var placeholderIndex = state.indexInGroup;
        var instance = prefabRecruitmentCard.CreateInstanceFor(
            state,
            cardPositionPlaceholders[placeholderIndex]);

        var view = instance.GetComponent<CharacterRecruitmentCardView>();

        // On full recruitment every silhouette starts half-transparent black, so that Animate or
        // MoveNext can turn it white.
        if (isCompleteRecruitment)
          view.recruitCharacterSprite.color = new Color(0,0,0,0.5f);

        view.recruitCharacterLabel.gameObject.SetActive(false);

        var canvasGroup = view.GetComponent<CanvasGroup>();
        // The cards stay invisible until Animate sets their alpha after the layout frames.
        canvasGroup.alpha = 0;

        cardViews.Add(view);
      }
    }
  }
}
