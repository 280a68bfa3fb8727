using System.Collections.Generic;
using UnityEngine;

// The game's start for the cutscenes and the end: each cutscene of Resources/Cutscenes.txt as the scene "Cut<NAME>" that
// CutsceneManager loads over the World, the outro "Outro01" that the raft loads, whose movie plays through to the scene
// "Restart" that goes back to the start screen, and the show build's scene "GDC" that goes straight into the World.
public static class CutsceneScenes
{
	private const float OutroLength = 8f;

	public static void Register()
	{
		foreach (KeyValuePair<string, List<CutsceneSteps.Step>> cutscene in Read())
		{
			CutsceneSteps.Step[] steps = cutscene.Value.ToArray();
			EngineHost.RegisterScene("Cut" + cutscene.Key, () => Cutscene(steps));
		}
		EngineHost.RegisterScene("Outro01", Outro);
		EngineHost.RegisterScene("Restart", () => new GameObject("Restart").AddComponent<Restart>());
		EngineHost.RegisterScene("GDC", () => new GameObject("GDC").AddComponent<GDC>());
	}

	// The steps of each cutscene: first the portraits as they stand, then one step a line of text.
	private static Dictionary<string, List<CutsceneSteps.Step>> Read()
	{
		Dictionary<string, List<CutsceneSteps.Step>> cutscenes = new Dictionary<string, List<CutsceneSteps.Step>>();
		List<CutsceneSteps.Step> steps = null;
		CutsceneSteps.Step stand = null;
		foreach (string line in ((TextAsset)Resources.Load("Cutscenes", typeof(TextAsset))).text.Split('\n'))
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			if (words[0].Length == 0 || words[0].StartsWith("#"))
				continue;

			if (words[0] == "cut")
			{
				string[] cut = words[1].Split(' ');
				stand = new CutsceneSteps.Step
				{
					LeftAnimation = Animation(cut[1]),
					LeftBackAnimation = Animation(cut[2]),
					RightAnimation = Animation(cut[3]),
					RightBackAnimation = Animation(cut[4]),
				};
				steps = new List<CutsceneSteps.Step> { stand };
				cutscenes.Add(cut[0], steps);
				continue;
			}

			steps.Add(new CutsceneSteps.Step
			{
				LeftFocused = words[0].StartsWith("left"),
				RightFocused = words[0].StartsWith("right"),
				BackCharacterFocused = words[0].EndsWith("back"),
				Text = words[1].Trim().Replace("\\n", "\n"),
				LeftAnimation = stand.LeftAnimation,
				LeftBackAnimation = stand.LeftBackAnimation,
				RightAnimation = stand.RightAnimation,
				RightBackAnimation = stand.RightBackAnimation,
			});
		}
		return cutscenes;
	}

	private static string Animation(string word)
	{
		return word == "-" ? string.Empty : word;
	}

	// The cutscene's camera over the World with its controller: the fader over the game, the text and its background, the
	// four portraits and the pointer at who speaks; the steps on an object of their own.
	private static void Cutscene(CutsceneSteps.Step[] steps)
	{
		GameObject camera = new GameObject("Cutscene Camera");
		camera.AddComponent<Camera>().orthographic = true;
		CutsceneSteps cutsceneSteps = new GameObject("Steps").AddComponent<CutsceneSteps>();
		Scenes.Set(cutsceneSteps, "_steps", steps);
		CutsceneText text = Scenes.Add<CutsceneText>(camera, "Text Box");
		Scenes.Set(text, "_realText", Scenes.Text(text.gameObject, "Cutscene Text"));
		Scenes.Set(camera.AddComponent<CutsceneController>(), new object[]
		{
			"_cutsceneSteps", cutsceneSteps,
			"_cutsceneText", text,
			"_textBackground", Scenes.Drawn(camera, "Text Background"),
			"_faderObject", Scenes.Drawn(camera, "Fader"),
			"_pointer", Scenes.Drawn(camera, "Pointer"),
			"_leftSprite", Portrait(camera, "Left", -5f, 1f),
			"_leftBackSprite", Portrait(camera, "Left Back", -7f, 1f),
			"_rightSprite", Portrait(camera, "Right", 5f, -1f),
			"_rightBackSprite", Portrait(camera, "Right Back", 7f, -1f),
		});
	}

	private static PackedSprite Portrait(GameObject camera, string name, float x, float facing)
	{
		PackedSprite portrait = Scenes.Sprite("Portrait", camera.transform, name);
		portrait.transform.localPosition = new Vector3(x, -3f, 5f);
		portrait.transform.localScale = new Vector3(facing, 1f, 1f);
		return portrait;
	}

	// The outro: its movie (the text Outro01 of the strings, for as long as the movie runs) sets Movies.SwitchScene at
	// its end.
	private static void Outro()
	{
		GameObject outro = new GameObject("Outro");
		outro.AddComponent<Camera>();
		Scenes.Text(outro, "Outro Text").String = "Outro01";
		AnimationClip movie = new AnimationClip { name = "Outro01", length = OutroLength };
		movie.SetCurve("", typeof(Movies), "SwitchScene", new AnimationCurve(new Keyframe(0f, 0f, 0f, float.PositiveInfinity), new Keyframe(OutroLength, 1f)));
		outro.AddComponent<Movies>().NextScene = "Restart";
		Scenes.Set(outro.AddComponent<Animation>(), "_clip", movie);
		outro.AddComponent<PlayAnimOnlyOnce>();
	}
}
