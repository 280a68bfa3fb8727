using System;
using System.Collections.Generic;
using UnityEngine;

namespace Input
{
	// Reads the engine's input once a frame (its Update) and calls the bindings of the current layer:
	// named buttons on the press, the movement every frame, the left mouse button by priority
	// (higher first, until one returns true). Bindings are kept while no Manager exists; the binding of an object
	// that has been destroyed is dropped (the map never unbinds its own).
	public class Manager : MonoBehaviour
	{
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

		public static Layer CurrentLayer { get; set; }

		public static bool IsValid { get { return instance != null; } }

		public static void Bind(string name, Action<InputAction> callback, Layer layer)
		{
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

		private void Update()
		{
			Layer layer = CurrentLayer;
			foreach (Binding binding in actions.ToArray())
			{
				if (CurrentLayer != layer)
				{
					break;
				}
				if (Live(binding) && binding.Layer == layer && UnityEngine.Input.GetButtonDown(binding.Name))
				{
					((Action<InputAction>)binding.Callback)(InputAction.Pressed);
				}
			}

			Vector2 movement = ReadMovement();
			float strength = Mathf.Min(1f, movement.magnitude);
			Vector2 direction = strength > 0 ? movement.normalized : Vector2.zero;
			layer = CurrentLayer;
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
			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				mouseHeld = true;
				mouseCancelled = false;
				SendMouse(MouseMode.Left, pointer);
			}
			else if (UnityEngine.Input.GetMouseButton(0))
			{
				if (mouseHeld)
				{
					SendMouse(mouseCancelled ? MouseMode.Cancel : MouseMode.Drag, pointer);
				}
			}
			else if (mouseHeld)
			{
				mouseHeld = false;
				if (!mouseCancelled)
				{
					SendMouse(MouseMode.LeftUp, pointer);
				}
			}
		}

		// Game space: x to the right, y down.
		private static Vector2 ReadMovement()
		{
			return new Vector2(UnityEngine.Input.GetAxisRaw("Horizontal"), -UnityEngine.Input.GetAxisRaw("Vertical"));
		}

		private static void SendMouse(MouseMode mode, Vector2 pointer)
		{
			Layer layer = CurrentLayer;
			foreach (Binding binding in mice.ToArray())
			{
				if (CurrentLayer != layer)
				{
					return;
				}
				if (Live(binding) && binding.Layer == layer && ((Func<MouseMode, Vector2, bool>)binding.Callback)(mode, pointer))
				{
					return;
				}
			}
		}
	}
}
