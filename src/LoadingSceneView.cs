/*
 * Runs a loading-screen overlay. On Start it picks a random tip, tint colour and background, then
 * reveals the art, the loading text and the tip in a timed sequence. When GlobalSystem reports
 * that the scenes are loaded, it hides those elements, fades out the playlist and fades the
 * CanvasGroup to transparent.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class LoadingSceneView : MonoBehaviour
{
	public bool multiplayerScene;

	public GameObject art;
	public GameObject loadingText;
	public GameObject tip;
	public Image colorBg;
	public Image imgBg;

	public Graphic[] coloredImages;
	public Color[] colors;
	public Sprite[] backgrounds;

    private CanvasGroup group;

	/// <summary>
	/// The elements are hidden here so that the LoadingIntro coroutine started in Start can reveal
	/// them in order.
	/// </summary>
	private void OnEnable() {
		GlobalSystem.OnLoadScenesComplete += OnLoadingComplete;

        art.SetActive(false);
        loadingText.SetActive(false);
        if(tip) tip.SetActive(false);
	}

	private void OnDisable() {
		GlobalSystem.OnLoadScenesComplete -= OnLoadingComplete;
	}

	private void Start() {
        // This must be set before OnLoadingComplete runs, because the fade lambda writes
        // group.alpha.
        group = GetComponent<CanvasGroup>();
		// The int overload of Random.Range excludes its upper bound, so the key ends in 0 to 49,
		// for example "Tips_General/Tip_7".
		if(tip) tip.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.GetTranslation(string.Format("Tips_General/Tip_{0}", Random.Range(0, 50)));
		// With an empty colors array the tint falls back to black. The same colour goes to colorBg
		// and every entry in coloredImages.
		Color color = colors.Length > 0 ? colors[Random.Range(0, colors.Length)] : Color.black;
		if(colorBg) colorBg.color = color;
		if(coloredImages != null) {
			for(int i=0; i < coloredImages.Length; i++) {
				coloredImages[i].color = color;
			}
		}
		if(imgBg) imgBg.sprite = backgrounds[Random.Range(0, backgrounds.Length)];

		StartCoroutine(LoadingIntro());
	}

	private void OnDestroy() {
		StopAllCoroutines();
	}

	/// <summary>
	/// Measured from Start, the art appears at 0.25s, the text at 0.5s and the tip at 1.0s.
	/// </summary>
	private IEnumerator LoadingIntro() {
		yield return new WaitForSeconds(0.25f);
        art.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        loadingText.SetActive(true);
        if(tip) {
    		yield return new WaitForSeconds(0.5f);    
    		tip.SetActive(true);
        }
	}

	private void OnLoadingComplete() {
		Singleton<GlobalSystem>.Instance.audioManager.FadeoutPlaylist(1f);

		art.SetActive(false);
        loadingText.SetActive(false);
        if(tip) tip.SetActive(false);

		// Alpha is set to 1 - t, so the overlay is fully transparent when t reaches 1.
		Waiters.Interpolate(0.5f, (t) => { group.alpha = 1f- t; });
	}
}
