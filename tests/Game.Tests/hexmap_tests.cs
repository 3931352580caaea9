/*
 * Builds a 5x4 hexmap whose odd rows are shifted, then checks it three ways: every tile's centre
 * maps back to that tile, padding slots and off-grid positions read as not buildable, and
 * set_tile_val clears exactly one slot at index width*row + row/2 + col.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class hexmap_tests
{
	const int W = 5, H = 4;

	static hexmap make_map()
	{
		EngineHost.Reset();
		var map = new GameObject("map").AddComponent<hexmap>();
		map.width = W;
		map.height = H;
		map.origin = new Vector2(-100f, 40f);
		map.cell_size = new Vector2(64f, 48f);
		// The array length is W*H + H/2 = 22, which covers odd row 3's last slot: 5*3 + 1 + 5 =
		// 21.
		map.tiles = Enumerable.Repeat(true, W*H + H/2).ToArray();
		return map;
	}

	// Even rows: cols 0..W-1; odd rows: cols 1..W-1 (slots 0 and W are padding).
	static IEnumerable<Vector2> map_tiles()
	{
		// This yields 5 + 4 + 5 + 4 = 18 tiles.
		for (var row = 0; row < H; row++)
			for (var col = row%2 == 0 ? 0 : 1; col < W; col++)
				yield return new Vector2(col, row);
	}

	[Fact]
	public void each_tile_centre_picks_that_tile()
	{
		var map = make_map();
		foreach (var tile in map_tiles())
			Assert.Equal(tile, map.get_tile(map.get_tile_pos(tile)));
	}

	[Fact]
	public void padding_and_off_map_are_not_buildable()
	{
		var map = make_map();
		// (0,1) and (W,1) are odd-row padding, and (W,0) lies past an even row's last column, col
		// 4.
		foreach (var tile in new[] { new Vector2(0, 1), new Vector2(W, 1), new Vector2(W, 0), new Vector2(-1, 0), new Vector2(0, -1), new Vector2(0, H) })
			Assert.False(map.get_tile_val(tile), tile.ToString());
		Assert.False(map.get_tile_val(map.get_tile(new Vector2(-500f, 60f))));
		Assert.False(map.get_tile_val(map.get_tile(new Vector2(0f, 1000f))));
	}

	[Fact]
	public void set_tile_val_changes_only_its_tile()
	{
		var map = make_map();
		// (2,3) sits on an odd row, so the formula's row/2 term is 1 and the slot is 18.
		var target = new Vector2(2, 3);
		map.set_tile_val(target, false);
		foreach (var tile in map_tiles())
			Assert.Equal(tile != target, map.get_tile_val(tile));
		// The one slot cleared is the one level reads for it: width*row + row/2 + col.
		Assert.Equal(new[] { W*3 + 1 + 2 }, Enumerable.Range(0, map.tiles.Length).Where(i => !map.tiles[i]));
	}
}
