/*
 * Hosts the scene's Coroutines.Manager and advances it from Tick. The update system reaches this
 * object because Start registers it as UpdateManager.Coroutines. The manager is named after the
 * object and the loaded level, and it is disposed and cleared on destroy.
 */
using UnityEngine;
using Core;
using Coroutines;

public class CoroutineManager : MonoBehaviour, Core.IUpdatable
{
	public int UpdateOrder { get { throw new System.InvalidOperationException(); } } // never should get updated this way

	public int StartOrder { get { throw new System.InvalidOperationException(); } } // never should get inited this way
	
	[SerializeField] private int _runningCoroutines;
	
	public Coroutines.Manager Manager { get; private set; }
	
	private void Start()
	{
		Core.Utility.Components.ShowErrorOnMultipleInstances<CoroutineManager>(this);
		UpdateManager.Coroutines = this;

		Manager = new Coroutines.Manager(name + ":" + Application.loadedLevelName);

		Core.Utility.Misc.UnusedVariable(_runningCoroutines);
	}
	
	private void OnDestroy()
	{
		Manager.Dispose();
		Manager = null;
	}

	public void Initialize()
	{
		throw new System.InvalidOperationException();
	}
	
	public void Cleanup()
	{
		throw new System.InvalidOperationException();
	}

	public void Tick()
	{
		Manager.Tick();
		// Copies the running count into the serialized field so it can be watched in the
		// Inspector.
		if (_runningCoroutines != Manager.RunningCount)
			_runningCoroutines = Manager.RunningCount;
	}

	public void LateTick()
	{
	}
}
