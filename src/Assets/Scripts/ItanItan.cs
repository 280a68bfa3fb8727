/*
 * Drives the shopkeeper sprite and speech bubble. Initialize stores the ItansShoppe whose
 * SelectedItem the price checks read, picks a greeting from profile flags and marks the visit.
 * SelectItem and TryToBuySelectedItem turn choices into dialogue through StartTextSequence.
 * StartTextSequence switches the sprite to animation 1, sets a talk timer and restarts the
 * ShowTextSequence coroutine. Tick counts that timer down by Constants.Elapsed and returns the
 * sprite to animation 0 when it runs out.
 */
using System.Collections;
using Core;
using Core.Utility;
using Coroutines;
using UnityEngine;

public class ItanItan : MonoBehaviour
{
    /// <summary>
    /// This is the pause between consecutive bubbles in one sequence; no pause follows the last
    /// bubble.
    /// </summary>
    private const float _timeForEachBubble = 3.6f;

    [SerializeField]
    private PackedSprite _packedSprite;
    [SerializeField]
    private SpeechBubble _speechBubble;

    /// <summary>
    /// This is non-null while ShowTextSequence is still showing bubbles.
    /// </summary>
    private Coroutines.ICoroutineID textSequenceCoroutine;
    private ItansShoppe shoppe;
    /// <summary>
    /// Seconds left of the talking animation. Tick reverts the sprite to animation 0 when this
    /// drops to zero or below.
    /// </summary>
    private float talkTime;

    private ItansShoppe.EItemSelected SelectedItem { get { return shoppe.SelectedItem; } }

    public bool IsTextSequenceSequencing { get { return textSequenceCoroutine != null; } }

    /// <summary>
    /// Prices are fixed here: 200 coins for Fire, 300 for Portal and 400 for Ice, so with 250 coins
    /// only Fire passes. The raft costs no coins and passes only when the profile has the artifact.
    /// None falls through to false.
    /// </summary>
    public bool HasEnoughMoneyToBuySelectedItem
    {
        get
        {
            switch (SelectedItem)
            {
                case ItansShoppe.EItemSelected.Fire:
                    if (Services.Player.Coins >= 200)
                        return true;
                    return false;
                case ItansShoppe.EItemSelected.Portal:
                    if (Services.Player.Coins >= 300)
                        return true;
                    return false;
                case ItansShoppe.EItemSelected.Ice:
                    if (Services.Player.Coins >= 400)
                        return true;
                    return false;
                case ItansShoppe.EItemSelected.Raft:
                    return Services.ProfileManager.ActiveProfile.GotArtifact.Value;
            }

            return false;
        }
    }

    private Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

    public void Initialize(ItansShoppe shoppe)
    {
        this.shoppe = shoppe;

        _packedSprite.PlayAnim(0);

        _speechBubble.IsItan = true;

        // These checks run before VisitedItan is set below, so a first visit without the artifact
        // gets no greeting. The artifact greeting wins over the all-items one.
        if (Profile.GotArtifact.Value)
            StartTextSequence(new string[] { "ItanSaysHiWithArtifact" });
        else if (Profile.VisitedItan.Value && Profile.AllWeaponsBought)
            StartTextSequence(new string[] { "ItanSaysHiWithAllItems" });
        else if (Profile.VisitedItan.Value)
            StartTextSequence(new string[] { "ItanSaysHiAgain" });

        Profile.VisitedItan = new Profile.Progress(true);
    }

    public void Cleanup()
    {
        if (_packedSprite != null)
        {
            _packedSprite.Delete();
            if (_packedSprite != null)
                Destroy(_packedSprite.gameObject);
        }

        textSequenceCoroutine.Stop();
        textSequenceCoroutine = null;

        _speechBubble.Deactivate(true, true);
    }

    public void Tick()
    {
        if (talkTime > 0)
        {
            talkTime -= Constants.Elapsed;
            if (talkTime <= 0)
                _packedSprite.PlayAnim(0);
        }
    }

