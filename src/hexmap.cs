using UnityEngine;

/// <summary>
/// The level's hex grid of buildable tiles. Tiles are (col,row) in whole numbers. Row r's
/// centres lie origin.y + r*cell_size.y; even rows hold width tiles with centres at
/// origin.x + col*cell_size.x, odd rows sit half a cell to the left and hold width + 1 slots whose
/// first and last are padding. So the centre of tile (0,0) is origin.
/// </summary>
public class hexmap : MonoBehaviour
{
	public int width;
	public int height;
	/// <summary>
	/// One slot per tile, true where a tower can be built; index width*row + row/2 + col, so
	/// width*height + height/2 slots in all.
	/// </summary>
	public bool[] tiles;
	public Vector2 origin;
	public Vector2 cell_size = new Vector2(64f, 48f);

	// Row spacing of a regular hex grid in column spacings: picking measures distances with it,
	// so a point picks the tile whose centre is nearest, which is the hex around it.
	protected const float _row_koef = 0.8660254f;

	/// <summary>
	/// The tile of the hex under a world point; it may be off the map.
	/// </summary>
	public Vector2 get_tile(Vector2 world)
	{
		var u = (world.x - origin.x)/cell_size.x;
		var v = (world.y - origin.y)/cell_size.y;
		var best = Vector2.zero;
		var best_dist = float.MaxValue;
		var first_row = Mathf.FloorToInt(v);
		for (var row = first_row - 1; row <= first_row + 2; row++)
		{
			var shift = _row_shift(row);
			var col = Mathf.FloorToInt(u + shift + 0.5f);
			var du = u - (col - shift);
			var dv = (v - row)*_row_koef;
			var dist = du*du + dv*dv;
			if (dist < best_dist)
			{
				best_dist = dist;
				best = new Vector2(col, row);
			}
		}
		return best;
	}

	/// <summary>
	/// World centre of a tile; get_tile of it gives the tile back.
	/// </summary>
	public Vector2 get_tile_pos(Vector2 tile)
	{
		var row = Mathf.RoundToInt(tile.y);
		var col = Mathf.RoundToInt(tile.x);
		return new Vector2(origin.x + (col - _row_shift(row))*cell_size.x, origin.y + row*cell_size.y);
	}

	/// <summary>
	/// False for padding slots and tiles off the map.
	/// </summary>
	public bool get_tile_val(Vector2 tile)
	{
		var index = _index(tile);
		return index >= 0 && tiles[index];
	}

	/// <summary>
	/// Padding slots and tiles off the map are left alone.
	/// </summary>
	public void set_tile_val(Vector2 tile, bool val)
	{
		var index = _index(tile);
		if (index >= 0)
			tiles[index] = val;
	}

	protected static float _row_shift(int row)
	{
		return row%2 == 0 ? 0f : 0.5f;
	}

	// Slot of a tile on the map, or -1 for padding slots and tiles off the map.
	protected int _index(Vector2 tile)
	{
		var row = Mathf.RoundToInt(tile.y);
		var col = Mathf.RoundToInt(tile.x);
		if (row < 0 || row >= height)
			return -1;
		if (row%2 == 0 ? col < 0 || col >= width : col < 1 || col >= width)
			return -1;
		return width*row + row/2 + col;
	}
}
