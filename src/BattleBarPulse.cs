/*
 * Slides this object sideways and sets the alpha of two images; BattleBar calls SetAlpha and then
 * Pulse.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class BattleBarPulse : MonoBehaviour
{
    public Image left;
    public Image right;

    /// <summary>
    /// Kills any running tween, then moves from x 150·direction to −150·direction over 0.3 s.
    /// </summary>
    public void Pulse(float direction) {
        transform.DOKill();
        transform.localPosition = new Vector3(150 * direction, 0, 0);
        transform.DOLocalMoveX(-150*direction, 0.3f).SetEase(Ease.InQuad);

    } 

    public void SetAlpha(float a)
    {
        left.color = new Color(left.color.r, left.color.g, left.color.b, a);
        right.color = new Color(right.color.r, right.color.g, right.color.b, a);
    }
}
