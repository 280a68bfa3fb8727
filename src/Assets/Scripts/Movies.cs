/*
 * Starts an asynchronous scene load once, on the first frame SwitchScene is true, loading
 * additively or replacing the scene according to LoadAdditive. When UseDemo is set and the
 * platform check passes, DemoNextScene is loaded unless the full game was bought.
 */
using UnityEngine;
using System.Collections;

public class Movies : MonoBehaviour
{
    public bool SwitchScene;
    public bool LoadAdditive;
    public bool UseDemo;
    bool alreadySwitching;
    public string NextScene = "SceneName";
    public string DemoNextScene = "SceneName";

    void Awake()
    {
        alreadySwitching = false;
    }

    void Update()
    {
        if (SwitchScene && !alreadySwitching)
        {
            StartCoroutine(Next());
            // Keeps later frames from starting a second load while SwitchScene stays true; it is
            // never reset, so each instance switches at most once.
            alreadySwitching = true;
        }
    }

    IEnumerator Next()
    {
        AsyncOperation async = null;
        if (LoadAdditive)
        {
            if (UseDemo && Platform.IsOuya)
            {
                async = Application.LoadLevelAdditiveAsync(Platform.BoughtFullgame ? NextScene : DemoNextScene);
            }
            else
            {
                async = Application.LoadLevelAdditiveAsync(NextScene);
            }
        }
        else
        {
            if (UseDemo && Platform.IsOuya)
            {
                async = Application.LoadLevelAsync(Platform.BoughtFullgame ? NextScene : DemoNextScene);
            }
            else
            {
                async = Application.LoadLevelAsync(NextScene);
            }
        }
        // Yielding the AsyncOperation resumes the coroutine when loading finishes; nothing runs
        // after it.
        yield return async;
    }

}
