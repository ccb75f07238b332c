/*
 * Shows a text message that pops in with a scale punch and then fades out over two seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Feedback : MonoBehaviour
{
    public Text message;

    private void Awake()
    {
        message.gameObject.SetActive(false);
    }

    public bool ShowMessage(string m)
    {
        // Returns false when asked for the text already set. This holds even after that text has
        // faded, until a different message is shown.
        if (m == message.text)
            return false;
        // Stopping earlier tweens and setting full opacity at once keeps a running fade from
        // hiding the new text.
        message.DOKill();
        message.text = m;
        message.gameObject.SetActive(true);
        message.DOFade(1, 0);
        StartCoroutine(AnimateMessage());
        return true;
    }

    /// <summary>
    /// Waits for the 0.25 s scale punch to finish before starting the fade.
    /// </summary>
    IEnumerator AnimateMessage()
    {
        yield return message.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1f), 0.25f,1,1).WaitForCompletion();
        message.DOFade(0, 2f);
    }

}
