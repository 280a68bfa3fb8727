using UnityEngine;

public class QuitListener : MonoBehaviour {
    public delegate void OnQuitFunc();

    static QuitListener currInstance = null;
    event OnQuitFunc OnQuit;

    void OnApplicationQuit() {
        if (this.OnQuit != null)
            this.OnQuit();
    }

    /// <summary>
    /// Created on first use. DontDestroyOnLoad keeps it across scene loads so registered listeners
    /// still fire at quit.
    /// </summary>
    static QuitListener Instance { 
        get {
            if (currInstance == null)
            {
                GameObject go = new GameObject("QuitListener");
                currInstance = go.AddComponent<QuitListener>();
                GameObject.DontDestroyOnLoad(currInstance);
            }
            return currInstance;
        }
    }

    public static void AddListener(OnQuitFunc func)
    {
        Instance.OnQuit += func;
    }

    public static void RemoveListener(OnQuitFunc func)
    {
        Instance.OnQuit -= func;
    }
}
