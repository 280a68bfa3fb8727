using System;
using System.Collections.Generic;
using UnityEngine;

namespace Input
{
	// Reads the engine's input once a frame (its Update) and calls the bindings of the current layer:
	// named buttons on the press, the movement every frame, the left mouse button by priority
	// (higher first, until one returns true; a release reaches every binding of the layer the press began in).
	// On a touch screen the engine gives each of the first three fingers a mouse button, all at the pointer.
	// Bindings are kept while no Manager exists; the binding of an object that has been destroyed is dropped (the map
	// never unbinds its own).
	public class Manager : MonoBehaviour
	{
		/// <summary>
		/// Removed marks a binding as dropped, so a send loop working on an array copy skips it.
		/// </summary>
		private class Binding
		{
			public string Name;
			public Delegate Callback;
			public Layer Layer;
			public int Prio;
			public bool Removed;
		}

		private static Manager instance;
		private static readonly List<Binding> actions = new List<Binding>();
		private static readonly List<Binding> movements = new List<Binding>();
		private static readonly List<Binding> mice = new List<Binding>();
		private static bool mouseHeld;
		private static bool mouseCancelled;
		/// <summary>
		/// The layer that was current at the last press. The release goes to it even if the layer
		/// has changed since.
		/// </summary>
		private static Layer pressLayer;

		public static Layer CurrentLayer { get; set; }

		public static bool IsValid { get { return instance != null; } }

		public static void Bind(string name, Action<InputAction> callback, Layer layer)
		{
			// There is no duplicate check: binding the same callback twice runs it twice per
			// press, and Unbind removes every copy.
			actions.Add(new Binding { Name = name, Callback = callback, Layer = layer });
		}

		public static void Unbind(string name, Action<InputAction> callback)
		{
			Remove(actions, b => b.Name == name && b.Callback.Equals(callback));
		}

		public static void BindMovement(Action<Vector2, float> callback, Layer layer)
		{
			movements.Add(new Binding { Callback = callback, Layer = layer });
		}

		public static void UnbindMovement(Action<Vector2, float> callback)
		{
			Remove(movements, b => b.Callback.Equals(callback));
		}

		public static void BindMouse(Func<MouseMode, Vector2, bool> callback, Layer layer, int prio)
		{
			// Inserted before the first lower priority, so equal priorities keep binding order:
			// prios 5,3 plus a new 3 give 5,3,3.
			int index = mice.FindIndex(b => b.Prio < prio);
			mice.Insert(index < 0 ? mice.Count : index, new Binding { Callback = callback, Layer = layer, Prio = prio });
		}

		public static void UnbindMouse(Func<MouseMode, Vector2, bool> callback)
		{
			Remove(mice, b => b.Callback.Equals(callback));
		}

		// Called after a change of layer: a mouse press in progress no longer counts as a click.
		public static void Reset()
		{
			if (mouseHeld)
			{
				mouseCancelled = true;
			}
		}

		private static bool Live(Binding binding)
		{
			UnityEngine.Object owner = binding.Callback.Target as UnityEngine.Object;
			// True only for a Unity object that has been destroyed. Callbacks on plain objects or
			// static methods are never dropped here.
			if ((object)owner != null && !owner && !binding.Removed)
			{
				Remove(actions, b => b == binding);
				Remove(movements, b => b == binding);
				Remove(mice, b => b == binding);
			}
			return !binding.Removed;
		}

		private static void Remove(List<Binding> list, Predicate<Binding> match)
		{
			// Every match is flagged before removal, so array copies already taken by a send loop
			// see it as gone.
			foreach (Binding binding in list)
			{
				if (match(binding))
				{
					binding.Removed = true;
				}
			}
			list.RemoveAll(match);
		}

		private void Awake()
		{
			// Only the first Manager is kept. A later one destroys just its own component.
			if (instance != null && instance != this)
			{
				Destroy(this);
				return;
			}
			instance = this;
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		// A button of the screen (a touch button): the current layer's bindings of that name run as on its press.
		public static void Press(string name)
		{
			SendActions(n => n == name);
		}

		private static void SendActions(Predicate<string> pressed)
		{
			// A callback that changes CurrentLayer ends the dispatch, so the new layer's bindings
			// do not receive the same press.
			Layer layer = CurrentLayer;
			// Iterates over a copy, so callbacks may bind or unbind during the loop.
			foreach (Binding binding in actions.ToArray())
			{
				if (CurrentLayer != layer)
				{
					break;
				}
				if (Live(binding) && binding.Layer == layer && pressed(binding.Name))
				{
					((Action<InputAction>)binding.Callback)(InputAction.Pressed);
				}
			}
		}

		private void Update()
		{
			SendActions(UnityEngine.Input.GetButtonDown);

			Vector2 movement = ReadMovement();
			// Strength is capped at 1, and direction is a unit vector or zero. For example, (1,-1)
			// gives strength 1 and direction (0.707,-0.707).
			float strength = Mathf.Min(1f, movement.magnitude);
			Vector2 direction = strength > 0 ? movement.normalized : Vector2.zero;
			Layer layer = CurrentLayer;
			foreach (Binding binding in movements.ToArray())
			{
				if (CurrentLayer != layer)
				{
					break;
				}
				if (Live(binding) && binding.Layer == layer)
				{
					((Action<Vector2, float>)binding.Callback)(direction, strength);
				}
			}

			Vector2 pointer = UnityEngine.Input.mousePosition;
			bool down = false, up = false, held = false;
			for (int i = 0; i < (Platform.HasTouch ? 3 : 1); i++)
			{
				down |= UnityEngine.Input.GetMouseButtonDown(i);
				up |= UnityEngine.Input.GetMouseButtonUp(i);
				held |= UnityEngine.Input.GetMouseButton(i);
			}
			// A release is sent before any new press in the same frame, and only if the press was
			// seen.
			if (up && mouseHeld)
			{
				SendMouse(MouseMode.LeftUp, pointer, pressLayer);
			}
			if (down)
			{
				mouseCancelled = false;
				pressLayer = CurrentLayer;
				SendMouse(MouseMode.Left, pointer, pressLayer);
				// A press and a release in the same frame, with nothing still held, still make a
				// full click.
				if (up && !held)
				{
					SendMouse(MouseMode.LeftUp, pointer, pressLayer);
				}
			}
			else if (held && mouseHeld)
			{
				// While held, drags go to the current layer. After Reset they arrive as Cancel
				// instead.
				SendMouse(mouseCancelled ? MouseMode.Cancel : MouseMode.Drag, pointer, CurrentLayer);
			}
			// A button counts as held only if its press was seen here, so a button already down at
			// start never drags.
			mouseHeld = held && (mouseHeld || down);
		}

		// Game space: x to the right, y down.
		private static Vector2 ReadMovement()
		{
			return new Vector2(UnityEngine.Input.GetAxisRaw("Horizontal"), -UnityEngine.Input.GetAxisRaw("Vertical"));
		}

		private static void SendMouse(MouseMode mode, Vector2 pointer, Layer layer)
		{
			Layer current = CurrentLayer;
			foreach (Binding binding in mice.ToArray())
			{
				if (CurrentLayer != current)
				{
					return;
				}
				// The LeftUp check is what lets a release pass through every matching binding
				// instead of stopping at the first true.
				if (Live(binding) && binding.Layer == layer && ((Func<MouseMode, Vector2, bool>)binding.Callback)(mode, pointer) && mode != MouseMode.LeftUp)
				{
					return;
				}
			}
		}
	}
}
