/*
 * Builds the World scene from a dump folder named by Load.Path and then checks the OBJ rules of
 * Importer.ImportObj. The scene tests set Load.Path before WorldHarness.Start and read the room's
 * mesh, fx mesh, texture and walls back off the active room's transform. The importer tests write
 * OBJ text to one shared file through Import and check the vertices, uvs and triangles they get
 * back, or null. Harness.Reset runs before each test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The World scene with Load.Path naming Data/Dump/World.txt: one room 0,0 whose mesh, fx mesh, collision file and
	// atlas are in Data/Dump/World/. Then Importer's OBJ rules.
	public class DumpFolderTests
	{
		/// <summary>
		/// Both scene tests build on this folder, and the copy at 517 cuts this prefix off each
		/// path that Directory.GetFiles returns.
		/// </summary>
		private static readonly string Dump = Path.Combine(AppContext.BaseDirectory, "Data", "Dump");

		/// <summary>
		/// xUnit makes a new instance for each test, so each one starts from a reset harness.
		/// </summary>
		public DumpFolderTests()
		{
			Harness.Reset();
		}

		/// <summary>
		/// Transform.Find gives null when the room has no child of that name.
		/// </summary>
		private static Transform RoomPart(string name)
		{
			return Services.World.ActiveRoom.Transform.Find(name);
		}

		/// <summary>
		/// Each call overwrites the same import.obj, so one import's text never reaches the next.
		/// </summary>
		private static Mesh Import(string text)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "import.obj");
			File.WriteAllText(file, text);
			return Importer.ImportObj(file);
		}

		[Fact]
		public void TheWorldSceneBuildsTheRoomFromTheDumpFolder()
		{
			Load.Path = Path.Combine(Dump, "World.txt");
			WorldHarness.Start();

			Assert.Equal(new Point(0, 0), Services.World.ActiveRoomID.Data.Index);
			Assert.Equal(new Point(25, 19), Services.Player.Character.FeetPosition.ToTilePosition());
			Mesh mesh = RoomPart("Mesh1-1").GetComponent<MeshFilter>().sharedMesh;
			// x runs from -17 to 0, the same shift by 17 that the test at 530 shows.
			Assert.Equal(new[] { new Vector3(-17, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 13, 0), new Vector3(-17, 13, 0) }, mesh.vertices);
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
			Assert.Equal(3, RoomPart("FxMesh1-1").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
			Assert.Equal(16, RoomPart("Mesh1-1").GetComponent<Renderer>().sharedMaterial.mainTexture.width);

			RectCollider body = Services.Player.Character.Collider;
			Assert.Equal(5, Services.World.ActiveRoom.Transform.GetComponentsInChildren<RectCollider>().Count(w => w.CollisionTags == CollisionTags.Wall));
			Assert.False(CollisionManager.CanColliderBeHere(body, new Point(22, 19)), "the wall that col_room1-1.txt puts at 4,6 of the room");
			Assert.True(CollisionManager.CanColliderBeHere(body, new Point(23, 19)), "the floor");
		}

		[Fact]
		public void AnObjWithABadLineGivesTheRoomNoMesh()
		{
			// The folder is copied rather than changed so the good dump still serves the other
			// test.
			string dump = Path.Combine(AppContext.BaseDirectory, "Bad Dump");
			Directory.CreateDirectory(Path.Combine(dump, "World"));
			// File.Copy makes no folders, which is why the World subfolder is created first.
			foreach (string file in Directory.GetFiles(Dump, "*", SearchOption.AllDirectories))
				File.Copy(file, dump + file.Substring(Dump.Length), true);
			// The word in the third vertex makes that line unreadable as a number.
			File.WriteAllText(Path.Combine(dump, "World", "room1-1.obj"), "v 0 0 0\nv 17 0 0\nv 17 thirteen 0\nf 1 2 3\n");
			Load.Path = Path.Combine(dump, "World.txt");
			WorldHarness.Start();

			// Only the broken mesh is lost: the fx mesh and the player still load.
			Assert.Null(RoomPart("Mesh1-1").GetComponent<MeshFilter>().sharedMesh);
			Assert.NotNull(RoomPart("FxMesh1-1").GetComponent<MeshFilter>().sharedMesh);
			Assert.NotNull(Services.Player.Character.Data);
		}

		[Fact]
		public void ImportObjShiftsXBy17AndTakesTheFirstThreeCornersOfAFace()
		{
			// Tracing it: each x loses 17 (1 becomes -16), the comment, object and normal lines
			// add nothing, and the face's four corners 3,1,2,3 keep only the first three,
			// zero-based 2,0,1.
			Mesh mesh = Import("# comment\no quad\nvn 0 0 1\nv 1 2 3\nv 4 5 6\nv 7 8 9\nvt 1 0\nf 3/1/1 1 2//1 3\n");

			Assert.Equal(new[] { new Vector3(-16, 2, 3), new Vector3(-13, 5, 6), new Vector3(-10, 8, 9) }, mesh.vertices);
			Assert.Equal(new[] { new Vector2(1, 0) }, mesh.uv);
			Assert.Equal(new[] { 2, 0, 1 }, mesh.triangles);
		}

		// An OBJ writes its numbers with a decimal point, also on a device whose language writes a comma.
		[Fact]
		public void ImportObjReadsDecimalPointsWhateverTheDevicesLanguage()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes a decimal comma, so the importer has to read numbers without the
			// current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Mesh mesh = Import("v 17.5 0.25 -1.5\nv 18 1 0\nv 18 0 0\nvt 0.5 0.75\nf 1 2 3\n");

				// 17.5 less the shift of 17 gives 0.5.
				Assert.Equal(new[] { new Vector3(0.5f, 0.25f, -1.5f), new Vector3(1, 1, 0), new Vector3(1, 0, 0) }, mesh.vertices);
				Assert.Equal(new[] { new Vector2(0.5f, 0.75f) }, mesh.uv);
			}
			finally
			{
				// Restored in finally so a failed assert does not leave de-DE set for later tests.
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ImportObjGivesNoMeshForAMissingFileOrAFaceOfTwoCorners()
		{
			// A missing file and a face of too few corners both give null rather than an
			// exception.
			Assert.Null(Importer.ImportObj(Path.Combine(AppContext.BaseDirectory, "missing.obj")));
			Assert.Null(Import("v 0 0 0\nv 1 0 0\nf 1 2\n"));
		}
	}
}
