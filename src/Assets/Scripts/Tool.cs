/*
 * Base for player tools. Use stops any previous run, then starts a using coroutine and a separate
 * cooldown coroutine. The using coroutine calls BeginUsing, switches to or restarts the use
 * animation, and waits on the subclass's GetUsingCoroutine. Afterwards it sets the player back to
 * Standing unless the player is dying. InUse stays true while the using coroutine field is set.
 * Abort stops both coroutines and then calls the Aborted hook.
 */
using Core;
using Core.Utility;
using Coroutines;
using UnityEngine;

/// <summary>
/// Tool item use by player character.
/// </summary>
/// <remarks>
/// "Tool" includes anything that occupies the active item button slot (not boots or coats).
/// </remarks>
public abstract class Tool : MonoBehaviour
{
	private ICoroutineID			usingCoroutine;
    private ICoroutineID			cooldownCoroutine;

    /// <summary>
    /// Set in BeginUsing, so an override that skips the base call leaves Cancelable measuring from
    /// an older use. Example: with CancelTime 0.3 and a use at 10.0, Cancelable becomes true after
    /// 10.3 seconds of real time. Before any use the value is zero.
    /// </summary>
    private float                   lastUseTime;

    // Status
    private bool        			isUnlocked;

    protected abstract PlayerAnimation UseAnimation { get; }
    protected abstract float CooldownTime           { get; }
    protected abstract string UseSoundName          { get; }
    protected abstract float CancelTime             { get; }

    public bool IsReady  { get {return Cancelable; } }
    public bool InUse    { get { return (usingCoroutine != null);} }
    /// <summary>
    /// A tool that is unlocked still counts as locked while TemporaryBlock is set.
    /// </summary>
    public bool IsUnlocked	{ get { return isUnlocked && !TemporaryBlock; } }
    public bool Cancelable { get { return Time.realtimeSinceStartup - lastUseTime > CancelTime; } }
    public bool TemporaryBlock { get; set; }

    public bool Unlocked
    {
        get { return isUnlocked; }
    }

    protected PlayerAnimator Animator
    {
        get { return Services.Player.Animator; }
    }

    /// <summary>
    /// Initializes the tool.
    /// </summary>
    public virtual void Initialize()
    {
        isUnlocked = false;
    }

    public void Use(Direction toolDirection)
    {
        // Stopping the previous run first means pressing Use again restarts both the use and the
        // cooldown instead of running two of each.
        usingCoroutine.Stop();
        usingCoroutine = Services.CoroutineManager.StartCoroutine(Using(toolDirection), UsingFinalizer);
        cooldownCoroutine.Stop();
        cooldownCoroutine = Services.CoroutineManager.StartCoroutine(Cooldown());
    }

    private System.Collections.IEnumerator Using(Direction toolDirection)
    {
        BeginUsing(toolDirection);

        if (Animator.State == UseAnimation)
        {
            // If the use animation is already playing, it is restarted; setting the same state
            // again would not replay it from the start.
            Animator.Restart();
        }
        else
        {
            Animator.State = UseAnimation;
        }

        yield return GetUsingCoroutine(toolDirection);

        if (!Services.Player.IsDying)
        {
            Animator.State = PlayerAnimation.Standing;
        }
        // Clearing the field is what makes InUse become false once the use has finished normally.
        usingCoroutine = null;
    }

    protected virtual void BeginUsing(Direction toolDirection)
    {
        lastUseTime = Time.realtimeSinceStartup;
    }

    protected abstract System.Collections.IEnumerator GetUsingCoroutine(Direction toolDirection);

    protected virtual void UsingFinalizer(ICoroutineID id)
    {
    }

    private System.Collections.IEnumerator Cooldown()
    {
        yield return Core.Utility.Coroutines.WaitForTime(CooldownTime, UpdateLayer.Player);
        // Cleared when the wait ends; Abort also clears it.
        cooldownCoroutine = null;
    }

    protected virtual void Aborted()
    {
    }

    public void Abort()
    {
        cooldownCoroutine.Stop();
        usingCoroutine.Stop();

        // Fields are nulled after stopping, so InUse reads false right after Abort.
        cooldownCoroutine = null;
        usingCoroutine = null;

        Aborted();
    }

    public void Unlock()
    {
        isUnlocked = true;
    }
}
