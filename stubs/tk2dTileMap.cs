// Stand-in for 2D Toolkit's tile map (tk2dTileMap), which can't be had here: one layer of tile
// indices; Build, in the renderer's place, prints the map, top row first.
using System;
using System.Linq;
using UnityEngine;

public class tk2dTileMap : MonoBehaviour
{
	public int width;
	public int height;
	// Row by row from the bottom: the tile at x, y is tiles[x + y * width].
	public int[] tiles;
	public tk2dTileMapData data;

	// -1 off the map.
	public int GetTile(int x, int y, int layer) => x < 0 || y < 0 || x >= width || y >= height ? -1 : tiles[x + y * width];

	public void SetTile(int x, int y, int layer, int tile) => tiles[x + y * width] = tile;

	public void Build()
	{
		for (int y = height - 1; y >= 0; y--)
		{
			Console.WriteLine(string.Join(" ", Enumerable.Range(0, width).Select(x => GetTile(x, y, 0))));
		}
	}

	public Vector3 GetTilePosition(int x, int y) => transform.position + data.tileOrigin + new Vector3(x * data.tileSize.x, y * data.tileSize.y, 0.0f);

	// The inverse of GetTilePosition, floored; false off the map.
	public bool GetTileAtPosition(Vector3 position, out int x, out int y)
	{
		Vector3 offset = position - transform.position - data.tileOrigin;
		x = (int)Math.Floor(offset.x / data.tileSize.x);
		y = (int)Math.Floor(offset.y / data.tileSize.y);
		return x >= 0 && y >= 0 && x < width && y < height;
	}
}

public class tk2dTileMapData
{
	public Vector3 tileOrigin;
	public Vector3 tileSize;
	public TileInfo[] tileInfo;

	public TileInfo GetTileInfoForSprite(int tileId) => tileInfo[tileId];
}

public class TileInfo
{
	public int intVal;
	public string stringVal;
}
