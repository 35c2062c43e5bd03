/*
 * Runs the start sequence from the main menu. OnStartClicked launches one Flow coroutine that
 * locks the menu and fades in a dim overlay and the intro text. It then holds for a set time that
 * the bound press action can cut short, fades out the music, text and overlay, deactivates this
 * object and asks GameController for a new run. Fades use unscaled time.
 */
using System.Collections;
using Nositel.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class StartIntroController : MonoBehaviour
{
    [SerializeField, TextArea(3, 6)]
    private string _introMessage =
        "ТЫ — НОСИТЕЛЬ\n\nРаспространяй инфекцию.\nСобирай биомассу.\nИммунитет — твой враг.";

    [Header("Refs")]
    [SerializeField] private GameController _gameController;
    [SerializeField] private MenuMusic _menuMusic;

    [Header("Main Menu")]
    [SerializeField] private CanvasGroup _mainContent;   // whole Canvas Group on "Main Content"
    [SerializeField] private Image _dimOverlay;
    [SerializeField] private CanvasGroup _introGroup;    // Canvas Group on the "Intro" child

    [Header("Text")]
    [SerializeField] private TMP_Text _introText;

    [Header("Timings")]
    [SerializeField, Min(0.01f)] private float _dimFadeIn = 0.25f;
    [SerializeField, Range(0f, 1f)] private float _dimTargetAlpha = 0.6f;
    [SerializeField, Min(0.01f)] private float _introFadeIn = 0.2f;
    [SerializeField, Min(0f)] private float _hold = 5.5f;
    [SerializeField, Min(0.01f)] private float _fadeOutAll = 0.25f;

    [Header("Input")]
    [SerializeField] private InputActionReference _press;

    private bool _canSkip;
    private bool _skip;
    private Coroutine _flow;

    // --- Unity lifecycle ---

    private void Awake()
    {
        // Starts with the intro hidden and non-interactive, the menu clickable and the overlay
        // transparent, so nothing of the intro shows until Start is clicked.
        SetGroup(_introGroup, alpha: 0f, interactable: false);
        if (_mainContent != null)
        {
            _mainContent.interactable = true;
            _mainContent.blocksRaycasts = true;
        }
        SetImageAlpha(_dimOverlay, 0f);
    }

    private void OnEnable()
    {
        // Without a bound action there is no skip input, and the hold always runs its full length.
        if (_press?.action == null) return;
        _press.action.Enable();
        _press.action.performed += OnPress;
    }

    private void OnDisable()
    {
        if (_press?.action != null)
        {
            _press.action.performed -= OnPress;
            _press.action.Disable();
        }

        // Disabling mid-flow abandons the sequence; clearing _flow and both flags lets a later
        // click start it again from the beginning.
        if (_flow != null)
        {
            StopCoroutine(_flow);
            _flow = null;
        }
        _canSkip = false;
        _skip = false;
    }

    // --- Called by the Start button's OnClick ---

    public void OnStartClicked()
    {
        // Ignores repeated clicks while a flow is running, so two sequences never interleave.
        if (_flow != null) return;
        _flow = StartCoroutine(Flow());
    }

    // --- Any input during the wait -> skip straight to the game ---

    private void OnPress(InputAction.CallbackContext _)
    {
        // Presses outside the hold window are dropped rather than remembered.
        if (_canSkip) _skip = true;
    }

    // --- The whole intro flow ---

    private IEnumerator Flow()
    {
        // 1. Lock the menu.
        if (_mainContent != null)
        {
            _mainContent.interactable = false;
            _mainContent.blocksRaycasts = false;
        }

        // 2. Always-dim overlay sweeps in (whole-screen dim behind the intro).
        if (_dimOverlay != null)
            yield return FadeImage(_dimOverlay, 0f, _dimTargetAlpha, _dimFadeIn);

        // 3. Show + animate the intro text.
        if (_introText != null)
            _introText.text = _introMessage;
        yield return FadeGroup(_introGroup, 0f, 1f, _introFadeIn);

        // 4. Static hold, skippable on any key/touch.
        _skip = false;
        // _skip is reset just before the window opens, so no earlier press ends the hold. The loop
        // checks it once per frame, so a press ends the hold on the next frame.
        _canSkip = true;
        var t = 0f;
        while (t < _hold && !_skip)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        _canSkip = false;

        // 5. Fade the music out.
        if (_menuMusic != null)
            _menuMusic.FadeOutAndStop();

        // 6. Fade out the intro text, then the dim overlay.
        yield return FadeGroup(_introGroup, 1f, 0f, _fadeOutAll);
        // The overlay fades from its current alpha, normally _dimTargetAlpha, back to zero.
        if (_dimOverlay != null)
            yield return FadeImage(_dimOverlay, _dimOverlay.color.a, 0f, _fadeOutAll);

        // 7. Everything's gone -> drop the menu, then start the run.
        _flow = null;
        // _flow is cleared first so the OnDisable triggered here finds no coroutine to stop; the
        // run starts after the menu is hidden.
        gameObject.SetActive(false);
        StartGame();
    }

    // --- Helpers ---

    private static IEnumerator FadeImage(Image img, float from, float to, float dur)
    {
        if (img == null) yield break;
        // Only alpha changes, and the image's RGB is kept. The final assignment after the loop
        // pins the exact target.
        var c = img.color;
        var t = 0f;
        while (t < dur)
        {
            t += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(from, to, t / dur);
            img.color = c;
            yield return null;
        }
        c.a = to;
        img.color = c;
    }

    private static IEnumerator FadeGroup(CanvasGroup cg, float from, float to, float dur)
    {
        if (cg == null) yield break;
        // Input is blocked while fading. Afterwards the group is interactive only if it ended
        // fully visible: fading to 1 enables it, and fading to 0 disables it.
        cg.interactable = false;
        cg.blocksRaycasts = false;
        var t = 0f;
        cg.alpha = from;
        while (t < dur)
        {
            t += Time.unscaledDeltaTime;
            cg.alpha = Mathf.Lerp(from, to, t / dur);
            yield return null;
        }
        cg.alpha = to;
        var vis = to > 0.99f;
        cg.interactable = vis;
        cg.blocksRaycasts = vis;
    }

    private static void SetGroup(CanvasGroup cg, float alpha, bool interactable)
    {
        if (cg == null) return;
        cg.alpha = alpha;
        cg.interactable = interactable;
        cg.blocksRaycasts = interactable;
    }

    private static void SetImageAlpha(Image img, float a)
    {
        if (img == null) return;
        var c = img.color;
        c.a = a;
        img.color = c;
    }

    // --- Start the game run, reusing GameController ---

    private void StartGame()
    {
        if (_gameController != null)
        {
            _gameController.StartNewRun();
        }
        else
        {
            // A missing reference is logged with this component as context, and the menu stays
            // hidden.
            Debug.LogError("StartIntroController: GameController is not assigned.", this);
        }
    }
}