    public void SelectItem(ItansShoppe.EItemSelected item)
    {
        switch (item)
        {
            case ItansShoppe.EItemSelected.None:
                Silence();
                break;
            case ItansShoppe.EItemSelected.Fire:
                StartTextSequence(new string[] { "ItanTriesToSellTheSword0" });
                break;
            case ItansShoppe.EItemSelected.Portal:
                StartTextSequence(new string[] { "ItanTriesToSellThePortalWand0" });
                break;
            case ItansShoppe.EItemSelected.Ice:
                StartTextSequence(new string[] { "ItanTriesToSellTheIceWand0" });
                break;
            case ItansShoppe.EItemSelected.Raft:
                // For the raft, the check looks only at the artifact flag. It reads the shoppe's
                // SelectedItem rather than item.
                if (HasEnoughMoneyToBuySelectedItem)
                    StartTextSequence(new string[] { "ItanTalksAboutTheRaftWithArtifact" });
                else
                    StartTextSequence(new string[] { "ItanTalksAboutTheRaft" });
                break;
        }
    }

    /// <summary>
    /// Starts dialogue and reports the result. It returns true only when the selection is
    /// affordable, and false on None, an unaffordable item or an unknown value. Coins and profile
    /// are not changed in this method.
    /// </summary>
    public bool TryToBuySelectedItem()
    {
        if (SelectedItem == ItansShoppe.EItemSelected.None)
            return false;

        if (HasEnoughMoneyToBuySelectedItem)
        {
            switch (SelectedItem)
            {
                case ItansShoppe.EItemSelected.Fire:
                    StartTextSequence(new string[] { "ItanTriesToSellTheSword1" });
                    break;
                case ItansShoppe.EItemSelected.Portal:
                    StartTextSequence(new string[] { "ItanTriesToSellThePortalWand1" });
                    break;
                case ItansShoppe.EItemSelected.Ice:
                    StartTextSequence(new string[] { "ItanTriesToSellTheIceWand1" });
                    break;
                case ItansShoppe.EItemSelected.Raft:
                    StartTextSequence(new string[] { "ItanTriesToSellTheRaft" });
                    break;
                default:
                    return false;
            }

            return true;
        }

        // Failing on the raft shows two bubbles 3.6 seconds apart; other items show one
        // not-enough-money bubble.
        if (SelectedItem == ItansShoppe.EItemSelected.Raft)
            StartTextSequence(new string[] { "ItanTriesToSellTheRaftWithoutArtifact0", "ItanTriesToSellTheRaftWithoutArtifact1" });
        else
            StartTextSequence(new string[] { "ItanNotEnoughMoney" });

        return false;
    }

    private void StartTextSequence(string[] textVariables)
    {
        if (_packedSprite.CurAnimIndex != 1)
            _packedSprite.PlayAnim(1);

        // Each bubble gives four seconds of talking, so two bubbles give 8 seconds.
        talkTime = textVariables.Length * 4f;

        // A running sequence is stopped first, so a new choice replaces dialogue partway through.
        if (IsTextSequenceSequencing)
        {
            textSequenceCoroutine.Stop();
            textSequenceCoroutine = null;
        }

        textSequenceCoroutine = Services.CoroutineManager.StartCoroutine(ShowTextSequence(textVariables));
    }

    /// <summary>
    /// Acts only when no sequence is running. Setting talkTime to 0.01 makes the next Tick that
    /// subtracts at least that much return the sprite to animation 0.
    /// </summary>
    public void Silence()
    {
        if (textSequenceCoroutine == null)
        {
            _speechBubble.Deactivate(false);
            talkTime = 0.01f;
        }
    }

    private IEnumerator ShowTextSequence(string[] textVariables)
    {
        int numBubbles = textVariables.Length;

        for (int i = 0; i < numBubbles; ++i)
        {
            _speechBubble.Deactivate(false);

            // HACK: Wait for SpeechBubble.Updater to deactivate SpeechBubble.
            yield return null;
            // HACK: Wait another frame for the 'last text' delay to catch up
            yield return null;

            // Each text waits until the bubble reports Ended before it is activated.
            while (!_speechBubble.Ended)
                yield return null;

            _speechBubble.Activate(textVariables[i]);

            _speechBubble.SetTail(transform);

            // See if there's any more dialog to show.
            if (i + 1 < numBubbles)
                yield return Core.Utility.Coroutines.WaitForTime(_timeForEachBubble);
        }

        // The handle is cleared before the final two frames. IsTextSequenceSequencing therefore
        // turns false, and Silence can act, while the coroutine still runs.
        textSequenceCoroutine = null;

        yield return null;
        yield return null;
    }
}
