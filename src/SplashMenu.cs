/*
 * Runs the splash screen. Start loads the audio, creates the Rewired input manager with a gamepad
 * adapter and initializes localization, then waits for a gamepad press. Proceeding, by a press or
 * by Proceed, hides the prompt and keeps this object across scene loads. It then plays a needle
 * drop followed by a crackle loop, loads MainMenu and finally destroys itself. The started field
 * keeps the sequence from running twice.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;
using Rewired;
using TMPro;
using UnityEngine.SceneManagement;

public class SplashMenu : MonoBehaviour
{
    public Button inputInstruction;
    public TextMeshProUGUI inputInstructionText;
    public TextMeshProUGUI loadingText;
    public AudioClip needleDropClip;
    public AudioClip recordCrackleLoop;

    AudioSource audioSource;

    IEnumerator started;

    private void Awake()
    {
        loadingText.gameObject.SetActive(false);
    }

    private void Start()
    {
        needleDropClip.LoadAudioData();
        recordCrackleLoop.LoadAudioData();

        audioSource = gameObject.AddOrGetComponent<AudioSource>();
        audioSource.priority = 8;
        audioSource.loop = true;

        var inputManagerPrefab = (GameObject)ResourcesUtil.LoadPrefab("RewiredInputManager", typeof(GameObject));
        var inputManager = Instantiate(inputManagerPrefab).GetComponent<InputManager>();
        // Renamed to the prefab's name so the instance does not carry Unity's "(Clone)" suffix.
        inputManager.name = inputManagerPrefab.name;

        inputManager.gameObject.AddComponent<RewiredGamepadInputAdapter>();

        Singleton<Localization>.Instance.Init();

        StartCoroutine(LoadOnPress());
    }

    private IEnumerator LoadOnPress()
    {
        // Wait until a button is pressed
        yield return new WaitForGamepadButtonPress(
            PressedButton.A | PressedButton.B | PressedButton.X | PressedButton.Y |
            PressedButton.StickL | PressedButton.StickR |
            PressedButton.L | PressedButton.R |
            PressedButton.ZL | PressedButton.ZR |
            PressedButton.Plus);

        // If Proceed already started the sequence, the press does nothing more.
        if(started != null)
        {
            yield break;
        }
        yield return started = ProceedInternal();
    }

    private IEnumerator ProceedInternal()
    {
        inputInstruction.enabled = false;
        inputInstructionText.gameObject.SetActive(false);
        loadingText.gameObject.SetActive(true);

        // Keeps the object and its audio source alive through the scene load, so the crackle keeps
        // playing until MainMenu has loaded.
        DontDestroyOnLoad(this);

        audioSource.PlayOneShot(needleDropClip);
        // The loop starts just before the needle drop clip ends, leaving no silent gap.
        yield return new WaitForSecondsRealtime(needleDropClip.length - 0.033333335f);
        audioSource.clip = recordCrackleLoop;
        audioSource.Play();

        yield return new WaitForEndOfFrame();

        var loadSceneAsync = SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single);
        yield return new WaitUntil(() => loadSceneAsync.isDone);

        DestroyImmediate(this.gameObject);
    }

    public void Proceed()
    {
        if(started != null)
        {
            return;
        }
        StartCoroutine(started = ProceedInternal());
    }
}
