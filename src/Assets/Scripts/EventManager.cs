/*
 * Maps string commands to lists of ITriggeredEventExecutor objects so that RunCommand can call
 * every executor registered under a command. The static Add, Remove and RunCommand all go through
 * the instance set by Initialize. They therefore work only after Awake has created the dictionary
 * and Initialize has run, and not after Cleanup clears the instance. The object also registers
 * with the update manager and, one frame after Initialize, with the world, but its tick and
 * transition callbacks do nothing.
 */
using System.Collections.Generic;
using World.Interfaces;

public class EventManager : UnityEngine.MonoBehaviour, Core.IUpdatable, IWorldObject
{
    private static EventManager instance = null;

    private void Awake()
    {
        Core.Utility.Components.ShowErrorOnMultipleInstances(this);
        Core.UpdateManager.Add(this, Core.UpdateLayer.Zero);

        this.executors = new Dictionary<string, List<ITriggeredEventExecutor>>();
    }

    public void Initialize()
    {
        instance = this;

        StartCoroutine(Init());
    }

    private Dictionary<string, List<ITriggeredEventExecutor>> executors;

    public int UpdateOrder { get { return StartOrder; } }

    public int StartOrder { get { return Core.Constants.StartupOrder.AudioManager; } }

    private System.Collections.IEnumerator Init()
    {
        yield return null;

        Services.World.AddObject(this);
    }

    public void Cleanup()
    {
        instance = null;
    }

    public void Tick()
    {
    }

    public void LateTick()
    {
    }

    public void PreRoomTransitionBegin(World.Interfaces.ITransportationObject triggeredObject, bool restartingRoom)
    {
    }

    public void PreRoomTransitionTick(float f)
    {
    }

    public void PreRoomTransitionEnd()
    {
    }

    public void RoomTransitionBegin(World.Interfaces.ITransportationObject triggeredObject)
    {
    }

    public void RoomTransitionTick(float f)
    {
    }

    public void RoomTransitionEnd()
    {
    }

    public void ZoneTransitionBegin(World.Interfaces.ITransportationObject triggeredObject, bool restartingRoom)
    {
    }

    public void ZoneTransitionFadeOutTick(float f)
    {
    }

    public void ZoneTransitionFadeOutEnd()
    {
    }

    public void ZoneTransitionFadeInBegin()
    {
    }

    public void ZoneTransitionFadeInTick(float f)
    {
    }

    public void ZoneTransitionEnd()
    {
    }

    /// <summary>
    /// Duplicates are ignored within one command, but the same executor may be listed under several
    /// commands; the first Add for a command creates its list.
    /// </summary>
    public static void Add(string command, ITriggeredEventExecutor executor)
    {
        if (instance.executors.ContainsKey(command))
        {
            if (instance.executors[command].Contains(executor) == false)
            {
                instance.executors[command].Add(executor);
            }
        }
        else
        {
            instance.executors.Add(command, new List<ITriggeredEventExecutor>());
            instance.executors[command].Add(executor);
        }
    }

    /// <summary>
    /// Removing a pair that is not registered does nothing. A list emptied this way stays in the
    /// dictionary, so RunCommand for that command then calls no executor and logs nothing.
    /// </summary>
    public static void Remove(string command, ITriggeredEventExecutor executor)
    {
        if (instance.executors.ContainsKey(command) && instance.executors[command].Contains(executor))
        {
            instance.executors[command].Remove(executor);
        }
    }

    public static void RunCommand(string command, ITriggerGroup triggerGroup)
    {
        if (instance.executors.ContainsKey(command))
        {
            // Executors run in the order they were added. An Execute that adds a new executor or
            // removes one for this command changes the list during the foreach, which List
            // enumeration rejects with an exception.
            foreach (ITriggeredEventExecutor executor in instance.executors[command])
            {
                executor.Execute(command, triggerGroup);
            }
        }
        else
        {
            UnityEngine.Debug.Log(string.Format("No listeners for the [{0}] event.", command));
        }
    }
}
