/*
 * Runs a dialogue cutscene. On creation it switches the game into cutscene pause, makes every
 * sprite transparent and fits its camera to the screen. Initialize then hides the HUD, fades in a
 * dimming overlay, a text box and four character sprites, and steps through the CutsceneSteps
 * list. Each press caught by Tick advances one step: Progress either plays a focus animation that
 * slides, scales and brightens the side gaining focus, or starts the outro fade. Coroutine IDs
 * double as busy flags that block input. Cleanup, called once everything is done, frees the
 * objects and hands control back to the world camera.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Utility;

public class CutsceneController : MonoBehaviour, IUpdatable {
    [SerializeField]
    private CutsceneSteps _cutsceneSteps;

    [SerializeField]
    private CutsceneText _cutsceneText;

    [SerializeField]
    private GameObject _textBackground;

    [SerializeField]
    private PackedSprite _leftSprite;

    [SerializeField]
    private PackedSprite _leftBackSprite;

    [SerializeField]
    private PackedSprite _rightSprite;

    [SerializeField]
    private PackedSprite _rightBackSprite;

    [SerializeField]
    private GameObject _faderObject;

    [SerializeField]
    private GameObject _pointer;

    /// <summary>
    /// Each of these is non-null while its coroutine runs, and each coroutine clears its own ID
    /// when it finishes. Tick ignores input while any of them is set.
    /// </summary>
    private Coroutines.ICoroutineID introCoroutine;
    private Coroutines.ICoroutineID outroCoroutine;
    private Coroutines.ICoroutineID focusCoroutine;

    /// <summary>
    /// Starts at -1 before the first Progress call. An index past the last step makes CurrentStep
    /// null, which triggers the outro.
    /// </summary>
    private int _stepIndex;
    /// <summary>
    /// Seconds of input lockout left. It is set to 0.1 at the end of each focus animation and
    /// counted down in Tick.
    /// </summary>
    private float cooldownTime;

    private Vector3 leftBackStartPosition;
    private Vector3 rightBackStartPosition;
    private Vector3 leftStartPosition;
    private Vector3 rightStartPosition;
    private Vector3 leftBackEndPosition;
    private Vector3 rightBackEndPosition;
    private Vector3 leftEndPosition;
    private Vector3 rightEndPosition;

    private Vector3 startScale;
    private Vector3 endScale;
    private Vector3 startBackScale;
    private Vector3 endBackScale;

    /// <summary>
    /// Grey tint for a side that is not focused; a side gaining focus tweens from this to white.
    /// </summary>
    private Color fadeOutColor = new Color(0.6f, 0.6f, 0.6f, 1);

    /// <summary>
    /// HUD visibility returned by HideAll in Initialize. It is handed back to HUD.Show once the
    /// camera has returned from the cutscene.
    /// </summary>
    private HUD.HUDShowState hudState;

    /// <summary>
    /// Null once _stepIndex runs past the last step, which Progress treats as the end of the
    /// cutscene.
    /// </summary>
    private CutsceneSteps.Step CurrentStep {
        get {
            if (_stepIndex < _cutsceneSteps.Steps.Length) {
                return _cutsceneSteps.Steps[_stepIndex];
            }

            return null;
        }
    }

    /// <summary>
    /// True only on the step where the left side gains focus, meaning the previous step was not
    /// left-focused and the current one is. Before the first step, the "previous" step counts as
    /// focused, so step 0 can never gain focus, only lose it.
    /// </summary>
    private bool LeftFocused
    {
        get 
        {
            int previousIndex = _stepIndex - 1;
            bool previousFocus = false;
            bool currentFocus = false;
            if (previousIndex < 0) {
                previousFocus = true;
            }
            else {
                previousFocus = _cutsceneSteps.Steps[previousIndex].LeftFocused;
            }



            if (_stepIndex < 0)
            {
                currentFocus = false;
            }
            else
            {
                currentFocus = _cutsceneSteps.Steps[_stepIndex].LeftFocused;
            }


            return !previousFocus && currentFocus;
        }
    }

    /// <summary>
    /// Same rule as LeftFocused, applied to the steps' RightFocused flags.
    /// </summary>
    private bool RightFocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool previousFocus = false;
            bool currentFocus = false;

            if (previousIndex < 0)
            {
                previousFocus = true;
            } 
            else
            {
                previousFocus = _cutsceneSteps.Steps[previousIndex].RightFocused;
            }

            if (_stepIndex < 0)
            {
                currentFocus = false;
            }
            else
            {
                currentFocus = _cutsceneSteps.Steps[_stepIndex].RightFocused;
            }


            return !previousFocus && currentFocus;
        }
    }

    /// <summary>
    /// True when the left side loses focus between the previous and current step, with index -1
    /// counted as focused. For example, step 0 with LeftFocused false reads as unfocusing.
    /// </summary>
    private bool LeftUnfocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool previousFocus = false;
            bool currentFocus = false;


            if (previousIndex < 0)
            {
                previousFocus = true;
            }
            else
            {
                previousFocus = _cutsceneSteps.Steps[previousIndex].LeftFocused;
            }



            if (_stepIndex < 0)
            {
                currentFocus = false;
            }
            else
            {
                currentFocus = _cutsceneSteps.Steps[_stepIndex].LeftFocused;
            }


            return previousFocus && !currentFocus;
        }
    }

    /// <summary>
    /// Mirror of LeftUnfocused, read from the RightFocused flags.
    /// </summary>
    private bool RightUnfocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool previousFocus = false;
            bool currentFocus = false;

            if (previousIndex < 0)
            {
                previousFocus = true;
            }
            else
            {
                previousFocus = _cutsceneSteps.Steps[previousIndex].RightFocused;
            }

            if (_stepIndex < 0)
            {
                currentFocus = false;
            }
            else
            {
                currentFocus = _cutsceneSteps.Steps[_stepIndex].RightFocused;
            }


            return previousFocus && !currentFocus;
        }
    }

    public int UpdateOrder {
        get { return 0; }
    }

    public int StartOrder {
        get { return 0; }
    }

    /// <summary>
    /// The intro counts as running exactly while its coroutine ID is held; IsOutroing works the
    /// same way.
    /// </summary>
    private bool IsIntroing {
        get { return introCoroutine != null; }
    }

    private bool IsOutroing {
        get { return outroCoroutine != null; }
    }

    private void Awake() {
        // Sits one before the first step so the first Progress call lands on index 0.
        _stepIndex = -1;

        UpdateManager.Add(this);

        // Keeps the game in cutscene pause until the camera callback set up in Cleanup calls
        // Pauser.Game.
        Pauser.Cutscene();

        // Every renderer starts fully transparent and Intro fades them in. Reading .material gives
        // each renderer its own material instance, and Cleanup destroys those instances.
        _faderObject.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        _textBackground.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        _leftSprite.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        _leftBackSprite.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        _rightSprite.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        _rightBackSprite.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        _pointer.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        // The resting positions taken from the scene are the unfocused poses. Focused poses move
        // the left sprites +2 on x and the right sprites -2, and the back sprites move 2.2
        // instead.
        leftBackStartPosition = _leftBackSprite.transform.position;
        rightBackStartPosition = _rightBackSprite.transform.position;
        leftStartPosition = _leftSprite.transform.position;
        rightStartPosition = _rightSprite.transform.position;

        Vector3 focusOffset = new Vector3(2, 0, 0);

        leftEndPosition = leftStartPosition + focusOffset;
        rightEndPosition = rightStartPosition - focusOffset;

        leftBackEndPosition = leftBackStartPosition + focusOffset * 1.1f;
        rightBackEndPosition = rightBackStartPosition - focusOffset * 1.1f;


        // Only the left sprites' scales are recorded; the right sprites reuse them with x negated.
        // Focus shrinks x by 0.05 and grows y and z by 0.05.
        startScale = _leftSprite.transform.localScale;

        float focusScaleChange = 0.05f;
        endScale = startScale + new Vector3(-focusScaleChange, focusScaleChange, focusScaleChange);

        startBackScale = _leftBackSprite.transform.localScale;

        endBackScale = startBackScale + new Vector3(-focusScaleChange, focusScaleChange, focusScaleChange);

        //16:9
        float nativeAspectRatio = 1.7777778f;

        // Fits the camera to the screen shape. A 16:9 screen gives an orthographic size of 14 ×
        // 0.75 = 10.5 and no offset. A 4:3 screen gives size 14 and raises the camera by 16 /
        // 1.333 − 9 = 3 units. A screen wider than 16:9 gives a negative offset, which Max clamps
        // to 0.
        float aspectRatio = Screen.width / (float)Screen.height;

        GetComponent<Camera>().orthographicSize = 7 * 2 * (4 / 3f / aspectRatio);

        float heightscale = 16f / nativeAspectRatio;
        float cameraOffset = 16 / aspectRatio - heightscale;

        cameraOffset = Mathf.Max(0, cameraOffset);

        Vector3 pos = GetComponent<Camera>().transform.localPosition;
        pos.y = cameraOffset;
        GetComponent<Camera>().transform.localPosition = pos;
    }

    /// <summary>
    /// Saves the HUD state so Cleanup can restore it, then starts Intro. The ID is stored before
    /// Progress runs, so Progress sees IsIntroing and only sets step 0's animations and pointer.
    /// When Intro ends it calls Progress again, which moves to step 1 with a focus animation.
    /// </summary>
    public void Initialize() {
        hudState = Services.HUD.HideAll();
        introCoroutine = Services.CoroutineManager.StartCoroutine(Intro());
        Progress();
    }

    private IEnumerator Intro()
    {
        // Each phase runs a Timer and smoothsteps colors by its Percent. The overlay goes to 40%
        // black in 0.3 s, then comes a 0.15 s pause, then the text box goes to opaque white in 0.2
        // s, then all four sprites go to fadeOutColor in 0.2 s.
        Timer timer = new Timer(0.3f);

        while (!timer.Done) {
            float p = timer.Percent;

            _faderObject.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(0, 0, 0, 0),
                new Color(0, 0, 0, 0.4f),
                p);
            yield return null;
        }

        // The loop can stop with Percent short of 1, so the final overlay alpha is written
        // directly.
        _faderObject.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0.4f);

        yield return Core.Utility.Coroutines.WaitForTime(0.15f);

        timer.Restart(0.2f);

        while (!timer.Done) {
            yield return null;
            float p = timer.Percent;
            _textBackground.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(1, 1, 1, 0),
                new Color(1, 1, 1, 1),
                p);
        }

        timer.Restart(0.2f);

        while (!timer.Done) {
            yield return null;
            float p = timer.Percent;
            _leftSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0),
                fadeOutColor,
                p);

            _leftBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0),
                fadeOutColor,
                p);

            _rightSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0),
                fadeOutColor,
                p);

            _rightBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0),
                fadeOutColor,
                p);
        }

        // Cleared before calling Progress so that Progress takes its focus-animation branch
        // instead of the intro branch.
        introCoroutine = null;
        timer.Destroy();

        Progress();

    }

    private IEnumerator Outro()
    {
        // Runs when Progress finds no step left. The text and pointer vanish at once, then the
        // overlay, text box and sprites fade out together over 0.3 s.
        _cutsceneText.SetText(string.Empty);

        Color finalColor = new Color(0, 0, 0, 0.4f);

        // The fades start from the sprites' current tints, which depend on which side ended
        // focused. Each back sprite reuses its front sprite's tint.
        Color leftStartColor = _leftSprite.GetComponent<Renderer>().material.color;
        Color rightStartColor = _rightSprite.GetComponent<Renderer>().material.color;

        _pointer.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);

        // first lets the opening iteration write the start values without waiting a frame.
        bool first = true;
        Timer timer = new Timer(0.3f);
        while (!timer.Done) {
            if (!first) {
                yield return null;
            }
            first = false;
            float p = timer.Percent;

            _faderObject.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                finalColor,
                new Color(0, 0, 0, 0),
                p);

            _textBackground.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                new Color(1, 1, 1, 1),
                new Color(1, 1, 1, 0),
                p);

            _leftSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                leftStartColor,
                new Color(leftStartColor.r, leftStartColor.g, leftStartColor.b, 0),
                p);

            _leftBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                leftStartColor,
                new Color(leftStartColor.r, leftStartColor.g, leftStartColor.b, 0),
                p);

            _rightSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                rightStartColor,
                new Color(rightStartColor.r, rightStartColor.g, rightStartColor.b, 0),
                p);

            _rightBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                rightStartColor,
                new Color(rightStartColor.r, rightStartColor.g, rightStartColor.b, 0),
                p);
        }

        // One more frame passes before the controller unregisters. Tick stays inert meanwhile
        // because outroCoroutine is still set.
        yield return null;
        timer.Destroy();

        UpdateManager.Remove(this);

        outroCoroutine = null;
    }

    /// <summary>
    /// Destroys the per-renderer material instances created by .material, the listed cutscene
    /// objects, this object, and a scene object found by the name Steps. It then has the world
    /// camera return over 2 s; the callback restores the HUD state saved in Initialize and unpauses
    /// the game.
    /// </summary>
    public void Cleanup() {
        Destroy(_faderObject.GetComponent<Renderer>().material);
        Destroy(_leftSprite.GetComponent<Renderer>().material);
        Destroy(_rightSprite.GetComponent<Renderer>().material);
        Destroy(_textBackground.GetComponent<Renderer>().material);
        Destroy(_leftBackSprite.GetComponent<Renderer>().material);
        Destroy(_rightBackSprite.GetComponent<Renderer>().material);
        Destroy(_pointer.GetComponent<Renderer>().material);

        Destroy(_faderObject.gameObject);
        Destroy(_leftSprite.gameObject);
        Destroy(_leftBackSprite.gameObject);
        Destroy(_rightSprite.gameObject);
        Destroy(_rightBackSprite.gameObject);
        Destroy(_cutsceneText.gameObject);
        Destroy(gameObject);

        Destroy(GameObject.Find("Steps"));

        Services.WorldCamera.ReturnFromCutscene(2f, delegate() {
            Services.HUD.Show(hudState);
            Pauser.Game();
        });
    }

    /// <summary>
    /// Input is read only when no intro, outro or focus animation is running and the cooldown has
    /// run out. A press of MenuAccept, Attack or the left mouse button then advances one step.
    /// </summary>
    public void Tick() {
        if (IsIntroing || IsOutroing) return;
        if (focusCoroutine != null) return;

        if (cooldownTime > 0f) {
            // A press made during the cooldown is dropped, not queued, because GetButtonDown
            // reports a press only on the frame it happens.
            cooldownTime -= Constants.Elapsed;
            return;
        }

        if(UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("Attack") || UnityEngine.Input.GetMouseButtonDown(0)) {
            Progress();
        }
    }

    public void LateTick() { }

    /// <summary>
    /// Past the last step this starts the outro. During the intro it only sets the step's
    /// animations and pointer. Otherwise it starts FocusChanged, handing PlacePointer to the
    /// coroutine manager alongside it.
    /// </summary>
    public void Progress() {
        _stepIndex++;

        // With an empty Steps array, the call from Initialize already lands here and the cutscene
        // goes straight to its outro.
        if (CurrentStep == null) {
            End();
        }
        else if (!IsIntroing)
        {
            focusCoroutine = Services.CoroutineManager.StartCoroutine(FocusChanged(), PlacePointer);
        }
        else
        {
            _leftSprite.PlayAnim(CurrentStep.LeftAnimation);
            _leftBackSprite.PlayAnim(CurrentStep.LeftBackAnimation);
            _rightSprite.PlayAnim(CurrentStep.RightAnimation);
            _rightBackSprite.PlayAnim(CurrentStep.RightBackAnimation);
            PlacePointer();
        }
    }

    /// <summary>
    /// Points left only when the left side alone is focused; any step with RightFocused set,
    /// including both sides focused, points right. BackCharacterFocused moves the pointer to x ±75,
    /// y 20 with z scale 2 instead of ±50, 16.3 and 1. With neither side focused the pointer turns
    /// transparent. The optional ID lets it be called directly or given a coroutine ID.
    /// </summary>
    private void PlacePointer(Coroutines.ICoroutineID id=null)
    {
        if (CurrentStep.LeftFocused && !CurrentStep.RightFocused)
        {
            _pointer.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);

            Vector3 pointerPosition = _pointer.gameObject.transform.localPosition;
            Vector3 pointerScale = _pointer.gameObject.transform.localScale;

            if (CurrentStep.BackCharacterFocused)
            {
                pointerPosition.x = -75;
                pointerPosition.y = 20;
                pointerScale.z = 2;
            } else
            {
                pointerPosition.x = -50;
                pointerPosition.y = 16.3f;
                pointerScale.z = 1;
            }


            _pointer.gameObject.transform.localPosition = pointerPosition;
            _pointer.gameObject.transform.localScale = pointerScale;
        }
        else if (CurrentStep.RightFocused)
        {
            _pointer.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
            Vector3 pointerPosition = _pointer.gameObject.transform.localPosition;
            Vector3 pointerScale = _pointer.gameObject.transform.localScale;

            if (CurrentStep.BackCharacterFocused)
            {
                pointerPosition.x = 75;
                pointerPosition.y = 20;
                pointerScale.z = 2;
            }
            else
            {
                pointerPosition.x = 50;
                pointerPosition.y = 16.3f;
                pointerScale.z = 1;
            }


            _pointer.gameObject.transform.localPosition = pointerPosition;
            _pointer.gameObject.transform.localScale = pointerScale;
        }
        else
        {
            _pointer.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Tweens each side over 0.45 s. A side gaining focus moves from start to end scale and
    /// position and from grey to white, a side losing focus goes the reverse way, and a side with
    /// no change is left alone.
    /// </summary>
    private IEnumerator FocusChanged() {
        float time = 0.45f;

        bool first = true;
        Timer timer = new Timer(time);
        // If neither side changes, the first pass breaks out at once, without waiting a frame
        // because of first, so the step's text and animations appear immediately.
        while (!timer.Done) {
            if (!first) {
                yield return null;
            }
            first = false;

            bool leftUnchanged = false;

            float p = timer.Percent;

            if (LeftFocused) {

                _leftSprite.transform.localScale = Misc.SmoothStep(
                    startScale,
                    endScale,
                    p);

                _leftSprite.transform.position = Misc.SmoothStep(
                    leftStartPosition,
                    leftEndPosition,
                    p);

                _leftSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    fadeOutColor,
                    Color.white,
                    p);

                /*BACKS*/

                _leftBackSprite.transform.localScale = Misc.SmoothStep(
                    startBackScale,
                    endBackScale,
                    p);

                _leftBackSprite.transform.position = Misc.SmoothStep(
                    leftBackStartPosition,
                    leftBackEndPosition,
                    p);

                _leftBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    fadeOutColor,
                    Color.white,
                    p);
            }
            else if (LeftUnfocused)
            {
                _leftSprite.transform.localScale = Misc.SmoothStep(
                    endScale,
                    startScale,
                    p);

                _leftSprite.transform.position = Misc.SmoothStep(
                    leftEndPosition,
                    leftStartPosition,
                    p);

                _leftSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    Color.white,
                    fadeOutColor,
                    p);

                /*BACKS*/

                _leftBackSprite.transform.localScale = Misc.SmoothStep(
                    endBackScale,
                    startBackScale,
                    p);

                _leftBackSprite.transform.position = Misc.SmoothStep(
                    leftBackEndPosition,
                    leftBackStartPosition,
                    p);

                _leftBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    Color.white,
                    fadeOutColor,
                    p);
            }
            else
            {
                leftUnchanged = true;
            }

            if (RightFocused)
            {
                Vector3 scale = Misc.SmoothStep(
                    startScale,
                    endScale,
                    p);

                // The right sprites take the tweened scale with x negated, so they stay mirrored
                // while they grow or shrink.
                _rightSprite.transform.localScale = new Vector3(
                    -scale.x, 
                    scale.y, 
                    scale.z);

                _rightSprite.transform.position = Misc.SmoothStep(
                    rightStartPosition,
                    rightEndPosition,
                    p);

                _rightSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    fadeOutColor,
                    Color.white,
                    p);

                scale = Misc.SmoothStep(
                    startBackScale,
                    endBackScale,
                    p);

                _rightBackSprite.transform.localScale = new Vector3(
                    -scale.x,
                    scale.y,
                    scale.z);

                _rightBackSprite.transform.position = Misc.SmoothStep(
                    rightBackStartPosition,
                    rightBackEndPosition,
                    p);

                _rightBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    fadeOutColor,
                    Color.white,
                    p);
            }
            else if (RightUnfocused)
            {
                Vector3 scale = Misc.SmoothStep(
                    endScale,
                    startScale,
                    p);

                _rightSprite.transform.localScale = new Vector3(
                    -scale.x,
                    scale.y,
                    scale.z);

                _rightSprite.transform.position = Misc.SmoothStep(
                    rightEndPosition,
                    rightStartPosition,
                    p);

                _rightSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    Color.white,
                    fadeOutColor,
                    p);

                scale = Misc.SmoothStep(
                    endBackScale,
                    startBackScale,
                    p);

                _rightBackSprite.transform.localScale = new Vector3(
                    -scale.x,
                    scale.y,
                    scale.z);

                _rightBackSprite.transform.position = Misc.SmoothStep(
                    rightBackEndPosition,
                    rightBackStartPosition,
                    p);

                _rightBackSprite.GetComponent<Renderer>().material.color = Misc.SmoothStep(
                    Color.white,
                    fadeOutColor,
                    p);
            }
            else if (leftUnchanged) {
                break;
            }
        }
        
        // Text and animations are applied only after the tween, so a step's line appears once its
        // focus change has settled.
        _cutsceneText.SetText(CurrentStep.Text);

        _leftSprite.PlayAnim(CurrentStep.LeftAnimation);
        _leftBackSprite.PlayAnim(CurrentStep.LeftBackAnimation);
        _rightSprite.PlayAnim(CurrentStep.RightAnimation);
        _rightBackSprite.PlayAnim(CurrentStep.RightBackAnimation);

        timer.Destroy();
        focusCoroutine = null;
        // Blocks input for 0.1 s after each step is shown.
        cooldownTime = 0.1f;
    }

    private void End() {
        outroCoroutine = Services.CoroutineManager.StartCoroutine(Outro());
    }
}

/// <summary>
/// Inspector-edited list of steps that CutsceneController walks through in order. Each Step sets
/// which side is focused, whether the pointer aims at the back character, the line of text, and an
/// animation name for each of the four sprites.
/// </summary>
public class CutsceneSteps : MonoBehaviour {
    [SerializeField]
    private Step[] _steps;

    public Step[] Steps {
        get { return _steps; }
    }

    [System.Serializable]
    public class Step {
        public bool LeftFocused;
        public bool RightFocused;
        public bool BackCharacterFocused;

        public string Text = string.Empty;
        public string LeftAnimation = string.Empty;
        public string LeftBackAnimation = string.Empty;
        public string RightAnimation = string.Empty;
        public string RightBackAnimation = string.Empty;

    }
}
