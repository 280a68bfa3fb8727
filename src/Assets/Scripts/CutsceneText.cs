/*
 * Sets the cutscene's displayed line on a ConfigText, either at once or, when the delay is
 * positive, from a coroutine that waits that many seconds first.
 */
using System.Collections;
using Core;
using UnityEngine;
using Core.Utility;

public class CutsceneText : MonoBehaviour {
    [SerializeField]
    private ConfigText _realText;
    
    public void SetText(string text, float delay = 0) {
        if (delay > 0f) {
            Services.CoroutineManager.StartCoroutine(SettingText(text, delay));
        } else {
            _realText.String = text;
        }
    }

    private IEnumerator SettingText(string text, float delay) {
        yield return Core.Utility.Coroutines.WaitForTime(delay);

        _realText.String = text;
    }
}
