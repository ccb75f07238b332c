/*
 * Builds and runs a horizontally scrolling card collection dialog. The coroutine started in Start
 * groups the card states from GameState by character and clones one grid page per character and
 * one card view per state. For each card it records the view, its Selectable and, for awarded
 * cards only, a place in a linked list. After the build it wires explicit gamepad navigation
 * across all pages, a pagination bar with character portraits and shoulder-button paging, then
 * fades in and focuses a starting card. Submitting an awarded card disables this view, opens the
 * detail view and moves the camera along Z, and the detail view's close event undoes this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace com.galrarex
{
    public class BreakdeckView : BaseDialog, ICancelHandler, ISubmitHandler
    {
        /// <summary>
        /// Seconds shared by the scroll tween, the camera Z move and the detail view fade, so all
        /// three finish together.
        /// </summary>
        private const float SCROLL_DURATION = 0.33f;
        /// <summary>
        /// Camera Z while browsing; opening the detail view tweens the camera to twice this value
        /// (-600) and closing returns it here.
        /// </summary>
        private const int CAMERA_DISTANCE = -300;

        [UnityNotNull]
        public CanvasGroup lowerCanvas;

        [UnityNotNull]
        public HorizontalLayoutGroup characterGridContainer;

        [UnityNotNull]
        public GridLayoutGroup prefabCharacterGrid;

        [UnityNotNull]
        public CharacterMoveCardView prefabMoveCard;

        [UnityNotNull]
        public CharacterRecruitmentCardView prefabRecruitmentCard;

        [Header("Page button color overrides")]
        public ColorBlock pageButtonColors = ColorBlock.defaultColorBlock;

        [UnityNotNull]
        public Pagination pagination;

        [UnityNotNull]
        public ScrollRect scroller;

        [UnityNotNull]
        public BreakdeckDetailView detailView;

        [UnityNotNull]
        public Image sharedCardShadow;

        [UnityNotNull]
        public Button lButton;

        [UnityNotNull]
        public Button rButton;

        [UnityNotNull]
        public Camera breakdeckCamera;

        /// <summary>
        /// Card states per character in the order GetOrderedBreakdeckCards returned them; one grid
        /// page is built per key, and ChooseInitialCardBasedOnRecentPlay takes a character's first
        /// card from here.
        /// </summary>
        private Dictionary<CharacterId, List<BaseCharacterCardState>> allCardStates;
        /// <summary>
        /// Maps each card state that produced a view to its cloned card object; states of any other
        /// subtype are never added.
        /// </summary>
        private Dictionary<BaseCharacterCardState, GameObject> viewMap;
        /// <summary>
        /// Every card Selectable across all pages, page by page in build order; these indices are
        /// what BuildExplicitFocusRing links together and what the focus helper is initialized
        /// with.
        /// </summary>
        private List<Selectable> orderedSelectables;
        /// <summary>
        /// Only awarded cards, in build order; OnSubmit hands the detail view a node from this
        /// list, so unawarded cards cannot be opened.
        /// </summary>
        private LinkedList<BaseCharacterCardState> cardsLinkedList;
        private List<GameObject> gridPages;
        /// <summary>
        /// Mode None cuts a card off from its neighbours; because BuildExplicitFocusRing only
        /// rewrites selectables in mode None, a card isolated with this gets its explicit links
        /// back on the next rebuild.
        /// </summary>
        private static readonly Navigation ISOLATED_FOCUS = new Navigation {mode = Navigation.Mode.None};
        private GamepadFocusHelper focusHelper;

        /// <summary>
        /// On mobile platforms the build yields at the end of a frame before the first page and
        /// after each page, spreading the work over several frames.
        /// </summary>
        private bool initializeFramerateLimited
        {
            get { return Application.isMobilePlatform; }
        }

        /// <summary>
        /// True once a sound has played, or must be suppressed, this frame; OnCardFocused plays the
        /// slide sound only while it is false, and LateUpdate clears it each frame once the build
        /// has finished.
        /// </summary>
        private bool playedSfxInThisFrame;
        /// <summary>
        /// Found by tag on the first submit and kept, so later opens of the detail view skip the
        /// search.
        /// </summary>
        private GameObject submitButton;
        /// <summary>
        /// Holds the running build coroutine until it is set to null just before the fade-in;
        /// LateUpdate treats non-null as still building.
        /// </summary>
        private IEnumerator initialization;

        #region event binding
        public void OnCancel(BaseEventData eventData)
        {
            OnCancel();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnSubmit();
        }
        #endregion

        #region initialization

        protected override void Start()
        {
            base.Start();
            // Storing the enumerator as the coroutine starts lets LateUpdate see the build as in
            // progress from the first frame.
            StartCoroutine(initialization = InitializeCoroutine());
        }

        private IEnumerator InitializeCoroutine()
        {
            Debug.Log("BreakdeckView::Initialize");

            // Hidden while the build runs; it fades in over 0.6 seconds at the end.
            lowerCanvas.alpha = 0f;

            //we don't want to play a sfx for all the cards that are focused as we build the UI
            playedSfxInThisFrame = true;

            //since initialization is so CPU intensive, let's get some context to buffer the frame time to
            //keep the render animation and audio playback alive despite freezing
            var lastFrameTime = DateTime.Now.Ticks;
            // Tick count at build start, used to log the build time in seconds.
            var buildBeginTime = DateTime.Now.Ticks;

            //make sure any model views in the scene are not active
            prefabMoveCard.gameObject.SetActive(false);
            prefabRecruitmentCard.gameObject.SetActive(false);
            prefabCharacterGrid.gameObject.SetActive(false);
            detailView.gameObject.SetActive(false);
            sharedCardShadow.gameObject.SetActive(false);

            // These detail view events restore this view on close and re-focus the matching card
            // when the detail view's selection changes.
            detailView._onClose += DetailViewOnClose;
            detailView.OnSelectionChanged += DetailViewOnSelectionChanged;

            //clear the focus on the main canvas... it's about to become the subject of much editing
            EventSystem.current.SetSelectedGameObject(null);

            //organize the cards into a nice group
            allCardStates = GameState.Get
                .GetOrderedBreakdeckCards()
                .GroupBy(card => card.characterId)
                .ToDictionary(x => x.Key, x => x.ToList());
            cardsLinkedList = new LinkedList<BaseCharacterCardState>();

            gridPages = new List<GameObject>();
            viewMap = new Dictionary<BaseCharacterCardState, GameObject>();
            orderedSelectables = new List<Selectable>();
            var pageIcons = new List<Sprite>();

            if (initializeFramerateLimited)
            {
                yield return new WaitForEndOfFrame();
            }

            //for each mover, generate a card for their moves and a card for their recruitment
            foreach (var group in allCardStates)
            {
                // One grid page per character, cloned from the inactive template under the
                // horizontal container, so pages sit side by side and a gridPages index equals the
                // pagination page index.
                var grid = Instantiate(prefabCharacterGrid.gameObject, characterGridContainer.transform, false);
                grid.name = string.Format("Character Grid ({0})", group.Key);
                grid.SetActive(true);
                gridPages.Add(grid);

                foreach (var c in group.Value)
                {
                    //fork the bindable view paths for card models based on their subtypes
                    GameObject cardGameObject = null;
                    // Each card state uses the view template for its subtype; any other subtype
                    // yields no object.
                    if (c is CharacterMoveCardState)
                    {
                        cardGameObject = prefabMoveCard.CreateInstanceFor((CharacterMoveCardState) c, grid.transform);
                    }
                    else if (c is CharacterRecruitmentCardState)
                    {
                        cardGameObject = prefabRecruitmentCard.CreateInstanceFor((CharacterRecruitmentCardState) c, grid.transform);
                    }

                    // A state with no view is left out of viewMap, the selectable list and the
                    // awarded list alike.
                    if (!cardGameObject)
                    {
                        continue;
                    }

                    // Locked cards still get a view and can take focus, but only awarded ones join
                    // the list the detail view receives.
                    if (c.awarded)
                    {
                        cardsLinkedList.AddLast(c);
                    }

                    viewMap[c] = cardGameObject;

                    //since we're building explicit focus rings, let's throw the selectables we create into a superset collection
                    var selectable = cardGameObject.GetComponent<Selectable>();
                    // Adding in creation order keeps this list in each page's child order, which
                    // BuildExplicitFocusRing treats as columns of two cards.
                    orderedSelectables.Add(selectable);
                    UIUtils.AddSelectEventListenerGroup(selectable, OnCardFocusChanged);
                }

                var characterConfig = GameData.Get.GetCharacterConfig(group.Key);
                // pageIcons stays parallel to gridPages: one portrait per character, in the same
                // order, later applied to page button i.
                pageIcons.Add(characterConfig.portraitSprite);

                if (initializeFramerateLimited)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // Links are built once over the whole flat list, so moving right from the last column
            // of one page reaches the first column of the next.
            BuildExplicitFocusRing(orderedSelectables, false);

            focusHelper = GamepadFocusHelper.AddTo(this);
            focusHelper.Initialize(orderedSelectables);
            // The restore target is computed from the current scroll position, so focus returns to
            // a card near the middle of the viewport.
            focusHelper.RestoreFocusTo = ChooseCardCenteredInView;

            // The Pagination component on this object replaces whatever the field was given in the
            // inspector.
            pagination = GetComponent<Pagination>();
            pagination.OnPageSelected += pageIndex =>
            {
                // Choosing a page focuses that page's first card and scrolls it to the left
                // margin.
                var newCard = gridPages[pageIndex].transform.GetComponentInChildren<Selectable>();
                newCard.Select();
                ScrollToCard(newCard.gameObject, true);
            };

            pagination.OnPageButtonSelectedChanged += (button, selected) =>
            {
                button.image.color = selected ? pageButtonColors.highlightedColor : pageButtonColors.normalColor;
                if (selected)
                {
                    // Completing any running tween before punching keeps repeated selections from
                    // stacking scale changes.
                    button.transform.DOKill(true);
                    button.transform.DOPunchScale(Vector3.one * 0.15f, 0.3f, 10, 1f);
                }
            };

            var pageButtons = pagination.Initialize(gridPages.Count);
            // Each page button shows the portrait of the character whose page it opens.
            pageButtons.Each((button, i) => button.image.sprite = pageIcons[i]);

            lButton.onClick.AddListener(() =>
            {
                // Setting the flag keeps the card focus that follows the page change from also
                // playing the single-card slide sound in this frame.
                playedSfxInThisFrame = true;
                AudioManager.Get.PlaySoundEffect("FK_SFX_BREAKDECK_PAGE_SLIDE_LEFT");
                pagination.PreviousPage();  
            });

            rButton.onClick.AddListener(() =>
            {
                AudioManager.Get.PlaySoundEffect("FK_SFX_BREAKDECK_PAGE_SLIDE_RIGHT");
                playedSfxInThisFrame = true;
                pagination.NextPage();
            });

            // Ticks are 100 ns, so for example 15,000,000 elapsed ticks are logged as 1.5 seconds.
            var buildDuration = (DateTime.Now.Ticks - buildBeginTime) / (float) TimeSpan.TicksPerSecond;
            Debug.LogFormat("<color='red'>Breakdeck build complete in {0} seconds</color>", buildDuration);

            // One more frame lets the layout groups place the pages and cards before ScrollToCard
            // reads their anchored positions.
            yield return  new WaitForEndOfFrame();
            
            // From here LateUpdate starts clearing the sound flag, but the Select below runs while
            // the flag is still set, so the first focus is silent.
            initialization = null;
            lowerCanvas.DOFade(1, 0.6f);
            // Null when no card can be found, in which case nothing is focused or scrolled.
            var firstCard = ChooseInitialCardBasedOnRecentPlay();
            if (firstCard)
            {
                firstCard.Select();
                ScrollToCard(firstCard.gameObject, true);
            }
        }

        #endregion

        #region lateinit

        private void LateUpdate()
        {
            // While the build runs the flag stays set, so the many focus events raised during the
            // build play no sound.
            if (initialization == null)
            {
                playedSfxInThisFrame = false;
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Gives each selectable explicit up, down, left and right targets, treating the list as
        /// columns of two cards: one index on is down, two on is right.
        /// </summary>
        private void BuildExplicitFocusRing(List<Selectable> items, bool looping = false)
        {
            var l = items.Count;

            if (looping)
            {
                for (var i = 0; i < l; i ++)
                {
                    var s = items[i];

                    if (s.navigation.mode != Navigation.Mode.None)
                    {
                        continue;
                    }
                    
                    s.navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnDown = items[(i + 1) % l],
                        selectOnRight = items[(i + 2) % l],
                        selectOnUp = items[(i - 1).PositiveMod(l)],
                        selectOnLeft = items[(i - 2).PositiveMod(l)]
                    };
                }
            }
            else
            {
                for (var i = 0; i < l; i ++)
                {
                    var s = items[i];

                    // Only selectables in mode None are rewritten, which is how cards isolated by
                    // DetailViewOnSelectionChanged get their links back.
                    if (s.navigation.mode != Navigation.Mode.None)
                    {
                        continue;
                    }
                    
                    // Links clamp at the ends and keep row parity: right is min(l-2+i%2, i+2) and
                    // left is max(i%2, i-2). With l = 6, i = 3 goes right to 5 and left to 1,
                    // while i = 5 links right and down to itself and i = 0 links up to itself.
                    s.navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnDown = items[Mathf.Min(l - 1, i + 1)],
                        selectOnRight = items[Mathf.Min(l - 2 + i % 2, i + 2)],
                        selectOnUp = items[Mathf.Max(0, i - 1)],
                        selectOnLeft = items[Mathf.Max(i % 2, i - 2)]
                    };
                }
            }
        }

        #endregion

        #region event callbacks

        /// <summary>
        /// While the detail view is open, gamepad buttons do nothing here.
        /// </summary>
        protected override void OnGamepadButtonPressed(PressedButton btn, int player)
        {
            if (this.detailView.gameObject.activeSelf)
            {
                return;
            }

            // Shoulder buttons go through the page arrow buttons, so their click listeners play
            // the page sound and step the page.
            switch (btn)
            {
                case PressedButton.L:
                case PressedButton.ZL:
                    UIUtils.ExecuteSubmit(lButton);
                    break;
                case PressedButton.R:
                case PressedButton.ZR:
                    UIUtils.ExecuteSubmit(rButton);
                    break;
                default:
                    base.OnGamepadButtonPressed(btn, player);
                    break;
            }
        }

        /// <summary>
        /// Highlights or unhighlights the card using the one shared shadow image; only gaining
        /// focus scrolls the view and updates the page.
        /// </summary>
        private void OnCardFocusChanged(bool isFocused, UIBehaviour cardSelectable, BaseEventData evt)
        {
            var cardView = cardSelectable.GetComponent<BaseCardView>();
            if (cardView)
            {
                cardView.Highlight(isFocused, sharedCardShadow);
            }

            if (isFocused)
            {
                OnCardFocused(cardSelectable.gameObject);
            }
        }

        private void OnCardFocused(GameObject card)
        {
            if (!playedSfxInThisFrame)
            {
                AudioManager.Get.PlaySoundEffect("FK_SFX_BREAKDECK_1CARD_SLIDE");
                playedSfxInThisFrame = true;
            }

            ScrollToCard(card, false);
            // The page index is the position of the card's parent in gridPages, so each card must
            // be a direct child of its grid page.
            pagination.SetPage(gridPages.IndexOf(card.transform.parent.gameObject), false);
        }
        #endregion

        #region ui binding methods

        /// <summary>
        /// pos is the scroll distance from the left and the content moves the opposite way, hence
        /// the negation; non-instant moves ease out over SCROLL_DURATION.
        /// </summary>
        private void ScrollToPosition(float pos, bool instant = false)
        {
            if (instant)
            {
                scroller.content.anchoredPosition = new Vector2(-pos, 0);
            }
            else
            {
                scroller.content.DOAnchorPosX(-pos, SCROLL_DURATION).SetEase(Ease.OutExpo);
            }
        }

        private void ScrollToCard(GameObject cardView, bool forceLeftEdge = false)
        {
            // This calculates the x offset relative to native coordinate space of the scroll rect.
            // The scroll rect content element is the coordinate origin, with its center being +x and its right being -x.
            var cardRect = cardView.GetComponent<RectTransform>();
            var cardPos = cardRect.anchoredPosition.x;

            var curPageRect = cardView.transform.parent.GetComponent<RectTransform>();
            var curPagePos = curPageRect.anchoredPosition.x;

            // Card x within its page plus page x within the content gives the card's x within the
            // whole content.
            var globalCardPos = cardPos + curPagePos;

            // This calculates how much the canvas is currently scrolled relative to the current position
            // of the scroll rect content element
            var globalScrollPos = -scroller.content.anchoredPosition.x;

            //calculates how much content extends laterally beyond the default viewport
            var viewportWidth = scroller.viewport.rect.width;

            // The maximum scroll distance, which is the content width beyond one viewport, serves
            // as the clamp's upper bound.
            var contentWidth = scroller.content.rect.width;
            var remainingContentWidth = contentWidth - viewportWidth;

            //automatic tracking logic
            var globalCardPosInViewport = globalCardPos - globalScrollPos;
            // A quarter of the viewport is kept as a margin on each side; for example, a 1200-wide
            // viewport gives 300.
            var viewportRightThreshold = viewportWidth * 0.25f;

            // With viewport 1200, margin 300 and scroll 1000: a card at 1500 sits at 500 and
            // nothing moves; one at 1100 sits at 100 and scrolls to 800; one at 2000 sits at 1000
            // (> 900) and scrolls to 1100. forceLeftEdge always takes the left path, and every
            // call here animates.
            if (globalCardPosInViewport < viewportRightThreshold || forceLeftEdge)
            {
                //the card is crowding the left edge of the screen in its current focus position, let's move the desired leftward margin to its left
                ScrollToPosition(Mathf.Clamp(globalCardPos - viewportRightThreshold, 0.0f, remainingContentWidth));
            }
            else if (globalCardPosInViewport > viewportWidth - viewportRightThreshold)
            {
                //the card is crowding the right edge of the screen in its current focused position, let's move the desired leftward margin to its right
                ScrollToPosition(Mathf.Clamp(globalCardPos - viewportWidth + viewportRightThreshold, 0.0f, remainingContentWidth));
            }
        }

        /// <summary>
        /// Finds the card under the viewport centre by locating the page that contains the centre,
        /// then turning the offset into that page into a child index.
        /// </summary>
        private Selectable ChooseCardCenteredInView(Selectable lastfocused)
        {
            // This calculates the center of the canvas, using the current viewport width and current position of the breakdeck
            var halfWidth = scroller.viewport.rect.width / 2;
            var breakdeckPos = -scroller.content.anchoredPosition.x;
            // The viewport centre in content coordinates.
            var scrollIndex = breakdeckPos + halfWidth;

            // This calculates what index tile we're looking at, based on the scroller position and the left edge of the cards
            var i = 0;
            // Stops at the first page starting at or right of the centre, so the page before it
            // holds the centre; if none does, i ends at Count and the last page is used.
            for (; i < gridPages.Count; i++)
            {
                if (gridPages[i].GetComponent<RectTransform>().anchoredPosition.x >= scrollIndex)
                {
                    break;
                }
            }

            var page = gridPages[Math.Max(0, i - 1)];
            var pageRect = page.GetComponent<RectTransform>();
            var gridLayout = page.GetComponent<GridLayoutGroup>();

            var spacingBetweenPages = scrollIndex - pageRect.anchoredPosition.x;
            // Two cards per column, so columns are doubled: with cell 200, spacing 20 and an
            // offset of 550, 550 / 220 * 2 = 5, which rounds to child 5 before clamping to the
            // page's children.
            var cardIndex = spacingBetweenPages / (gridLayout.cellSize.x + gridLayout.spacing.x) * 2;
            var clampedCardIndex = Mathf.Clamp(Mathf.RoundToInt(cardIndex), 0, page.transform.childCount - 1);
            var selectedChild = page.transform.GetChild(clampedCardIndex);

            return selectedChild.GetComponent<Selectable>();
        }

        /// <summary>
        /// Prefers the first card of the character last played by the single player, then the first
        /// awarded card, and otherwise returns null with a warning.
        /// </summary>
        private Selectable ChooseInitialCardBasedOnRecentPlay()
        {
            var gs = GameState.Get;

            GameObject firstCard = null;
            var chid = CharacterId.NONE;
            if (gs.currentLevelPlayConfig != null)
            {
                chid = gs.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.SINGLE);
            }

            // NONE or any other undefined id goes straight to the awarded-card fallback.
            if (chid.IsDefined())
            {
                firstCard = viewMap[allCardStates[chid].FirstOrDefault()];
                Debug.LogFormat("Initial nav to last played character {0}", chid);
            }

            if (firstCard != null)
            {
                return firstCard.GetComponent<Selectable>();
            }
 
            // cardsLinkedList holds only awarded cards, so this is its first entry, or null when
            // nothing is awarded.
            var i = cardsLinkedList.FirstOrDefault(x => x.awarded);
            if (i != null)
            {
                firstCard = viewMap[i];
            }

            Debug.LogFormat("Initial nav to first unlocked card {0}", i);

            if (firstCard)
            {
                return firstCard.GetComponent<Selectable>();    
            }

            Debug.LogWarning("Couldn't find a single card to focus.");
            return null;
        }

        #endregion

        #region control events

        /// <summary>
        /// Cancel closes the detail view first if it is showing; only a later cancel closes the
        /// whole dialog.
        /// </summary>
        protected override void OnCancel()
        {
            if (detailView.gameObject.activeSelf)
            {
                detailView.Close();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Opens the detail view for the focused card, falling back to the focus helper's last
        /// focused card when the event system has nothing selected.
        /// </summary>
        protected override void OnSubmit()
        {
            //if there is no card currently browsed by the current active eventsystem or
            //any of its focus handling children, we are trapped
            var selectedCardView = UIUtils.GetSelectedComponent<BaseCardView>(EventSystem.current) ??
                focusHelper.GetLastFocusedComponent<BaseCardView>();

            if (null == selectedCardView)
            {
                return;
            }
            
            // Unawarded cards are not in cardsLinkedList, so they are turned away here before the
            // Find.
            if (!selectedCardView.baseModel.awarded)
            {
                return;
            }

            // The detail view gets the node rather than only the state, which places the card
            // within the list of awarded cards.
            var cardNode = cardsLinkedList.Find(selectedCardView.baseModel);
            submitButton = submitButton ?? GameObject.FindWithTag("SubmitButton");
            submitButton.SetActive(false);

            // Disabling this component also stops LateUpdate, so the sound flag is not cleared
            // while the detail view is open.
            enabled = focusHelper.enabled = false;
            detailView.enabled = true;
            detailView.gameObject.SetActive(true);
            detailView.Configure(cardNode);

            // The camera moves to z -600 while the detail view fades in from transparent over the
            // same duration.
            breakdeckCamera.transform.DOMoveZ(CAMERA_DISTANCE*2, SCROLL_DURATION);
            detailView.GetComponent<CanvasGroup>().alpha = 0;
            detailView.GetComponent<CanvasGroup>().DOFade(1, SCROLL_DURATION);

            AudioManager.Get.PlaySoundEffect("FK_SFX_BREAKDECK_CARD_ZOOM_IN");
        }

        /// <summary>
        /// Reverses OnSubmit: it re-enables this view and the focus helper, restores the submit
        /// button if one was found, returns the camera to -300 and rebuilds navigation.
        /// </summary>
        private void DetailViewOnClose()
        {
            enabled = true;
            focusHelper.enabled = true;
            if (submitButton)
            {
                submitButton.SetActive(true);
            }
            breakdeckCamera.transform.DOMoveZ(CAMERA_DISTANCE, SCROLL_DURATION);
            AudioManager.Get.PlaySoundEffect("FK_SFX_BREAKDECK_CARD_ZOOM_OUT");
            // Restores links for any cards that DetailViewOnSelectionChanged isolated while the
            // detail view was open.
            BuildExplicitFocusRing(orderedSelectables, false);
        }

        private void DetailViewOnSelectionChanged(BaseCharacterCardState cardModel)
        {
            //since we are using a mouse selection to indicate, it will be considered "selected" but not "focused" by Unity
            //Thusly, we must trick the event system into "reselecting" the card in order for the circle to update.
            playedSfxInThisFrame = false;
            // The flag was just cleared so this reselect can play the slide sound, since
            // LateUpdate does not clear it while this component is disabled for the detail view.
            var card = viewMap[cardModel].GetComponent<Selectable>();
            card.Select();

            //we must also isolate the card from its neighbors so as to make sure controller inputs don't
            //automatically select card neighbor by its neighbor despite the mouse selection
            card.navigation = ISOLATED_FOCUS;
        }
        #endregion
    }
}
