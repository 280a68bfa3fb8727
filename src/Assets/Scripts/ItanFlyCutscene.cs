/*
 * Plays a timed flight cutscene that carries the _ittleDew and _tippsie sprites from a fixed start
 * point to one of three destinations. DoCutscene locks pausing, stores the destination and starts
 * Flight. Flight drives the camera zoom and launches Move, ScaleIttle and RotateIttle as separate
 * coroutines that all write the same two transforms. Flight sets Done about nine seconds after it
 * starts, and callers poll that property. When Done turns true, pausing is still locked and the
 * HUD camera is still off. Hide deactivates the world graphic and both sprites.
 */
using System.Collections;
using Core;
using Core.Utility;
using Coroutines;
using UnityEngine;
using World.Interfaces;

public class ItanFlyCutscene : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer _worldGraphic;
    [SerializeField]
    private PackedSprite _ittleDew;
    [SerializeField]
    private PackedSprite _tippsie;
    [SerializeField]
    private Camera _camera;
    [SerializeField]
    private AudioSource _flyToForest;
    [SerializeField]
    private AudioSource _flyToTemple;
    [SerializeField]
    private AudioSource _flyToVolcano;

    /// <summary>
    /// DoCutscene sets this, and Flight, Move and ScaleIttle read it to pick the sound, the path
    /// and the landing particles. A value that matches none of their three cases plays no sound,
    /// moves nothing and spawns no landing effect.
    /// </summary>
    private ETeleportDestinations? destination;

    public bool Done { get; private set; }

    public void Hide()
    {
        Misc.SetActiveRecursively(_worldGraphic.gameObject, false);
        Misc.SetActiveRecursively(_ittleDew.gameObject, false);
        Misc.SetActiveRecursively(_tippsie.gameObject, false);
    }

    public void DoCutscene(ETeleportDestinations destination)
    {
        PauseMenuController.LockPausing("fly");
        // Done is cleared before the new run starts, so a caller polling it doesn't see the
        // previous run's result.
        Done = false;
        this.destination = destination;
        Services.CoroutineManager.StartCoroutine(Flight());
    }

    private IEnumerator Flight()
    {
        // The camera keeps its current depth, so only x and y change. These start positions match
        // the ones Move begins from, so Move's first frame doesn't jump.
        float camDepth = _camera.transform.localPosition.z;

        Vector3 camItanPos = new Vector3(1.07f, -2.25f, camDepth);

        Vector3 ittleItanPos = new Vector3(1.1f, -2.34f, -0.1f);

        float cameraSizeStart = _camera.orthographicSize;
        // The zoom doubles the orthographic size and later returns it. With a size of 5, the view
        // widens to 10 over the first three seconds and narrows back to 5 afterwards.
        float cameraSizeEnd = _camera.orthographicSize * 2;

        _camera.transform.localPosition = camItanPos;

        _ittleDew.transform.localPosition = ittleItanPos;

        _tippsie.transform.localPosition = ittleItanPos;

        Services.HUDCamera.gameObject.active = false;

        Misc.SetActiveRecursively(_worldGraphic.gameObject, true);
        Misc.SetActiveRecursively(_ittleDew.gameObject, true);
        Misc.SetActiveRecursively(_tippsie.gameObject, true);

        _ittleDew.PlayAnim("Fly");
        _tippsie.PlayAnim("Fly");

        switch (destination)
        {
            case ETeleportDestinations.Forest:
                Services.AudioManager.PlayOneShot(_flyToForest);
                break;
            case ETeleportDestinations.Temple:
                Services.AudioManager.PlayOneShot(_flyToTemple);
                break;
            case ETeleportDestinations.Volcano:
                Services.AudioManager.PlayOneShot(_flyToVolcano);
                break;
        }

        // The scale-up runs alongside the zoom. RotateIttle never ends by itself, so its handle is
        // kept and stopped at the end.
        Services.CoroutineManager.StartCoroutine(ScaleIttle(true, 3));

        var rotations = Services.CoroutineManager.StartCoroutine(RotateIttle());

        bool hasStartedMove = false;
        var timer = new Timer(3);
        while (!timer.Done)
        {
            var percent = timer.Percent;

            _camera.orthographicSize = Misc.SmoothStep(cameraSizeStart, cameraSizeEnd, percent);

            // Move starts on the first frame past one second, and the flag keeps it from starting
            // again. Its six-second flight outlasts this three-second loop and ends at about seven
            // seconds.
            if (!hasStartedMove && timer.CurrentTime > 1)
            {
                Services.CoroutineManager.StartCoroutine(Move());
                hasStartedMove = true;
            }

            yield return null;
        }

        // From here, the four-second shrink runs from about 3 to 7 seconds. After a one-second
        // wait, the zoom back in runs from about 4 to 7 seconds. Both therefore finish close to
        // when Move arrives.
        Services.CoroutineManager.StartCoroutine(ScaleIttle(false, 4));
        yield return Core.Utility.Coroutines.WaitForTime(1);
        timer.Restart(3);
        while (!timer.Done)
        {
            var percent = timer.Percent;
            _camera.orthographicSize = Misc.SmoothStep(cameraSizeEnd, cameraSizeStart, percent);
            yield return null;
        }

        timer.Destroy();

        // Rotation runs for two more seconds after the zoom ends. Stopping it is the last step
        // before Done is set.
        yield return Core.Utility.Coroutines.WaitForTime(2);

        rotations.Stop();

        Done = true;
    }

    /// <summary>
    /// Each frame moves the camera and _ittleDew along eased straight lines from the start point to
    /// the chosen destination over six seconds, while _tippsie follows a curve.
    /// </summary>
    private IEnumerator Move()
    {
        float camDepth = _camera.transform.localPosition.z;

        Vector3 camItanPos = new Vector3(1.07f, -2.25f, camDepth);
        Vector3 camVolcanoPos = new Vector3(-8.04f, 2.2f, camDepth);
        Vector3 camForestPos = new Vector3(7.55f, 3.48f, camDepth);
        Vector3 camTemplePos = new Vector3(8.61f, -4.1f, camDepth);

        Vector3 ittleItanPos = new Vector3(1.1f, -2.34f, -0.1f);
        Vector3 ittleVolcanoPos = new Vector3(-7.84f, 4.55f, -0.1f);
        Vector3 ittleForestPos = new Vector3(7.76f, 4.47f, -0.1f);
        Vector3 ittleTemplePos = new Vector3(8.56f, -3.21f, -0.1f);

        // The first pass doesn't yield, so positions are set on the same frame Move starts. Later
        // passes wait a frame before they sample the timer.
        bool first = true;
        var timer = new Timer(6);
        while (!timer.Done)
        {
            if (!first)
                yield return null;
            first = false;

            var percent = timer.Percent;
            switch (destination)
            {
                case ETeleportDestinations.Forest:
                    _camera.transform.localPosition = Misc.SmoothStep(camItanPos, camForestPos, percent);
                    _ittleDew.transform.localPosition = Misc.SmoothStep(ittleItanPos, ittleForestPos, percent);
                    // The control point for _tippsie's curve is the midpoint of start and end
                    // shifted by (-3, 3). For Forest, the midpoint (4.43, 1.065) becomes (1.43,
                    // 4.065), so _tippsie bows toward that point and away from _ittleDew's
                    // straight line.
                    _tippsie.transform.localPosition = Misc.QuadraticBezierCurve(ittleItanPos,
                        (ittleItanPos + ittleForestPos) * 0.5f + new Vector3(-3, 3, 0), ittleForestPos, percent);
                    break;
                case ETeleportDestinations.Volcano:
                    _camera.transform.localPosition = Misc.SmoothStep(camItanPos, camVolcanoPos, percent);
                    _ittleDew.transform.localPosition = Misc.SmoothStep(ittleItanPos, ittleVolcanoPos, percent);
                    _tippsie.transform.localPosition = Misc.QuadraticBezierCurve(ittleItanPos,
                        (ittleItanPos + ittleVolcanoPos) * 0.5f + new Vector3(-3, 3, 0), ittleVolcanoPos, percent);
                    break;
                case ETeleportDestinations.Temple:
                    _camera.transform.localPosition = Misc.SmoothStep(camItanPos, camTemplePos, percent);
                    _ittleDew.transform.localPosition = Misc.SmoothStep(ittleItanPos, ittleTemplePos, percent);
                    _tippsie.transform.localPosition = Misc.QuadraticBezierCurve(ittleItanPos,
                        (ittleItanPos + ittleTemplePos) * 0.5f + new Vector3(-3, 3, 0), ittleTemplePos, percent);
                    break;
            }
        }

        timer.Destroy();
    }

    /// <summary>
    /// Grows both sprites from 0.2 to 3.5, or shrinks them back, over time seconds with eased
    /// steps; the z scale stays 0. Growing first spawns an eject particle effect at _ittleDew's
    /// position, which is destroyed after five seconds.
    /// </summary>
    private IEnumerator ScaleIttle(bool up, float time)
    {
        Vector3 startScale = new Vector3(0.2f, 0.2f, 0);
        Vector3 topScale = new Vector3(3.5f, 3.5f, 0);

        if (up)
        {
            var eject = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneEject");
            eject.transform.position = _ittleDew.transform.position;
            UnityEngine.Object.Destroy(eject.gameObject, 5);
        }

        // Like Move, the first pass skips the wait, so the scale applies on the frame the
        // coroutine starts.
        bool first = true;
        var timer = new Timer(time);
        while (!timer.Done)
        {
            if (!first)
                yield return null;
            first = false;

            var percent = timer.Percent;
            if (up)
            {
                _ittleDew.transform.localScale = Misc.SmoothStep(startScale, topScale, percent);
                _tippsie.transform.localScale = Misc.SmoothStep(startScale, topScale, percent);
            }
            else
            {
                _ittleDew.transform.localScale = Misc.SmoothStep(topScale, startScale, percent);
                _tippsie.transform.localScale = Misc.SmoothStep(topScale, startScale, percent);
            }
        }
        timer.Destroy();

        // After shrinking, the scale is forced to zero so both sprites vanish. One landing effect
        // per sprite is then spawned at that sprite's current position, and each effect is
        // destroyed after five seconds.
        if (!up)
        {
            _ittleDew.transform.localScale = Vector3.zero;
            _tippsie.transform.localScale = Vector3.zero;

            Transform ittleLanding;
            Transform tippsieLanding;
            switch (destination)
            {
                case ETeleportDestinations.Forest:
                    ittleLanding = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandForest");
                    ittleLanding.transform.position = _ittleDew.transform.position;

                    tippsieLanding = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandForest");
                    tippsieLanding.transform.position = _tippsie.transform.position;

                    UnityEngine.Object.Destroy(ittleLanding.gameObject, 5);
                    UnityEngine.Object.Destroy(tippsieLanding.gameObject, 5);
                    break;
                case ETeleportDestinations.Temple:
                    ittleLanding = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandTemple");
                    ittleLanding.transform.position = _ittleDew.transform.position;

                    tippsieLanding = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandTemple");
                    tippsieLanding.transform.position = _tippsie.transform.position;

                    UnityEngine.Object.Destroy(ittleLanding.gameObject, 5);
                    UnityEngine.Object.Destroy(tippsieLanding.gameObject, 5);
                    break;
                case ETeleportDestinations.Volcano:
                    ittleLanding = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandVolcano");
                    ittleLanding.transform.position = _ittleDew.transform.position;

                    tippsieLanding = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandVolcano");
                    tippsieLanding.transform.position = _tippsie.transform.position;

                    UnityEngine.Object.Destroy(ittleLanding.gameObject, 5);
                    UnityEngine.Object.Destroy(tippsieLanding.gameObject, 5);
                    break;
            }
        }
    }

    /// <summary>
    /// Spins _ittleDew 5 degrees and _tippsie 1.5 degrees the other way about z on every frame, so
    /// the spin speed follows the frame rate. The loop runs until Flight stops its handle.
    /// </summary>
    private IEnumerator RotateIttle()
    {
        while (true)
        {
            _ittleDew.transform.Rotate(0, 0, 1 * 5);
            _tippsie.transform.Rotate(0, 0, -1 * 1.5f);
            yield return null;
        }
    }
}
