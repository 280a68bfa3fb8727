using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game's log sent to a server, the best times uploaded to Game Center and Google Play, and the
	// Game Center login that the iOS start waits for.
	public class PlatformServicesTests
	{
		/// <summary>
		/// Each run gets its own data folder under the test output.
		/// </summary>
		private readonly string data = Path.Combine(AppContext.BaseDirectory, "Platform Data");

		public PlatformServicesTests()
		{
			Harness.Reset();
			// The folder is emptied so that saves and logs from earlier runs cannot leak in.
			if (Directory.Exists(data))
				Directory.Delete(data, true);
			Directory.CreateDirectory(Path.Combine(data, "IttleDew"));
			EngineHost.PersistentDataPath = data;
		}

		// A run with the log setting keeps the game's log and posts it as a form when the game quits; the server's
		// answer is written to the log.
		[Theory]
		[InlineData(200, "[Log]: Log sent successfully.")]
		[InlineData(401, "[Warning]: Error sending log: unauthorized")]
		public void LogSentWhenTheGameQuits(int status, string logged)
		{
			// A free port is taken for the listener so that parallel runs do not collide.
			int port = FreePort();
			using HttpListener server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			// The listener answers the one request with the given status and hands back the posted
			// body.
			Task<string> received = server.GetContextAsync().ContinueWith(request =>
			{
				HttpListenerContext context = request.Result;
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				context.Response.StatusCode = status;
				using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
					writer.Write("OK");
				return body;
			});

			// LogUrl is set before Register so the log is sent there.
			Scenes.LogUrl = "http://127.0.0.1:" + port + "/log";
			Scenes.Register();
			Debug.Log("a line of the game");
			EngineHost.Quit();

			// The 10 second wait makes a post that never comes fail instead of hanging.
			Assert.True(received.Wait(10000));
			string form = received.Result;
			Assert.StartsWith("data=", form);
			// The body is "data=" followed by the URL-encoded log, so the first 5 characters are
			// skipped.
			Assert.Contains("[Log]: a line of the game", WebUtility.UrlDecode(form.Substring(5)));
			Assert.Contains(logged, File.ReadAllText(Path.Combine(data, "IttleDew", "log.txt")));
		}

		// The next start on a phone reads the saved best times and uploads those it has: Game Center counts
		// hundredths of a second, Google Play thousandths.
		[Theory]
		[InlineData(RuntimePlatform.IPhonePlayer, "score AllItems 372345", "score FireIce 180050")]
		[InlineData(RuntimePlatform.Android, "score LEADERBOARD_ID_ALL_ITEMS 3723456", "score LEADERBOARD_ID_FIRE_ICE 1800500")]
		public void BestTimesUploadedAtStart(RuntimePlatform platform, string allItems, string fireIce)
		{
			EngineHost.Platform = platform;
			Social.PlayerSignsIn = true;
			ProfileManager first = Harness.Make<ProfileManager>();
			// 3723.456 s is 372345 hundredths (truncated) and 3723456 thousandths; 1800.5 s gives
			// 180050 and 1800500.
			first.GlobalProfile.FastestAllItems = 3723.456f;
			first.GlobalProfile.FastestFireIce = 1800.5f;
			first.SaveGlobal();

			// A second ProfileManager is the next start, which reads what the first saved.
			Harness.Make<ProfileManager>();
			Harness.Frames();

			Assert.Equal(new[] { allItems, fireIce }, platform == RuntimePlatform.Android ? PlayGamesPlatform.Instance.Reported : Social.Reported);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void IOSStartupLoadsTheStartAfterTheLogin(bool signsIn)
		{
			EngineHost.Platform = RuntimePlatform.IPhonePlayer;
			Social.PlayerSignsIn = signsIn;
			Scenes.Register();
			EngineHost.RegisterScene("Start", () => new GameObject("Main Menu"));
			EngineHost.LoadScene("IOSStartup");

			// The first frame stays on IOSStartup while the login runs, and the second frame loads
			// Start.
			Harness.Frames();
			Assert.Equal("IOSStartup", Application.loadedLevelName);
			Harness.Frames();
			Assert.Equal("Start", Application.loadedLevelName);
			Assert.Equal(signsIn, GameCenterLoggerInner.IsSignedIn);
		}

		// Callers that come while the login runs all get its answer; after it, a caller is answered at once, and a
		// failed login is not tried again.
		[Theory]
		[InlineData(true, "done ")]
		[InlineData(false, "fail ")]
		public void LoginAnswersEveryWaitingCaller(bool signsIn, string answer)
		{
			Social.PlayerSignsIn = signsIn;
			List<string> calls = new List<string>();
			for (int i = 0; i < 3; i++)
			{
				// Copying the loop variable gives each callback its own caller number.
				int caller = i;
				GameCenterLoggerInner.CheckLogin(() => calls.Add("done " + caller), () => calls.Add("fail " + caller));
			}
			// No caller is answered before a frame has run.
			Assert.Empty(calls);

			Harness.Frames();
			// Signing in now changes nothing: caller 3 gets the first login's answer, so a failed
			// login is not tried again.
			Social.PlayerSignsIn = true;
			GameCenterLoggerInner.CheckLogin(() => calls.Add("done 3"), () => calls.Add("fail 3"));

			Assert.Equal(new[] { answer + 0, answer + 1, answer + 2, answer + 3 }, calls);
		}

		// Each save to Google Play's cloud is kept: a commit closes the saved game, and the next save opens it again.
		[Fact]
		public void EverySaveToTheCloudIsCommitted()
		{
			EngineHost.Platform = RuntimePlatform.Android;
			Social.PlayerSignsIn = true;
			NerdGPG.Instance.saveToCloud(new byte[] { 1 });
			NerdGPG.Instance.saveToCloud(new byte[] { 2 });

			byte[] saved = null;
			ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
			// Reading "ccn" back returns the second save, so the first save's commit did not block
			// it.
			client.OpenWithAutomaticConflictResolution("ccn", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
				(status, game) => client.ReadBinaryData(game, (read, data) => saved = data));
			Assert.Equal(new byte[] { 2 }, saved);
		}

		private static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is read and then released.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
