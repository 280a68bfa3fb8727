/*
 * Keeps a lazily created, scene-persistent handler list for the back action; Escape invokes the
 * most recently pushed handler.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;


public class BackButton : MonoBehaviour {

    private static BackButton instance = null;

	private static BackButton Instance
	{
		get
		{
			if (instance == null)
			{
				// An existing BackButton in the scene is reused before a new one is created.
				instance = FindObjectOfType(typeof(BackButton)) as BackButton;
				if (instance == null)
				{
					GameObject go = new GameObject("BackButton");
					instance = go.AddComponent<BackButton>();
                    DontDestroyOnLoad(instance);

				}
			}
			return instance;
		}
	}

    public delegate void OnBackFunc();

    public static void PushBackAction(OnBackFunc func)
    {
        // Creates the instance on first use; the same handler may be pushed more than once.
        Instance.backStack.Add(func);
    }

    public static void PopBackAction(OnBackFunc func)
    {
        // Never creates the instance; List.Remove drops the first matching entry, which need not
        // be the top.
        if (instance != null)
            instance.backStack.Remove(func);
    }

    private List<OnBackFunc> backStack = new List<OnBackFunc>();

    void Update()
    {
		// Only the top handler runs and it is not removed, so it must pop itself to expose the one
		// below.
		if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) && backStack.Count > 0)
            backStack[backStack.Count - 1]();
    }
}
