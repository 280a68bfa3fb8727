/*
 * Routes short sound effects through per-layer lists so that whole groups of sounds can be paused
 * and resumed together. It also keeps one reverb zone under the world camera that matches the
 * active zone and floor. Each Play or PlayOneShot call clones a prefab AudioSource, scales its
 * volume by SoundMultiplier and hands it to DelayPlay. DelayPlay either starts the clone at once
 * or through a pausable coroutine registered in the same layer. One-shot clones are destroyed
 * after their clip length, and named calls can set a cooldown that LateTick counts down.
 * Initialize must run before any other call, because it allocates every list, the random generator
 * and the MusicPlayer.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utility;
using Core;
using World.Interfaces;

public class AudioManager : MonoBehaviour, IUpdatable, IWorldObject {
	/// <summary>
	/// Each value indexes audioLayers and delayedAudioInLayers.
	/// </summary>
	public enum AudioLayer
	{
		World,
		Map,
		PauseMenu,
		Chest,
		Player,
		Cutscene,
		Tippsie,
		Layer7,
		Layer8,
		Layer9,
		
		/// <summary>
		/// Equals the number of real layers, so it sizes the arrays in Initialize, and it also
		/// serves as the "no active layer" value in SwitchLayer.
		/// </summary>
		_NumLayers,
	}
	
	/// <summary>
	/// Maps a zone name to a reverb prefab for floor 0 plus optional prefabs for higher floors.
	/// </summary>
	[System.Serializable]
	public class ReverbZoneData
	{
		public AudioReverbZone zone;
		public AudioReverbZone[] additionalFloors;
		public string name = string.Empty;
		
		private bool HasAdditionalFloor(int index)
		{
			return (index >= 0 && index < additionalFloors.Length && additionalFloors[index] != null);
		}
		
		/// <summary>
		/// Floor 0 uses zone, and floor n uses additionalFloors[n-1] when that slot exists and is
		/// set, otherwise it falls back to zone. With two additional floors, index 2 gives
		/// additionalFloors[1], while index 3 or -1 gives zone.
		/// </summary>
		public AudioReverbZone GetFloor(int index)
		{
			if (index == 0 || !HasAdditionalFloor(index - 1))
				return zone;
			return additionalFloors[index - 1];
		}
	}
	
	public int UpdateOrder { get { return StartOrder; } }
	public int StartOrder { get { return Core.Constants.StartupOrder.AudioManager; } }
	
	/// <summary>
	/// Clamped to 0..1 and multiplied into each clone's volume only when the clone is created, so a
	/// change leaves sounds already playing as they are. A volume of 0.8 with a multiplier of 0.5
	/// plays at 0.4, and setting 1.7 stores 1.
	/// </summary>
	public static float SoundMultiplier {
		get { return _soundMultiplier; } 
		set { _soundMultiplier = Mathf.Clamp(value, 0f, 1f); } 
	}
	private static float _soundMultiplier = 1f;
	
	public static Transform Listener
	{ 
		get { return Services.WorldCamera.transform; }
	}
	
	private static bool ListenerExists
	{ get { return Services.WorldCamera != null; } }
	
	public MusicPlayer MusicPlayer { get; private set; }
	
	/* Editor */
	[SerializeField] private ReverbZoneData[] _reverbZones;
	
	/* Runtime */
	private AudioLayer currentLayer = AudioLayer._NumLayers;
	private AudioReverbZone reverbZone;
	private System.Random randomGenerator;
	
	/// <summary>
	/// One list per AudioLayer of the sources started through DelayPlay. Pause and Unpause act on
	/// these lists, and destroyed entries stay in them until TakeOutTrash runs.
	/// </summary>
	private List<AudioSource>[] audioLayers;
	/// <summary>
	/// Pending delay coroutines per layer, kept so that pausing a layer also holds back sounds that
	/// have not started yet. DelayedPlay removes its own ID once it reaches the end.
	/// </summary>
	private List<Coroutines.ICoroutineID>[] delayedAudioInLayers;
	
	/// <summary>
	/// Sources stopped by Pause, so that Unpause restarts only these and not sources that ended or
	/// were stopped elsewhere.
	/// </summary>
	private List<AudioSource> pausedSources;
	
	private void Awake()
	{
		Core.Utility.Components.ShowErrorOnMultipleInstances<AudioManager>(this);
		UpdateManager.Add(this);
	}
	
	private void OnDestroy()
	{	
		MusicPlayer.OnDestroy();
	}
	
	public void Cleanup()
	{
	}
	
	/// <summary>
	/// Pauses the previous layer and resumes the new one. Passing the layer that is already current
	/// pauses it and then resumes it straight away.
	/// </summary>
	public void SwitchLayer(AudioLayer layer)
	{
		if (currentLayer != AudioLayer._NumLayers)
			Pause(currentLayer);
		
		currentLayer = layer;
		
		if (currentLayer != AudioLayer._NumLayers)
			Unpause(currentLayer);
	}
	
	public void Pause(AudioLayer layer)
	{
		TakeOutTrash();
		
		// A source is recorded only if it was playing, so pausing the same layer twice adds
		// nothing the second time.
		foreach (AudioSource source in audioLayers[(int)layer])
		{
			if (source.isPlaying)
			{
				source.Pause();
				pausedSources.Add(source);
			}
		}
		
		foreach (Coroutines.ICoroutineID coroutine in delayedAudioInLayers[(int)layer])
			coroutine.Pause();
	}
	
	public void Unpause(AudioLayer layer)
	{
		TakeOutTrash();
		
		foreach (AudioSource source in audioLayers[(int)layer])
		{
			if (!source.isPlaying && pausedSources.Contains(source))
			{
				pausedSources.Remove(source);
				source.Play();
			}
		}
		
		foreach (Coroutines.ICoroutineID coroutine in delayedAudioInLayers[(int)layer])
			coroutine.Resume();
	}
	
	private void TakeOutTrash()
	{
		// Unity's overloaded == makes destroyed sources compare equal to null, and RemoveAll
		// strips out exactly those entries.
		for (int i = 0; i < audioLayers.Length; ++i)
			audioLayers[i].RemoveAll(item => item == null);
	}
	
	public void Tick()
	{
	}
	
	class Cooldown
	{
		public string name;
		public float timer;

		public Cooldown(string name, float timer)
		{
			this.name = name;
			this.timer = timer;
		}
	}

	/// <summary>
	/// Named cooldown entries, reused by name and never removed, so the list grows by one for each
	/// distinct name.
	/// </summary>
	List<Cooldown> cooldowns;
	

	public void LateTick()
	{
		// Timers only count down while positive. A timer of 0.5 with 0.2 elapsed per tick goes
		// 0.3, 0.1, -0.1 and then stays put, and IsInCooldown treats any value not above zero as
		// expired.
		foreach (var cooldown in cooldowns)
		{
			if (cooldown.timer > 0.0f)
				cooldown.timer -= Constants.Elapsed;
		}
	}

	/// <summary>
	/// A zero delay plays the source at once. Any other delay runs DelayedPlay under a coroutine ID
	/// stored in the layer, so Pause and Unpause can suspend it. In both cases the source joins the
	/// layer list immediately.
	/// </summary>
	private void DelayPlay(AudioSource audioSource, float delay, bool autoDestroy = false, AudioLayer audioLayer = AudioLayer.World)
	{
		if (delay == 0f)
		{
			InstantPlay(audioSource, autoDestroy, audioLayer);
			audioLayers[(int)audioLayer].Add(audioSource);
		}
		else
		{
			Coroutines.ICoroutineID self = Services.CoroutineManager.CreateID();
			Services.CoroutineManager.EnterID(self, DelayedPlay(audioSource, delay, autoDestroy, self, audioLayer), null, Coroutines.CoroutineLayer.Misc);
			delayedAudioInLayers[(int)audioLayer].Add(self);
			audioLayers[(int)audioLayer].Add(audioSource);
		}
	}
	
	private void InstantPlay(AudioSource audioSource, bool autoDestroy, AudioLayer audioLayer = AudioLayer.World)
	{
		audioSource.Play();
		// The destroy countdown runs as a coroutine that is not registered in
		// delayedAudioInLayers, so pausing the layer pauses the sound but not this countdown.
		if (autoDestroy)
			Services.CoroutineManager.StartCoroutine(DelayedDestroy(audioSource, audioLayer), null, Coroutines.CoroutineLayer.Misc);
	}
	
	private System.Collections.IEnumerator DelayedPlay(AudioSource audioSource, float delay, bool autoDestroy, Coroutines.ICoroutineID self, AudioLayer audioLayer = AudioLayer.World)
	{
		float counter = delay;
		
		// Counts down by Constants.Elapsed on each step. A delay of 0.5 with 0.2 per step plays
		// after three yields.
		while (counter > 0f)
		{
			counter -= Constants.Elapsed;
			yield return null;
		}
		
		audioSource.Play();
		
		if (autoDestroy)
			yield return DelayedDestroy(audioSource, audioLayer);
		
		// The ID is removed only when the enumerator reaches this point, which comes after the
		// destroy wait when autoDestroy is set.
		delayedAudioInLayers[(int)audioLayer].Remove(self);
	}
	
	private System.Collections.IEnumerator DelayedDestroy(AudioSource audioSource, AudioLayer audioLayer = AudioLayer.World)
	{
		// Waits for the clip's length plus one extra frame, then removes the source from its layer
		// and destroys its whole GameObject.
		float counter = audioSource.clip.length;
		
		while (counter > 0f)
		{
			counter -= Constants.Elapsed;
			yield return null;
		}
		
		yield return null;
		audioLayers[(int)audioLayer].Remove(audioSource);
		
		// Destroyed objects compare equal to null in Unity, so a source already destroyed
		// elsewhere is only dropped from the list.
		if (audioSource != null)
			Destroy(audioSource.gameObject);
	}
	
	public AudioSource CreateMusicSource(AudioClip clip)
	{
		// Music sources persist across scene loads and are never added to a layer, so SwitchLayer,
		// Pause and Unpause never touch them.
		GameObject soundObject = new GameObject("bg_" + clip.name);
		DontDestroyOnLoad(soundObject);
		AudioSource source = soundObject.AddComponent<AudioSource>();
		source.clip = clip;
		if (ListenerExists)
		{
			source.transform.parent = Listener;
			source.transform.localPosition = Vector3.zero;
		}
		else
			Debug.Log("Created a music source without a listener in the scene.");
		return source;
	}
	
	/// <summary>
	/// A named call that is still inside its cooldown returns without creating anything. The
	/// cooldown is stamped when a request is accepted, before any delay has elapsed.
	/// </summary>
	public void PlayOneShot(AudioSource prefab, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		if (IsInCooldown(name))
			return;

		AudioSource clone = GameObject.Instantiate(prefab);
		clone.name = prefab.name;
		// Parented at the listener's origin so that the sound follows the camera.
		clone.gameObject.transform.parent = Listener;
		clone.gameObject.transform.localPosition = Vector3.zero;
		clone.loop = false;
		clone.volume *= SoundMultiplier;
		DelayPlay(clone, delay, true, audioLayer);

		PutInCooldown(name, cooldown);
	}
	
	public void PlayOneShot(AudioSource prefab, Vector2 unityPosition, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		if (IsInCooldown(name))
			return;

		AudioSource clone = GameObject.Instantiate(prefab);
		clone.name = prefab.name;
		// Placed in world space at the listener's depth instead of being parented.
		clone.transform.position = ToAudioPosition(unityPosition);
		clone.loop = false;
		clone.volume *= SoundMultiplier;
		DelayPlay(clone, delay, true, audioLayer);

		PutInCooldown(name, cooldown);
	}
	
	public void PlayOneShot(AudioSource[] prefab, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		if (prefab == null || prefab.Length == 0)
		{
			Debug.Log("Trying to play sound that doesn't exist.");
			return;
		}
		// Next() is never negative, so the modulo always gives a valid index.
		PlayOneShot(prefab[randomGenerator.Next() % prefab.Length], audioLayer, delay, name, cooldown);
	}
	
	public void PlayOneShot(AudioSource[] prefab, Vector2 unityPosition, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		if (prefab == null || prefab.Length == 0)
		{
			Debug.Log("Trying to play sound that doesn't exist.");
			return;
		}
		PlayOneShot(prefab[randomGenerator.Next() % prefab.Length], unityPosition, audioLayer, delay, name, cooldown);
	}
	
	/// <summary>
	/// Picks a random entry but steps past index ignore, wrapping to 0. With three entries and
	/// ignore 2, a roll of 2 becomes 3 and wraps to 0, so played reports 0. With one entry the
	/// ignored index is still chosen.
	/// </summary>
	public void PlayOneShot(AudioSource[] prefab, out int played, int ignore, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		played = 0;
		if (prefab.Length == 0)
			return;
		int value = randomGenerator.Next() % prefab.Length;
		if (value == ignore && (++value >= prefab.Length))
			value = 0;
		played = value;
		
		PlayOneShot(prefab[value], audioLayer, delay, name, cooldown);
	}
	
	// play and pull the audio source object back
	public AudioSource Play(AudioSource prefab, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		// Unlike PlayOneShot, this leaves loop as the prefab set it and never auto-destroys the
		// clone, so the returned source's lifetime is up to the caller. A null result means the
		// cooldown blocked the call.
		if (IsInCooldown(name))
			return null;

		AudioSource clone = GameObject.Instantiate(prefab);
		clone.name = prefab.name;
		clone.gameObject.transform.parent = Listener;
		clone.gameObject.transform.localPosition = Vector3.zero;
		clone.volume *= SoundMultiplier;
		DelayPlay(clone, delay, false, audioLayer);

		PutInCooldown(name, cooldown);

		return clone;
	}
	
	public AudioSource Play(AudioSource prefab, Vector2 unityPosition, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		if (IsInCooldown(name))
			return null;

		AudioSource clone = GameObject.Instantiate(prefab);
		clone.name = prefab.name;
		clone.transform.position = ToAudioPosition(unityPosition);
		clone.volume *= SoundMultiplier;
		DelayPlay(clone, delay, false, audioLayer);

		PutInCooldown(name, cooldown);

		return clone;
	}
	
	public AudioSource Play(AudioSource[] prefab, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		// An empty array returns null without drawing a random number.
		return prefab.Length == 0 ? null : Play(prefab[randomGenerator.Next() % prefab.Length], audioLayer, delay, name, cooldown);
	}
	
	public AudioSource Play(AudioSource[] prefab, Vector2 unityPosition, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		return prefab.Length == 0 ? null : Play(prefab[randomGenerator.Next() % prefab.Length], unityPosition, audioLayer, delay, name, cooldown);
	}
	
	public AudioSource Play(AudioSource[] prefab, out int played, int ignore, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		played = 0;
		if (prefab.Length == 0)
			return null;
		
		int value = randomGenerator.Next() % prefab.Length;
		if (value == ignore && (++value >= prefab.Length))
			value = 0;
		played = value;
		
		return Play(prefab[value], audioLayer, delay, name, cooldown);
	}
	
	public AudioSource Play(AudioSource[] prefab, out int played, Vector2 unityPosition, int ignore, AudioLayer audioLayer = AudioLayer.World, float delay = 0f, string name = null, float cooldown = 0.0f)
	{
		played = 0;
		if (prefab.Length == 0)
			return null;
		
		int value = randomGenerator.Next() % prefab.Length;
		if (value == ignore && (++value >= prefab.Length))
			value = 0;
		played = value;
		
		return Play(prefab[value], unityPosition, audioLayer, delay, name, cooldown);
	}
	
	public static Vector3 ToAudioPosition(Vector2 unityPosition)
	{
		// The 2D position takes the listener's z, so only x and y separate the source from the
		// listener. With no camera, z stays 0.
		Vector3 result = unityPosition;
		if (ListenerExists)
			result.z = Listener.position.z;
		return result;
	}
	
	/// <summary>
	/// Applies the same depth rule as ToAudioPosition, in place, to an existing transform.
	/// </summary>
	public static void SetDepth(Transform transform)
	{
		Vector3 result = transform.position;
		if (ListenerExists)
			result.z = Listener.position.z;
		transform.position = result;
	}

	/// <summary>
	/// A null name opts out of cooldowns entirely.
	/// </summary>
	bool IsInCooldown(string name)
	{
		if (name == null)
			return false;

		var cooldown = GetCooldown(name);
		return (cooldown != null && cooldown.timer > 0.0f);
	}

	Cooldown GetCooldown(string name)
	{
		foreach (var cooldown in cooldowns)
		{
			if (cooldown.name == name)
				return cooldown;
		}

		return null;
	}

	void PutInCooldown(string name, float time)
	{
		// A zero time records nothing. An existing entry is simply overwritten, so triggering it
		// again restarts the full cooldown.
		if (name == null || time == 0.0f)
			return;

		var cooldown = GetCooldown(name);
		if (cooldown == null)
		{
			cooldown = new Cooldown(name, time);
			cooldowns.Add(cooldown);
		}
		else
			cooldown.timer = time;
	}
	
	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
	}

	public void PreRoomTransitionTick(float f)
	{
	}
	
	public void PreRoomTransitionEnd()
	{
	}
	
	public void RoomTransitionBegin(ITransportationObject triggeredObject)
	{
		TakeOutTrash();
	}
	
	public void RoomTransitionTick(float f)
	{
        
	}
	
	public void RoomTransitionEnd()
	{
	}

	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		TakeOutTrash();
		// A restart or a transition with no target keeps the current reverb.
		if (!restartingRoom && triggeredObject.Target != null)
			ChangeReverb(triggeredObject.Target.RoomID.Data.Floor.Zone.Name, triggeredObject.Target.RoomID.Data.Floor.Index);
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
	/// Matches zone names without regard to case and takes the first match. If no zone matches, or
	/// no prefab exists for that floor, the existing reverb zone is kept.
	/// </summary>
	void ChangeReverb(string zoneName, int floorIndex)
	{
		AudioReverbZone reverbZonePrefab = null;
		foreach (var reverbZoneData in _reverbZones)
		{
			if (reverbZoneData.name.Equals(zoneName, System.StringComparison.OrdinalIgnoreCase))
			{
				reverbZonePrefab = reverbZoneData.GetFloor(floorIndex);
				break;
			}
		}
		
		if (reverbZonePrefab == null)
		{
			Debug.Log("No Reverb Zone for: " + zoneName);
			return;
		}
		
		// The previous instance is destroyed, and the new one is parented at the world camera's
		// origin.
		if (reverbZone != null)
			Destroy(reverbZone.gameObject);
		
		reverbZone = Instantiate(reverbZonePrefab);
		reverbZone.gameObject.transform.parent = Services.WorldCamera.transform;
		reverbZone.gameObject.transform.localPosition = Vector3.zero;
	}

	public void Initialize()
	{
		audioLayers = new List<AudioSource>[(int)AudioLayer._NumLayers];
		for (int i = 0; i < audioLayers.Length; ++i)
			audioLayers[i] = new List<AudioSource>();
		
		delayedAudioInLayers = new List<Coroutines.ICoroutineID>[(int)AudioLayer._NumLayers];
		for (int i = 0; i < delayedAudioInLayers.Length; ++i)
			delayedAudioInLayers[i] = new List<Coroutines.ICoroutineID>();

		pausedSources = new List<AudioSource>();
		
		randomGenerator = new System.Random();
		
		MusicPlayer = new MusicPlayer();
		MusicPlayer.Initialize();

		cooldowns = new List<Cooldown>(20);

		// Registration with the world and the first reverb choice wait one frame inside Init.
		StartCoroutine(Init());
	}
	
	System.Collections.IEnumerator Init()
	{
		yield return null;

		Services.World.AddObject(this);
		ChangeReverb(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index);
	}
}
