/*
 * Checks the conversions between tiles, world positions and rooms, and that a Point's text parses
 * back to the same point.
 */
using System.Globalization;
using Core;
using Core.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PositionTests
	{
		[Fact]
		public void ATileIsAtItsTopLeftCornerWithItsFeetInTheMiddleAndHoldsEveryPositionInIt()
		{
			Point tile = new Point(3, -2);

			Assert.Equal(new Vector2(3f, -2f), tile.ToWorldPosition());
			Assert.Equal(new Vector2(3.5f, -1.5f), tile.ToWorldFeetPosition());
			Assert.Equal(tile, tile.ToWorldPosition().ToTilePosition());
			Assert.Equal(tile, tile.ToWorldFeetPosition().ToTilePosition());
			// Any position in the tile falls back to its corner: 3.99 gives 3 and -1.01 gives -2.
			Assert.Equal(tile, new Vector2(3.99f, -1.01f).ToTilePosition());
		}

		[Fact]
		public void ARoomScreenIs17By13TilesOneScreenIn()
		{
			Point room = new Point(1, -2);

			// Room 1,-2 is one screen further on along each axis: 17 × 2 = 34 and 13 × -1 = -13.
			Assert.Equal(new Vector2(34f, -13f), room.ToWorldPositionFromRoom());
			Assert.Equal(room, Position.ToRoomIndex(new Vector2(34f, -13f)));
			// 50.9 and -0.1 are still short of the next room's 51 and 0, so both stay in room
			// 1,-2.
			Assert.Equal(room, Position.ToRoomIndex(new Vector2(50.9f, -0.1f)));
		}

		[Fact]
		public void APointReadsBackFromItsTextOnAnotherMachine()
		{
			Point point = new Point(-3, 12);
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// Written under one culture and parsed under another; finally puts the thread's
				// culture back so later tests are not affected.
				CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
				string text = point.ToString();
				CultureInfo.CurrentCulture = new CultureInfo("en-US");

				Assert.Equal(point, Point.Parse(text));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
