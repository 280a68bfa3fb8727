/*
 * Runs a memory sample on the first frame and again whenever the Profile button is pressed, then
 * pauses the editor four frames later. Profile ignores a few game types and strings, scans five
 * game assemblies for statics, and prints every source that references an object whose type comes
 * from those assemblies or the Unity engine.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using World;
using World.Construction;
using Core;

public class ProfileGameObjectStarter : MonoBehaviour
{
    bool profile;
    /// <summary>
    /// -1 means no pause is pending; Update counts down each frame and calls Debug.Break on
    /// reaching 0.
    /// </summary>
    int pause;

    void Awake()
    {
        profile = true;
        pause = -1;
    }

    void OnGUI()
    {
        if (GUILayout.Button("Profile"))
            profile = true;
    }

    void Update()
    {
        pause--;
        if (pause == 0)
        {
            pause = -1;
            Debug.Break();
        }
        if (profile)
        {
            profile = false;
            // Decremented at the start of each following Update: it reads 3, 2, 1, then 0 on the
            // fourth frame, when the break happens.
            pause = 4;
            Profile();
        }
    }

    public static void Profile()
    {
        List<Type> ignored = new List<Type>();
        ignored.Add(typeof(FileTile));
        ignored.Add(typeof(FileTile[]));
        ignored.Add(typeof(World.Construction.Parser));
        ignored.Add(typeof(Variable));
        ignored.Add(typeof(Variable[]));
        // Excluding both string and string[] means string fields and string arrays add no edges.
        ignored.Add(typeof(string));
        ignored.Add(typeof(string[]));

        List<Assembly> assemblies = new List<Assembly>();
        assemblies.Add(Assembly.GetAssembly(typeof(Constants)));
        assemblies.Add(Assembly.GetAssembly(typeof(Coroutines.Manager)));
        assemblies.Add(Assembly.GetAssembly(typeof(Input.Manager)));
        assemblies.Add(Assembly.GetAssembly(typeof(RoomSetupData)));
        assemblies.Add(Assembly.GetAssembly(typeof(Fishbun)));

        MemoryReflection memoryReflection = new MemoryReflection(ignored, assemblies);
        memoryReflection.SampleApplication();

        HashSet<Type> printTypes = new HashSet<Type>();

        //We want to print info about our entire application and unity types
        foreach (var assembly in assemblies)
            foreach (var type in assembly.GetTypes())
                printTypes.Add(type);

        var unityTypes = Assembly.GetAssembly(typeof(MonoBehaviour)).GetTypes();

        foreach (var unityType in unityTypes)
            printTypes.Add(unityType);

        memoryReflection.PrintInformation(printTypes);
    }

}
