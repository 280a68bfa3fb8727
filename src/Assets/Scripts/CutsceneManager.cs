/*
 * Plays numbered cutscenes at most once per active profile. Trigger checks and marks the profile's
 * watched flag, then DoTrigger stops the player over two frames. StartCutscene then takes either
 * an immediate or a delayed path, and both load the scene named "Cut" plus number plus suffix
 * additively. Pauser is told PreCutscene before the player is stopped, and Cutscene once the
 * loading coroutine has been started. IsAboutToCutscene is true from the start of DoTrigger until
 * just before StartCutscene is called.
 */
using System.Collections;
using Coroutines;
using Core;
using Core.Utility;
using UnityEngine;

/// <summary>
/// - Keeps track of whether cutscenes have been watched by any given profile.
/// - Triggers cutscenes.
/// </summary>
public class CutsceneManager : MonoBehaviour
{
  public int UpdateOrder
  {
    get { return StartOrder; }
  }

  public int StartOrder
  {
    get { return Constants.StartupOrder.AudioManager; }
  }

  public bool IsAboutToCutscene { get; private set; }

  public void Trigger(int number, Vector3? position = null, string end = "", float delay = 0f, bool ignoreLength = false, bool skipCameraMovement = false)
  {
    if (Constants.LocalDebug.IgnoreCutscenes)
    {
      return;
    }

    Player player = Services.Player;
    if (player != null && player.IsDying)
    {
      return;
    }

    // Watched flags are indexed from zero while cutscene numbers start at one, so Trigger(3)
    // checks and sets index 2 and, with end "b", loads scene "Cut3b".
    if (Services.ProfileManager.ActiveProfile.IsCutsceneWatched(number - 1) == false)
    {
      // The cast drops z, and the threshold is a squared distance: a position 2 units away gives 4
      // < 9 and is skipped, while 4 units away gives 16 and plays. A skipped trigger is not marked
      // watched, so a later call can still play it.
      if (ignoreLength == false && position != null && (((Vector2)position - Services.Player.Position).sqrMagnitude < 3 * 3))
      {
        // Cutscene is too close, don't play
      }
      else
      {
        // The flag is set before the coroutine runs, so a second Trigger with the same number in
        // the same frame finds it watched and does nothing.
        Services.ProfileManager.ActiveProfile.SetCutsceneWatched(number - 1, true);
        Services.CoroutineManager.StartCoroutine(DoTrigger(number, position, end, delay, ignoreLength, skipCameraMovement));
      }
    }
  }

  private IEnumerator DoTrigger(int number, Vector3? position = null, string end = "", float delay = 0f, bool ignoreLength = false, bool skipCameraMovement = false)
  {
    IsAboutToCutscene = true;

    yield return null;

    Pauser.PreCutscene();

    // We do not want the character to move a few pixels after the cutscene.
    Services.Player.Animator.MoveDirection = Vector2.zero;
    Services.Player.Animator.State = PlayerAnimation.Standing;

    yield return null;

    IsAboutToCutscene = false;
    StartCutscene("Cut" + number + end, position, delay, skipCameraMovement);
  }

  public void StartCutscene(string name, Vector3? position = null, float delay = 0f, bool skipCameraMovement = false)
  {
    // A delay of exactly zero starts the loading coroutine now. Any other value goes through Wait,
    // which itself runs on the default layer and starts the same layer-Five coroutine once the
    // delay has passed.
    if (delay == 0f)
    {
      if (skipCameraMovement)
      {
        Services.CoroutineManager.StartCoroutine(CutsceneWithoutCameraMovement(name), null, CoroutineLayer.Five);
        Pauser.Cutscene();
      }
      else
      {
        Services.CoroutineManager.StartCoroutine(CutsceneWithCameraMovement(name, position), null, CoroutineLayer.Five);
        Pauser.Cutscene();
      }
    }
    else
    {
      if (skipCameraMovement)
      {
        Services.CoroutineManager.StartCoroutine(Wait(name, position, delay, skipCameraMovement));
      }
      else
      {
        Services.CoroutineManager.StartCoroutine(Wait(name, position, delay));
      }
    }
  }

  private IEnumerator Wait(string name, Vector3? position = null, float delay = 0f, bool skipCameraMovement = false)
  {
    yield return Core.Utility.Coroutines.WaitForTime(delay, UpdateLayer.Ten);

    if (skipCameraMovement)
    {
      Services.CoroutineManager.StartCoroutine(CutsceneWithoutCameraMovement(name), null, CoroutineLayer.Five);
    }
    else
    {
      Services.CoroutineManager.StartCoroutine(CutsceneWithCameraMovement(name, position), null, CoroutineLayer.Five);
    }

    Pauser.Cutscene();
  }

  private IEnumerator CutsceneWithCameraMovement(string name, Vector3? position = null, float delay = 0f)
  {
    yield return null;

    // Nothing in this class sets IsDetached back, so the camera stays detached after the scene
    // load.
    Services.WorldCamera.IsDetached = true;

    // Wait for camera movement to finish
    yield return Services.WorldCamera.CameraMovementTo(position, 0.7f);

    yield return null;

    Application.LoadLevelAdditive(name);
  }

  private IEnumerator CutsceneWithoutCameraMovement(string name, float delay = 0f)
  {
    yield return null;

    Application.LoadLevelAdditive(name);
  }
}
