/*
 * Each read searches the scene again and gives null when no TileSystem exists.
 */
using Rotorz.Tile;
using UnityEngine;

public static class TilesDetection
{
	public static TileSystem GameplayTileSystem
	{
		get { return Object.FindObjectOfType<TileSystem>(); }
	}
}
