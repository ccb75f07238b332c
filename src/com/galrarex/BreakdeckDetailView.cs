/*
 * Shows one card from a linked list of card states and lets the player step to the cards on either
 * side. Configure stores the list node and binds it. If Start has not run yet, binding waits one
 * frame. Bind picks the move-card or the recruitment-card view by the state's runtime type, shows
 * or hides the controls helper, and raises OnSelectionChanged. Gamepad shoulder, direction and
 * stick inputs step through the list and slide the new card in. A cancel input or cancel event
 * calls the close callback and disables the component, which unsubscribes from gamepad input.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.galrarex
{
public class BreakdeckDetailView : UIBehaviour, ICancelHandler
{
    [UnityNotNull]
    public CharacterMoveCardReverseView moveCard;

    [UnityNotNull]
    public CharacterRecruitmentCardReverseView recruitmentCard;

    [UnityNotNull]
    public ControlsHelperVisual controlsHelper;

    public UICapturePooled capture;

    /// <summary>
    /// Starts as a no-op so callers only assign what they need.
    /// </summary>
    public System.Action _onClose = () => { };

    /// <summary>
    /// Starts as a no-op so Bind can raise it without a null check.
    /// </summary>
    public System.Action<BaseCharacterCardState> OnSelectionChanged = (_) => { };

    private LinkedListNode<BaseCharacterCardState> modelNode;
    /// <summary>
    /// Only valid after Configure has set modelNode.
    /// </summary>
    public BaseCharacterCardState CurrentModel { get { return modelNode.Value; } }

    private UIBehaviour currentCardView;

    private Vector3 initialPosition;

    /// <summary>
    /// Set at the end of Start and checked by Configure to decide between binding now and
    /// deferring.
    /// </summary>
    private bool ready;

    protected override void Start()
    {
        moveCard.gameObject.SetActive(false);
        recruitmentCard.gameObject.SetActive(false);
        controlsHelper.gameObject.SetActive(false);

        // Taken before any animation moves the card, so each step jitters around the same base
        // position.
        initialPosition = recruitmentCard.transform.localPosition;
        Instantiate(recruitmentCard.GetComponent<RectTransform>());
        base.Start();
        ready = true;
    }

    protected override void OnEnable()
    {
        Debug.Log("enable");
        gameObject.SetActive(true);
        // Balanced by the removal in OnDisable, so input reaches this view only while it is
        // enabled.
        GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
        base.OnEnable();
    }

    void OnGamepadButtonPressed(PressedButton pressedButton, int cid)
    {
        // There is no return after closing, so the switch below still runs for the same button.
        if(GameData.Get.IsCancel(pressedButton))
        {
            Close ();
        }

        switch(pressedButton)
        {
            case PressedButton.L:
            case PressedButton.ZL:
            case PressedButton.Left:
            case PressedButton.StickLLeft:
            case PressedButton.StickRLeft:
            OnMovePrevious();
            break;

            case PressedButton.R:
            case PressedButton.ZR:
            case PressedButton.Right:
            case PressedButton.StickLRight:
            case PressedButton.StickRRight:
            OnMoveNext();
            break;
        }
    }

    protected override void OnDisable()
    {
        GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
        gameObject.SetActive(false);
        base.OnDisable();
    }

    public void Configure(LinkedListNode<BaseCharacterCardState> node)
    {
        modelNode = node;

        var canvasGroup = controlsHelper.GetComponent<CanvasGroup>();

        // Stops a pending helper fade from AnimateMoveCard so the helper is fully visible at once.
        canvasGroup.DOKill();
        canvasGroup.alpha = 1;

        if (ready)
        {
            Bind();
        }

        else
        {
            Debug.LogFormat("Binding delayed");
            // With a delay of 0, Bind runs on a later frame, after Start has made the views ready.
            Invoke("Bind", 0);
        }
    }

    private void Bind()
    {
        Bind(modelNode.Value);
    }

    private void Bind(BaseCharacterCardState model)
    {
        if (model is CharacterMoveCardState)
        {
            moveCard.gameObject.SetActive(true);
            recruitmentCard.gameObject.SetActive(false);
            moveCard.Bind((CharacterMoveCardState)model);
            // Only move cards show the controls helper; it is bound to the same move state.
            controlsHelper.Bind((CharacterMoveCardState)model);
            controlsHelper.gameObject.SetActive(true);
            currentCardView = moveCard;
        }
        else if (model is CharacterRecruitmentCardState)
        {
            moveCard.gameObject.SetActive(false);
            recruitmentCard.gameObject.SetActive(true);
            recruitmentCard.Bind((CharacterRecruitmentCardState)model);
            controlsHelper.gameObject.SetActive(false);
            currentCardView = recruitmentCard;
        }
        else
        {
            Debug.LogError("Unexpected model in BreakdeckDetailView::Bind()");
            // The view closes on an unknown state type, but OnSelectionChanged below is still
            // raised with it.
            Close();
        }

        OnSelectionChanged(CurrentModel);
    }

    public void Close()
    {
        if (_onClose != null)
        {
            _onClose();
        }

        // Disabling triggers OnDisable, which unsubscribes from gamepad input and deactivates the
        // object.
        enabled = false;
    }

    private void OnMoveNext()
    {
        // The list does not wrap: at either end the input is ignored.
        if (modelNode == null || modelNode.Next == null)
        {
            return;
        }

        modelNode = modelNode.Next;
        Bind(modelNode.Value);
        AnimateMoveCard(1);
    }

    private void OnMovePrevious()
    {
        if (modelNode == null || modelNode.Previous == null)
        {
            return;
        }

        modelNode = modelNode.Previous;
        Bind(modelNode.Value);
        AnimateMoveCard(-1);
    }

    private void AnimateMoveCard(int direction)
    {
        if (capture)
        {
            // Completes any running tween on the card view so its transform settles before it is
            // copied.
            currentCardView.transform.DOKill(true);

            var clone = capture.CreateImageHolder("Captured Image");
            clone.transform.SetParent(transform, false);
            clone.GetComponent<RectTransform>().CopyFrom(currentCardView.GetComponent<RectTransform>());
            // The clone stays hidden until the async capture supplies its texture.
            clone.enabled = false;

            // The clone waits 0.8s, fades over 0.2s, and is then destroyed and the pooled capture
            // recycled.
            clone.DOFade(0, 0.2f).SetDelay(0.8f).OnComplete(() =>
            {
                clone.gameObject.SetActive(false);
                DestroyImmediate(clone.gameObject);
                capture.RecyclePooled();
            });

            capture.CapturePooledAsync(currentCardView, capturedTexture =>
            {
                var image = clone.GetComponent<RawImage>();
                image.enabled = true;
                image.texture = capturedTexture;
                image.SetNativeSize();
            });
        }

        currentCardView.transform.SetAsLastSibling();
        // Adds up to 20 units of random offset and a tilt of up to 3 degrees either way.
        currentCardView.transform.localPosition = initialPosition + UnityEngine.Random.insideUnitSphere * 20;
        currentCardView.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-3f, 3f), Vector3.forward);
        // From(true) is relative, so the card starts 250 units to the side given by direction and
        // eases back to its jittered position; next (1) enters from the right and previous (-1)
        // from the left.
        currentCardView.transform.DOLocalMoveX(250 * direction, 0.4f).From(true).SetEase(Ease.OutExpo);

        var canvasGroup = controlsHelper.GetComponent<CanvasGroup>();

        canvasGroup.DOKill();
        // The helper goes transparent at once and fades back in after 0.7s, only while a move card
        // has it active.
        canvasGroup.alpha = 0;

        if (controlsHelper.gameObject.activeSelf)
        {
            canvasGroup.DOFade(1, 0.3f).SetDelay(0.7f);
        }
    }

    public void OnCancel(BaseEventData eventData)
    {
        Close ();
    }
}
}
