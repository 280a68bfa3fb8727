using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Core.Collision;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// The shared set-up: a clean engine and game state, the objects a test needs, and frames.
	public static class Harness
	{
		// Every test calls this first (from its class's constructor).
		public static void Reset()
		{
			LogHandler.CloseLog();
			EngineHost.Reset();
			Exceptions.Clear();
			Application.RegisterLogCallback((text, stack, type) =>
			{
				if (type == LogType.Exception)
					Exceptions.Add(text + "\n" + stack);
			});
			UpdateManager.Reset();
			EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			Load.Path = null;
			Scenes.Profiler = false;
			Scenes.LogUrl = null;
			Statics(typeof(GameCenterLoggerInner), typeof(SteamLeaderboards), typeof(Input.Manager));
		}

		// The exceptions the game logged since Reset.
		public static readonly List<string> Exceptions = new List<string>();

		// The game's static fields of these types back to their defaults (read-only lists emptied), as a new start of the
		// game has them.
		private static void Statics(params Type[] types)
		{
			foreach (Type type in types)
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (field.IsInitOnly && field.GetValue(null) is System.Collections.IList list && !list.IsFixedSize)
						list.Clear();
					else if (!field.IsInitOnly && !field.IsLiteral)
						field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
		}

		public static void Frames(int count = 1)
		{
			for (int i = 0; i < count; i++)
				EngineHost.Frame();
		}

		// Holds the keys (input names) for that many frames, then lets go.
		public static void Hold(int frames, params string[] keys)
		{
			EngineHost.SetHeld(keys);
			Frames(frames);
			EngineHost.SetHeld(new string[0]);
		}

		// Runs frames, holding the keys, until the condition holds (at most max frames); it must hold.
		public static void Until(Func<bool> condition, int max = 600, params string[] keys)
		{
			EngineHost.SetHeld(keys);
			for (int i = 0; i < max && !condition(); i++)
				Frames();
			EngineHost.SetHeld(new string[0]);
			Assert.True(condition());
		}

		// The arrow key of the main way of that vector (game space, y down).
		public static string Arrow(Vector2 to)
		{
			return Mathf.Abs(to.x) > Mathf.Abs(to.y) ? (to.x > 0 ? "RightArrow" : "LeftArrow") : (to.y > 0 ? "DownArrow" : "UpArrow");
		}

		public static T[] All<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		// Whether an object of that name is there.
		public static bool Shows(string name)
		{
			return All<Transform>().Any(t => t.name == name);
		}

		// The animation that the first sprite in the object plays.
		public static string Playing(Component component)
		{
			PackedSprite sprite = component.GetComponentInChildren<PackedSprite>();
			return sprite.animations[sprite.CurAnimIndex].name;
		}

		// The text of the active TextMesh of that name, or null.
		public static string Shown(string name)
		{
			TextMesh text = All<TextMesh>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);
			return text == null ? null : text.text;
		}

		// The string of Resources/Strings.txt that ConfigText shows for the key.
		public static string Says(string key)
		{
			ConfigText text = Make<ConfigText>();
			text.String = key;
			Assert.NotEqual(key, text.GetComponent<TextMesh>().text);
			return text.GetComponent<TextMesh>().text;
		}

		public static T Make<T>(string name = null) where T : Component
		{
			return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
		}

		// What the World scene holds for the game's loop: the CoroutineManager (which the UpdateManager then ticks)
		// and the CollisionManager, after their Starts have run.
		public static GameObject World()
		{
			GameObject services = new GameObject("Services");
			services.AddComponent<CoroutineManager>();
			services.AddComponent<CollisionManager>();
			Frames();
			return services;
		}

		// A registered box at that game-space top-left corner.
		public static RectCollider Box(float x, float y, float width, float height, CollisionTags tags, CollisionTags collidesWith = CollisionTags.None)
		{
			RectCollider box = Make<RectCollider>(tags.ToString());
			box.Position = new Vector2(x, y);
			box.Width = width;
			box.Height = height;
			box.ChangeTags(tags, collidesWith);
			box.Register();
			return box;
		}

		// A character set up as the game does (Character.Set), with a registered 1 x 1 body collider (tag Character,
		// stopped by walls) on its object, its top-left corner at position. Its shadow is a bare sprite handed in
		// beforehand: Character.CreateShadow needs Services.AnimationManager, which only the World scene sets.
		public static Character Character(Vector2 position, Core.ConstantTypes.Character data)
		{
			GameObject go = new GameObject("Character");
			RectCollider body = go.AddComponent<RectCollider>();
			body.ChangeTags(CollisionTags.Character, CollisionTags.Wall);
			body.Register();
			Character character = go.AddComponent<Character>();
			EngineHost.SetField(character, "_bodyCollider", body);

			PackedSprite shadow = Make<PackedSprite>("Shadow");
			shadow.transform.parent = go.transform;
			typeof(Character).GetProperty("ShadowSprite").SetValue(character, new SpriteAnimation(shadow));

			character.Set(data, new GameObject("Drawer"), null);
			character.Position = position;
			return character;
		}
	}
}
