using System.Linq;
using Core;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The music of the zones, floors, rooms and bosses (MusicPlayer and its tracks), and the sounds (AudioManager,
	// Pauser), on the World scene. A track fades in and out over a second; clips are placeholders of a length.
	public class AudioTests
	{
		public AudioTests()
		{
			Harness.Reset();
			// The sliders are static, so they would carry one test's values into the next; each
			// test sets them back to 1 before the world starts.
			MusicPlayer.MusicMultiplier = 1f;
			AudioManager.SoundMultiplier = 1f;
			WorldHarness.Start();
		}

		private static MusicPlayer Music
		{
			get { return Services.AudioManager.MusicPlayer; }
		}

		// The tracks that sound, in the music player's order, with their states.
		private static string Tracks()
		{
			// Waiting tracks are left out, so the string lists only the tracks that sound or fade.
			return string.Join(", ", Music.Tracks.Where(t => t.Value.CurrentState != global::Tracks.Base.State.Waiting)
				.Select(t => t.Key + " " + t.Value.CurrentState));
		}

		// The live sources of these names (music sources are bg_<clip>).
		private static AudioSource[] Sources(string name)
		{
			// A source that has faded out is destroyed and no longer found, which is how
			// Assert.Empty shows that a track has stopped.
			return Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Where(s => s.name == name).ToArray();
		}

		private static AudioSource Source(string name)
		{
			// Single throws on none or on more than one, so this also checks that exactly one
			// source has the name.
			return Sources(name).Single();
		}

		[Fact]
		public void ThroughTheZoneDoorMainpathsMusicFadesOutAndTheCavesFadesInWithItsReverb()
		{
			// Walks up until the player reaches row 2, giving up after 400 frames.
			Until(() => Services.World.ActiveRoomID.Data.Index.Y == 2, 400, "UpArrow");
			Frames(60);
			Assert.Equal("MAINPATH_AMB Playing, MAINPATH Playing", Tracks());
			Assert.Equal("Plain(Clone)", Services.WorldCamera.GetComponentInChildren<AudioReverbZone>().name);

			// Sets the player just before the zone door to the caves, so walking up goes through
			// it.
			Services.Player.Character.SetFeetPosition(new Vector2(71.5f, 43.5f));
			Until(() => Services.World.TransitionActive, 100, "UpArrow");
			Frames(20);
			Assert.Equal("MAINPATH_AMB FadeOut, MAINPATH FadeOut, CAVE FadeIn", Tracks());
			// Twenty frames into the one-second fade, the main path's clip is well below full but
			// still audible.
			Assert.InRange(Source("bg_Overworld Main").volume, 0.05f, 0.35f);

			// Twenty plus seventy frames is past the one-second fade, so the old sources are gone.
			Frames(70);
			Assert.Equal("CAVE 0,0", Services.World.ActiveZone.Name + " " + Services.World.ActiveRoomID.Data.Index);
			Assert.Equal("CAVE Playing", Tracks());
			Assert.Empty(Sources("bg_Overworld Main"));
			// 0.83 is the cave track's own volume at a music multiplier of 1, compared to 3
			// places.
			Assert.Equal(0.83f, Source("bg_Tutorial").volume, 3);
			Assert.Equal("Cave(Clone)", Services.WorldCamera.GetComponentInChildren<AudioReverbZone>().name);
			Assert.Empty(Exceptions);
		}

		// A zone transition from an object with no target that does not restart the room: a warp's keeps the music of its
		// room's zone, any other object's turns on Itan's.
		[Fact]
		public void AZoneTransitionWithNoTargetPlaysItsRoomsZoneOrItans()
		{
			// Lets the beach tracks of a new game finish fading in first.
			Frames(70);
			World.Interfaces.IRoomID room = Services.World.ActiveRoomID;
			var warp = new World.Implementations.TransportationObjectHolder(World.TransportationObjectType.Warp, room, Vector2.zero);
			Music.ZoneTransitionBegin(warp, false);
			// The warp is told to both the music player and the audio manager; the door that
			// follows is told only to the music player.
			Services.AudioManager.ZoneTransitionBegin(warp, false);
			Frames(70);
			Assert.Equal("BEACH_AMB Playing", Tracks());

			// A door in the same room, also with no target, turns on Itan's tracks instead.
			Music.ZoneTransitionBegin(new World.Implementations.TransportationObjectHolder(World.TransportationObjectType.Door, room, Vector2.zero), false);
			Frames(70);
			Assert.Equal("ITAN_AMB Playing, ITAN Playing", Tracks());
		}

		[Fact]
		public void ATrackFadesInToItsVolumeTimesTheMusicSliderAndOutToNothing()
		{
			Music.ZoneChange("CAVE", 1, Point.Zero);
			// Thirty-one frames into a one-second fade, the volume is about half of 0.83.
			Frames(31);
			Assert.InRange(Source("bg_Tutorial").volume, 0.35f, 0.48f);
			Frames(40);
			Assert.Equal(0.83f, Source("bg_Tutorial").volume, 3);

			// The multiplier applies at once: 0.83 × 0.5 = 0.415. At 2, the volume stays at 0.83
			// and does not rise past the track's own.
			MusicPlayer.MusicMultiplier = 0.5f;
			Assert.Equal(0.415f, Source("bg_Tutorial").volume, 3);
			MusicPlayer.MusicMultiplier = 2f;
			Assert.Equal(0.83f, Source("bg_Tutorial").volume, 3);

			Music.ZoneChange("ICE", 1, Point.Zero);
			// Thirty frames into the fade out, the cave clip is partly down; 62 frames on, it has
			// been removed.
			Frames(30);
			Assert.InRange(Source("bg_Tutorial").volume, 0.2f, 0.6f);
			Frames(32);
			Assert.Empty(Sources("bg_Tutorial"));
			Assert.Equal("ICE_AMB Playing, ICE2 Playing", Tracks());
		}

		// A new game sounds the beach; once the tutorial's stairs up have completed it, the beach has the main path's music.
		[Fact]
		public void CompletingTheTutorialTurnsOnTheMainPathsMusic()
		{
			Frames(70);
			Assert.Equal("BEACH_AMB Playing", Tracks());

			// Walks left to the tutorial, up its stairs floor by floor, back down, and out to the
			// main path.
			Hold(61, "LeftArrow");
			Until(() => Services.World.ActiveZone.Name == "TUTORIAL" && !Services.World.TransitionActive, 200, "UpArrow");
			Until(() => Services.World.ActiveFloor.Index == 1 && !Services.World.TransitionActive, 200, "UpArrow");
			Until(() => Services.World.ActiveFloor.Index == 0 && !Services.World.TransitionActive, 200, "UpArrow");
			Until(() => Services.World.ActiveZone.Name == "MAINPATH", 200, "DownArrow");
			Frames(70);
			Assert.Equal("MAINPATH_AMB Playing, MAINPATH Playing", Tracks());
			Assert.Empty(Exceptions);
		}

		// Zone tracks go by the zone, floor tracks by the zone and floor (counted from 1, as MusicPlayer hands it on).
		[Fact]
		public void EachZoneAndFloorHasItsOwnTracks()
		{
			// Floor 1 of ICE plays ICE2 (Ice Tomb 2) and floor 2 plays ICE (Ice Tomb), so floors
			// do not map by the same number.
			Music.ZoneChange("ICE", 1, Point.Zero);
			Frames(70);
			Assert.Equal("ICE_AMB Playing, ICE2 Playing", Tracks());
			Assert.Single(Sources("bg_Ice Tomb 2"));

			Music.ZoneChange("ICE", 2, Point.Zero);
			Frames(70);
			Assert.Equal("ICE_AMB Playing, ICE Playing", Tracks());
			Assert.Single(Sources("bg_Ice Tomb"));
		}

		// A track with a timeout (Itan's: once played, it starts again after the timeout), zone's or floor's, that is taken up
		// again while it fades out still starts again once its clip has ended and the timeout has passed.
		[Fact]
		public void ATrackWithATimeoutTakenUpWhileFadingOutStartsAgainAfterIt()
		{
			// Both kinds of track, zone and floor, are set up the same way so that one loop tests
			// each.
			Music.Tracks["ITAN"] = new global::Tracks.Zone("ITAN", "Itan", 0.3f, 1f);
			Music.Tracks["CASTLE"] = new global::Tracks.Floor("CASTLE1", "Castle 2", 0.55f, 1f);
			foreach (string zone in new[] { "ITAN", "CASTLE" })
			{
				Music.ZoneChange(zone, 1, Point.Zero);
				Frames(70);
				// Twenty frames after leaving for ICE, the track is fading out when the zone is
				// taken up again.
				Music.ZoneChange("ICE", 1, Point.Zero);
				Frames(20);
				Music.ZoneChange(zone, 1, Point.Zero);
				Frames(70);
				AudioSource source = Sources("bg_Itan").Concat(Sources("bg_Castle 2")).Single();
				// Moves the clip to 0.1 s before its end. Thirty frames later it has ended and
				// waits out the timeout; 60 more frames and it plays again.
				source.time = source.clip.length - 0.1f;
				Frames(30);
				Assert.False(source.isPlaying);
				Frames(60);
				Assert.True(source.isPlaying);
			}
		}

		// Leaving the main path or an overworld zone hands the music's position to the other overworld tracks.
		[Fact]
		public void TheOverworldTracksGoOnFromWhereTheLastOneLeftOff()
		{
			// With the tutorial completed, the main path has its own music, as the tutorial test
			// shows.
			Services.ProfileManager.ActiveProfile.CompletedTutorial = new Profile.Progress(true);
			Music.ZoneChange("MAINPATH", 1, new Point(3, 2));
			Frames(120);
			float left = Source("bg_Overworld Main").time;

			Music.ZoneChange("EASTERN", 1, Point.Zero);
			Frames(2);
			// The forest clip starts where the main path's had reached, give or take the two
			// frames since.
			Assert.InRange(Source("bg_Overworld Forest").time - left, 0f, 0.05f);

			Frames(120);
			left = Source("bg_Overworld Forest").time;
			Music.ZoneChange("SWAMP", 1, Point.Zero);
			Frames(2);
			Assert.InRange(Source("bg_Overworld Swamp").time - left, 0f, 0.05f);
		}

		// As TheRuby does it: all music but the ambiance stops, the boss track fades in, and out at the boss's death.
		[Fact]
		public void ABossTrackPlaysFromTheBossesSpawnToItsDeath()
		{
			Music.ZoneChange("FIRE", 1, Point.Zero);
			Frames(70);

			// Stops everything but the ambiance, as before a boss fight.
			Music.StopAllMusic();
			Frames(70);
			Music.BossSpawn("FIREBOSS");
			Frames(70);
			Assert.Equal("VOLCANO_AMB Playing, FIREBOSS Playing", Tracks());
			Assert.Equal(0.6f, Source("bg_Fire Boss").volume, 3);
			// A second spawn of the same boss adds no second source.
			Music.BossSpawn("FIREBOSS");
			Frames(2);
			Assert.Single(Sources("bg_Fire Boss"));

			Music.BossDied("FIREBOSS");
			// The track stops counting as ongoing at once, while its source goes only after the
			// fade.
			Assert.False(Music.Tracks["FIREBOSS"].IsOngoing);
			Frames(62);
			Assert.Empty(Sources("bg_Fire Boss"));
			Assert.Single(Sources("bg_Volcano Ambiance"));
			Assert.Empty(Exceptions);
		}

		// Two sparkles in a row (two enemies dying at once) make one sparkle sound, at the sound slider's volume.
		[Fact]
		public void ASoundInItsCooldownIsNotPlayedAgain()
		{
			AudioManager.SoundMultiplier = 0.5f;
			// Two sparkles in the same frame make a single source, at 1 × 0.5 = 0.5.
			Services.SparkleManager.CreateSingle(new Vector3(72, -53), new Vector3(77, -53), true);
			Services.SparkleManager.CreateSingle(new Vector3(73, -53), new Vector3(77, -53), true);
			Frames(3);
			Assert.Equal(0.5f, Source("Sparkle").volume);

			// Fifteen frames on, the cooldown has passed, so a second source plays beside the
			// first.
			Frames(12);
			Services.SparkleManager.CreateSingle(new Vector3(72, -53), new Vector3(77, -53), true);
			Frames(3);
			Assert.Equal(2, Sources("Sparkle").Length);
		}

		// The pause menu silences every source, the map all but the music (bg_); back in the game they go on.
		[Fact]
		public void ThePauseMenuPausesTheMusicAndTheSoundsTheMapOnlyTheSounds()
		{
			Music.ZoneChange("CAVE", 1, Point.Zero);
			Frames(30);
			AudioSource sound = Services.AudioManager.Play(Prefabs.Sound("Warp"));
			Frames(12);
			AudioSource music = Source("bg_Tutorial");

			Pauser.PauseMenu();
			// Taken after the pause; the 30 paused frames must leave it unchanged.
			float at = music.time;
			Frames(30);
			Assert.False(music.isPlaying || sound.isPlaying);
			Pauser.Game();
			Assert.True(music.isPlaying && sound.isPlaying);
			Assert.Equal(at, music.time, 3);
			// The 0.2 s are the 12 frames the sound played before the pause; the paused frames add
			// nothing.
			Assert.Equal(0.2f, sound.time, 2);

			// The map leaves the music playing and holds only the sounds.
			Pauser.Map();
			Frames(30);
			Assert.True(music.isPlaying);
			Assert.False(sound.isPlaying);
			Pauser.Game();
			Assert.True(sound.isPlaying);
		}

		// A sound played at once is in its layer as one played after a delay: a chest's screen pauses the world's sounds,
		// and back in the game they go on.
		[Fact]
		public void AChestsScreenPausesTheWorldsSounds()
		{
			AudioSource sound = Services.AudioManager.Play(Prefabs.Sound("Warp"));
			Frames(12);
			Pauser.Chest();
			Frames(30);
			Assert.False(sound.isPlaying);
			Pauser.Game();
			Assert.True(sound.isPlaying);
			Assert.Equal(0.2f, sound.time, 2);
		}
	}
}
