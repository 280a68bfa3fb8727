/*
 * Fades a serialized overlay in or out by driving its Multiplier between 0 and 1. FadeIn and
 * FadeOut only start the Fade iterator on the shared coroutine manager and return at once, so the
 * ramp advances one step per yielded frame.
 */
using UnityEngine;
using Core;
using Core.Animation;
using System.Collections;
using System.Collections.Generic;
using Core.Utility;

[RequireComponent(typeof(Camera))]
public class PostProcessCamera : MonoBehaviour
{
    public Overlay Overlay {
        get {
            return _overlayShader;
        }
    }

    public void FadeOut(float time)
    {
        Services.CoroutineManager.StartCoroutine(Fade(time, false));
    }
    public void FadeIn(float time)
    {
        Services.CoroutineManager.StartCoroutine(Fade(time, true));
    }
    public IEnumerator Fade(float time, bool fadeIn)
    {
        if (fadeIn)
        {
            float counter = 0.0f;
            // The counter grows before the test. With time 1 and elapsed 0.25 the multiplier goes
            // 0.25, 0.5, 0.75, then the loop exits and it is pinned to 1. A time of zero or less
            // goes straight to 1.
            while ((counter += Constants.Elapsed) < time)
            {
                Overlay.Multiplier = counter / time;
                yield return null;
            }
            Overlay.Multiplier = 1.0f;
            yield return null;
        }
        else
        {
            // This mirrors the fade in: time 1 at elapsed 0.25 gives 0.75, 0.5, 0.25, then 0. A
            // time of zero or less goes straight to 0.
            float counter = time;
            while ((counter -= Constants.Elapsed) > 0.0f)
            {
                Overlay.Multiplier = counter / time;
                yield return null;
            }
            Overlay.Multiplier = 0.0f;
            yield return null;
        }
    }

    [SerializeField]
    private Overlay _overlayShader;
}
