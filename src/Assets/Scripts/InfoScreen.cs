/*
 * Shows the pop-up for an item taken from a chest, then hands control back to play. Begin locks
 * pausing, registers End on the back button and starts the Show coroutine. Show flies the item out
 * of the chest, opens either the text panel or the card screen, and waits for a click. End tears
 * the pop-up down; for paper it starts the Paper coroutine, which flies the piece into the HUD
 * counter and raises the profile's piece count. paperCoroutine links the two: a new Show waits
 * until the previous paper flight has finished.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Policy;
using Core;
using Core.Utility;
using Coroutines;


public class InfoScreen : MonoBehaviour
{
    [SerializeField]
    private PackedSprite _screen = null;
    [SerializeField]
    private PackedSprite _tippsie = null;
    [SerializeField]
    private PackedSprite _item = null;
    [SerializeField]
    private PackedSprite _title = null;
    [SerializeField]
    private TextMesh _textMesh = null;
    [SerializeField]
    private ConfigText _configText = null;
    [SerializeField]
    private TippsiesTips _tippsiesTips = null;
    [SerializeField]
    private CardInfoScreen _cardInfoScreen = null;

    [SerializeField]
    private AudioSource _paperFlyingSound = null;
    [SerializeField]
    private AudioSource _paperInstructionsPopUpSound = null;
    [SerializeField]
    private AudioSource _paperFuseSound = null;
    [SerializeField]
    private AudioSource _paperFromChestSound = null;
    [SerializeField]
    private AudioSource _mapFromChestSound = null;
    [SerializeField]
    private AudioSource _fireSwordFromChestSound = null;
    [SerializeField]
    private AudioSource _iceWandFromChestSound = null;
    [SerializeField]
    private AudioSource _portalWandFromChestSound = null;
    [SerializeField]
    private AudioSource _cardFromChestSound = null;

    /// <summary>
    /// Rest pose of the item sprite, captured in Start; Show restores it before opening the text
    /// panel.
    /// </summary>
    private Vector3 startItemPosition = Vector3.zero;
    private Vector3 startItemScale = Vector3.zero;
    /// <summary>
    /// Handle of the running Show; End stops it, including when End is called from inside Show
    /// itself.
    /// </summary>
    private Coroutines.ICoroutineID showCoroutine = null;
    /// <summary>
    /// Non-null while a paper flight runs; Show spins until Paper clears it.
    /// </summary>
    private Coroutines.ICoroutineID paperCoroutine = null;

    /// <summary>
    /// Seconds left on a countdown that Begin sets to 3 and FixedUpdate decreases.
    /// </summary>
    private float cooldown = 0.0f;

    /// <summary>
    /// Looping flight sound created in Paper and removed when the flight ends.
    /// </summary>
    private AudioSource loopSound = null;

    /// <summary>
    /// Set by Begin; selects the paper path in both Show and End.
    /// </summary>
    private bool isPaper = false;

    /// <summary>
    /// Selects the item animation, chest sound, text key and tool hint; the names are used as they
    /// stand in the text key, as "InfoScreen" + name.
    /// </summary>
    public enum Screen
    {
        IceWand,
        PortalWand,
        FireSword,
        Paper,
        Map,
        Card,
        Artifact,
    }

    /// <summary>
    /// Kept by Show so End can still pick the tool hint after Show has been stopped.
    /// </summary>
    private Screen screenType = Screen.IceWand;

    /// <summary>
    /// True only when all six parts are active; setting it switches all six together, the item
    /// sprite included.
    /// </summary>
    public bool Visible
    {
        get
        {
            return
                this._title.gameObject.active &&
                this._screen.gameObject.active &&
                this._item.gameObject.active &&
                this._tippsie.gameObject.active &&
                this._textMesh.gameObject.active &&
                this._cardInfoScreen.gameObject.active;
        }
        set
        {
            this._title.gameObject.active = value;
            this._screen.gameObject.active = value;
            this._item.gameObject.active = value;
            this._tippsie.gameObject.active = value;
            this._textMesh.gameObject.active = value;
            this._cardInfoScreen.gameObject.active = value;
        }
    }

    public TippsiesTips TippsiesTips
    {
        get
        {
            return this._tippsiesTips;
        }
    }

    #region UnityEvents
    /// <summary>
    /// Starts hidden and caches the item's local position and scale as its rest pose.
    /// </summary>
    public void Start()
    {
        this._cardInfoScreen.Deactivate();
        this.Visible = false;
        this.startItemPosition = this._item.transform.localPosition;
        this.startItemScale = this._item.transform.localScale;
    }

    /// <summary>
    /// Pops End from the back-button actions in case the screen is destroyed while it is showing.
    /// </summary>
    private void OnDestroy()
    {
        BackButton.PopBackAction(this.End);
    }

    public void FixedUpdate()
    {
        // Counts down by the fixed step; it can end slightly below zero.
        if (this.cooldown > 0.0f)
        {
            this.cooldown -= Constants.Elapsed;
        }
    }
    #endregion

    #region public
    /// <summary>
    /// Entry point, once per item. The "info" key must match UnlockPausing in End, and the pushed
    /// back action is popped again in End.
    /// </summary>
    public void Begin(Screen screen, Chest chest)
    {
        PauseMenuController.LockPausing("info");
        Services.HUD.HideCoin();
        Services.HUD.HidePaper();
        this.showCoroutine = Services.CoroutineManager.StartCoroutine(this.Show(screen, chest));
        this.isPaper = screen == Screen.Paper;
        this.cooldown = 3.0f;
        BackButton.PushBackAction(this.End);
    }
    #endregion

    #region private
    private IEnumerator Show(Screen screen, Chest chest)
    {
        screenType = screen;
        // Paper uses the same item sprite, so a new item waits until the previous paper piece has
        // landed before taking it over.
        while (this.paperCoroutine != null)
        {
            yield return null;
        }

        this._item.PlayAnim("IceWand");
        // Each case sets the item animation and its chest sound; Artifact plays no sound.
        switch (screen)
        {
            case Screen.IceWand:
                this._item.PlayAnim("IceWand");
                Services.AudioManager.PlayOneShot(this._iceWandFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.PortalWand:
                this._item.PlayAnim("PortalWand");
                Services.AudioManager.PlayOneShot(this._portalWandFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.FireSword:
                this._item.PlayAnim("FireSword");
                Services.AudioManager.PlayOneShot(this._fireSwordFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.Paper:
                this._item.PlayAnim("PaperCrumple");
                Services.AudioManager.PlayOneShot(this._paperFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.Map:
                this._item.PlayAnim("Map");
                Services.AudioManager.PlayOneShot(this._mapFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.Card:
                this._item.PlayAnim("Card");
                Services.AudioManager.PlayOneShot(this._cardFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.Artifact:
                this._item.PlayAnim("Artifact");
                break;
        }
        // Start at the chest: take its world position, then move 0.5 right and 0.5 down in local
        // space and keep the rest-pose z; scale zero makes the item grow from nothing.
        this._item.transform.position = chest.transform.position;
        Vector3 pos = this._item.transform.localPosition;
        pos.x += 0.5f;
        pos.y -= 0.5f;
        pos.z = this.startItemPosition.z;
        this._item.transform.localPosition = pos;
        this._item.transform.localScale = Vector3.zero;
        this._item.gameObject.active = true;

        yield return null;

        float counter = 0.0f;
        float time = 0.5f;
        Vector3 startPos = this._item.transform.localPosition;
        // Rise for 0.5 s: position eases up 1.25 units and scale eases from 0 to 1; e.g. at
        // counter 0.25 the step is 0.5 and both sit halfway along the smoothstep curve.
        while ((counter += Constants.Elapsed) < time)
        {
            float step = counter / time;
            this._item.transform.localPosition = Misc.SmoothStep(startPos, startPos + new Vector3(0.0f, 1.25f, 0.0f), step);
            float scale = Misc.SmoothStep(0.0f, 1.0f, step);
            this._item.transform.localScale = new Vector3(scale, scale, scale);
            // Once the crumple animation stops, paper switches to its idle loop.
            if (this.isPaper && !this._item.IsAnimating())
            {
                this._item.PlayAnim("PaperIdle");
            }
            yield return null;
        }
        counter = 0.0f;
        time = 1.0f;
        // Pulse for 1 s: scale is 1 + 0.05·sin(3t), peaking at 1.05 near t ≈ 0.52 and ending near
        // 1.007 at t = 1.
        while ((counter += Constants.Elapsed) < time)
        {
            float scale = 1.0f + Mathf.Sin(counter * 3.0f) * 0.05f;
            this._item.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }

        // Paper opens the text panel only when the profile holds 0 or 3 pieces, checked before
        // this piece is counted; any other count goes straight to End and the flight to the HUD.
        if (this.isPaper && Services.ProfileManager.ActiveProfile.PaperPieces != 0 && Services.ProfileManager.ActiveProfile.PaperPieces != 3)
        {
            End();
            yield break;
        }
        //Popup ding
        Services.AudioManager.Play(this._paperInstructionsPopUpSound, AudioManager.AudioLayer.Chest);
        // Cards use their own info screen instead of the text panel.
        if (screen != Screen.Card)
        {
            // Snap the item back to its rest pose before the panel appears.
            this._item.transform.localPosition = this.startItemPosition;
            this._item.transform.localScale = this.startItemScale;

            yield return null;

            this.Visible = true;
            this._cardInfoScreen.Deactivate();
            this._title.PlayAnim("Title");
            this._screen.PlayAnim("Screen");
            this._tippsie.PlayAnim("Drunk");
            // Text key examples: with 2 maps the key is InfoScreenMap2; a fire sword gives
            // InfoScreenFireSword.
            string msg;
            if (this.isPaper)
            {
                //11 is the new value when you finish the game
                if (Services.ProfileManager.ActiveProfile.PaperPieces == 11)
                {
                    msg = "InfoScreenPaper4";
                }
                else
                {
                    // The % 4 keeps the suffix in 0..3; e.g. 3 pieces gives InfoScreenPaper3.
                    msg = "InfoScreenPaper" + (Services.ProfileManager.ActiveProfile.PaperPieces % 4);
                }
            }
            else if (screen == Screen.Map)
            {
                msg = "InfoScreenMap" + Services.ProfileManager.ActiveProfile.NumMaps;
            }
            else
            {
                msg = "InfoScreen" + screen;
            }
            this._configText.String = msg;
            this._textMesh.font.material.color = Color.black;
        }
        else
        {
            this._item.gameObject.active = false;
            // Hide the flown item and show the card screen for the chest's card index instead.
            this._cardInfoScreen.Activate(Services.CardHolder, Services.CardHolder.GetCardForIndex(chest.CardIndex), null, null);
        }

        // Wait for Attack or the left mouse button, then for its release, so End runs only after
        // the press is let go.
        while (true)
        {
            if (UnityEngine.Input.GetAxisRaw("Attack") > 0 || UnityEngine.Input.GetMouseButton(0))
            {
                while (UnityEngine.Input.GetAxisRaw("Attack") > 0 || UnityEngine.Input.GetMouseButton(0))
                {
                    yield return null;
                }
                End();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Closes the pop-up; reached from the click loop in Show or from the back button. Both
    /// branches release the "info" pause lock.
    /// </summary>
    public void End()
    {
        BackButton.PopBackAction(this.End);
        // Stops Show; when this is called from inside Show it stops its own caller, which then
        // breaks out of its loop.
        this.showCoroutine.Stop();
        Services.Player.EndGainItemAnimation();
        if (this.isPaper)
        {
            this.Visible = false;
            // The Visible setter also hid the item; turn it back on so it can fly to the HUD.
            this._item.gameObject.active = true;
            // Stored so the next Show waits for this flight.
            this.paperCoroutine = Services.CoroutineManager.StartCoroutine(this.Paper());
        }
        else
        {

            this._cardInfoScreen.Deactivate();
            this.Visible = false;
            Services.HUD.ShowPaper();
            // Tool hint for the three tools only; Map, Card and Artifact get none, and PortalWand
            // maps to ETool.TeleportWand.
            if (screenType == Screen.FireSword)
            {
                Services.HUD.MaybeShowToolHint(ETool.FireSword);
            }
            else
            {
                if (screenType == Screen.IceWand)
                {
                    Services.HUD.MaybeShowToolHint(ETool.IceWand);
                }
                else if (screenType == Screen.PortalWand)
                {
                    Services.HUD.MaybeShowToolHint(ETool.TeleportWand);
                }
            }
        }
        PauseMenuController.UnlockPausing("info");
    }

    /// <summary>
    /// Flies the paper piece from where it is to its slot in the HUD paper counter over 2.5 s, then
    /// counts it.
    /// </summary>
    private IEnumerator Paper()
    {

        Services.HUD.ShowPaper();

        this._item.PlayAnim("PaperFlop");
        // Looping flight sound, parented to this object at its origin so it moves with the screen.
        this.loopSound = Services.AudioManager.Play(this._paperFlyingSound, this.transform.position, AudioManager.AudioLayer.World);
        this.loopSound.transform.parent = this.transform;
        this.loopSound.transform.localPosition = Vector3.zero;

        float counter = 0.0f;

        // Both endpoints are kept in viewport space and turned back into world points each frame,
        // so the path follows the camera if it moves.
        Vector2 startSP = Services.WorldCamera.Camera.WorldToViewportPoint(this._item.transform.position);

        // Slot offset: one 0.052 column per pair of pieces and a second row 0.0555 lower for odd
        // counts; e.g. 3 pieces gives (0.143 + 0.052, -0.0215 - 0.0555) = (0.195, -0.077).
        Vector2 numPaperOffset = new Vector2(0.143f, -0.0215f)
                                + new Vector2(0.052f, 0.0f) * (Services.ProfileManager.ActiveProfile.PaperPieces / 2);
        if (Services.ProfileManager.ActiveProfile.PaperPieces % 2 == 1)
        {
            numPaperOffset.y -= 0.0555f;
        }
        //correct for aspect ratio
        //I gleaned the aspect in which it looks correct from the HUD prefab
        float scale = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height / (16.0f / 9.0f);
        // Target is the HUD slot for the current count; the aspect factor just above is the screen
        // aspect over 16:9, so it is 1 on 16:9 and 0.75 on 4:3.
        Vector2 endSP = Services.WorldCamera.Camera.WorldToViewportPoint(Services.HUD.PaperPosition(numPaperOffset));

        // Quadratic Bezier with its control point at (start.x, end.y): the piece leaves moving
        // straight up or down and arrives moving sideways.
        while ((counter += Constants.Elapsed) < 2.5f)
        {
            Vector2 startPosition = Services.WorldCamera.Camera.ViewportToWorldPoint(startSP);
            Vector2 endPosition = Services.WorldCamera.Camera.ViewportToWorldPoint(endSP);
            Vector2 midPosition = new Vector2(startPosition.x, endPosition.y);

            // The step runs 0..1 over 2.5 s and drives both the position and a linear scale from
            // 1.5 down to 0.65 × aspect factor; on 4:3 the end size is 0.4875.
            float step = counter / 2.5f;

            Vector3 newPos = Misc.QuadraticBezierCurve(startPosition, midPosition, endPosition, step);
            newPos.z = -300.5f;
            //linearly interpolate scale between .65 and 1.5 times the size
            this._item.transform.localScale = Misc.LinearStep(new Vector3(1.5f, 1.5f, 1.5f), new Vector3(0.65f, 0.65f, 0.65f) * scale, step);
            this._item.transform.position = newPos;
            yield return null;
        }
        // Snap to the exact end point, since the loop stops short of step 1.
        Vector2 finalPosition = Services.WorldCamera.Camera.ViewportToWorldPoint(endSP);
        this._item.transform.position = finalPosition;
        this._item.gameObject.active = false;
        // Pre-increment: the HUD counter goes up first and the new value is saved; e.g. 3 becomes
        // 4.
        Services.ProfileManager.ActiveProfile.PaperPieces = ++Services.HUD.Paper;
        Services.Player.SetHealth(999);
        // Clearing the handle lets a waiting Show continue.
        this.paperCoroutine = null;
        // Removing the looping AudioSource stops the flight sound.
        Destroy(this.loopSound);
        Services.AudioManager.PlayOneShot(this._paperFuseSound, AudioManager.AudioLayer.World);
    }
    #endregion
}
